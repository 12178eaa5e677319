/*
 * A Quartz job that loads every live event not yet finished and gives each one a one-shot
 * JobDeEncerramentoAutomaticoDeEvento set to fire at the event's actual end. The database session
 * is open only for the query; scheduling runs afterwards, on a scheduler resolved by name from the
 * Windsor container. Job and trigger names are built from the event id, so a later run finds an
 * existing job and skips it instead of scheduling it twice.
 */
using System;
using System.Linq;
using br.ixvanor.produto.servicos.Entidades;
using br.ixvanor.produto.servicos.Persistencia;
using br.ixvanor.produto.servicos.Persistencia.Repositorios;
using br.ixvanor.produto.servicos.Servicos;
using br.ixvanor.produto.servicos.Windsor;
using Castle.Windsor;
using log4net;
using Quartz;
using System.Threading.Tasks;
using Quartz.Impl;
using Quartz.Impl.Matchers;

namespace br.ixvanor.produto.servicos.Jobs
{
    public class JobDeAgendamentoDoEncerramentoAutomaticoDosEventos : IJob
    {
        private readonly ILog _log;
        private readonly IScheduler _scheduler;

        public JobDeAgendamentoDoEncerramentoAutomaticoDosEventos()
        {
            IWindsorContainer windsorContainer = ContainerBootstrapper.Instance.Container;
            // The scheduler is resolved by the name in Constantes, so the closing jobs are added
            // to that scheduler rather than to whichever one runs this job.
            _scheduler = windsorContainer.Resolve<IScheduler>(Constantes.SchedulerDeEncerramentoAutomaticoDosEventos);
            _log = LogManager.GetLogger(GetType());
        }

        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                _log.Info("Início da execução do job de agendamento do encerramento automático dos eventos.");
                AgendarEncerramentoAutomaticoDosEventosQueAindaNaoTerminaram();
                _log.Info("Fim da execução do job de agendamento do encerramento automático dos eventos.");
            }
            catch (Exception ex)
            {
                // Any failure, including one raised for a single event, ends the whole run and is
                // only logged. Quartz still receives a completed task, and events not yet reached
                // wait for the next run.
                _log.Error(ex.Message, ex);
            }

            return Task.CompletedTask;
        }

        private void AgendarEncerramentoAutomaticoDosEventosQueAindaNaoTerminaram()
        {
            var eventos = Enumerable.Empty<EventoAoVivo>();

            // The session is disposed as soon as the query returns, and the scheduling loop below
            // runs outside it.
            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                var repositorioEventoAoVivo = new RepositorioEventoAoVivo(session);

                eventos = repositorioEventoAoVivo.ObterTodosOsEventosQueAindaNaoTerminaram();
            }

            foreach (var evento in eventos)
            {
                AgendarEncerramentoAutomaticoDoEvento(evento);
            }
        }

        private void AgendarEncerramentoAutomaticoDoEvento(EventoAoVivo eventoAoVivo)
        {
            // Event 42 gives job Job_EncerramentoAutomaticoDoEvento_42 and trigger
            // Trigger_EncerramentoAutomaticoDoEvento_42, both in group
            // EncerramentoAutomaticoDeEvento.
            var jobName = $"Job_EncerramentoAutomaticoDoEvento_{eventoAoVivo.Id}";

            // Result blocks until the key set arrives, and the set is fetched again for every
            // event.
            var jobKeys = _scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals("EncerramentoAutomaticoDeEvento")).Result;

            var jobJaFoiAgendado = jobKeys.Any(x => x.Name == jobName);

            // Without this check, ScheduleJob would fail on any later run because a job with the
            // same key already exists.
            if (jobJaFoiAgendado)
                return;

            var agendamentoDoJob = JobBuilder.Create<JobDeEncerramentoAutomaticoDeEvento>()
                                             .WithIdentity(jobName, "EncerramentoAutomaticoDeEvento")
                                             .Build();

            // JobDeEncerramentoAutomaticoDeEvento reads this exact key with GetInt, so both names
            // must stay in step.
            agendamentoDoJob.JobDataMap["IdDoEvento"] = eventoAoVivo.Id;

            // ToLocalTime returns a Local-kind value, so converting it to DateTimeOffset keeps the
            // same instant. A value of Unspecified kind is taken as UTC by ToLocalTime.
            var trigger = TriggerBuilder.Create()
                                        .WithIdentity($"Trigger_EncerramentoAutomaticoDoEvento_{eventoAoVivo.Id}", "EncerramentoAutomaticoDeEvento")
                                        .StartAt(eventoAoVivo.FimRealUtc.ToLocalTime())
                                        .ForJob(jobName, "EncerramentoAutomaticoDeEvento")
                                        .Build();

            // Wait blocks until the job and trigger are stored, and any error surfaces wrapped in
            // an AggregateException.
            _scheduler.ScheduleJob(agendamentoDoJob, trigger).Wait();
            
        }

    }
}
