/*
 * A Quartz job that loads the channels with unfinished programmes and gives each such programme a
 * one-shot JobDeEncerramentoAutomaticoDePrograma, set to fire at the programme's actual end. The
 * repository query runs inside a short-lived session; the in-memory filtering and the scheduling
 * run after it is disposed. Names derived from the programme id let repeated runs skip programmes
 * that already have a job. Unlike the event version, it writes no start or end log lines.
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
    public class JobDeAgendamentoDoEncerramentoAutomaticoDosProgramas : IJob
    {
        private readonly ILog _log;
        private readonly IScheduler _scheduler;

        public JobDeAgendamentoDoEncerramentoAutomaticoDosProgramas()
        {
            IWindsorContainer windsorContainer = ContainerBootstrapper.Instance.Container;
            // Resolved by the name in Constantes, so the programme jobs go to that dedicated
            // scheduler.
            _scheduler = windsorContainer.Resolve<IScheduler>(Constantes.SchedulerDeEncerramentoAutomaticoDosProgramas);
            _log = LogManager.GetLogger(GetType());
        }

        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                AgendarEncerramentoAutomaticoDosProgramasQueAindaNaoTerminaram();
            }
            catch (Exception ex)
            {
                // A failure on any programme stops the loop and is only logged, and Quartz still
                // receives a completed task.
                _log.Error(ex.Message, ex);
            }

            return Task.CompletedTask;
        }

        private void AgendarEncerramentoAutomaticoDosProgramasQueAindaNaoTerminaram()
        {
            var canais = Enumerable.Empty<Canal>();

            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                var repositorioCanal = new RepositorioCanal(session);

                canais = repositorioCanal.ObterTodosOsCanaisComProgramasQueAindaNaoTerminaram();
            }

            // Each channel filters its programmes again in memory against the UTC time at that
            // moment, and the results are flattened into one list.
            var programas = canais.SelectMany(x => x.ObterTodosOsProgramasQueAindaNaoTerminaram()).ToList();

            foreach (var programa in programas)
            {
                AgendarEncerramentoAutomaticoDoPrograma(programa);
            }
        }

        private void AgendarEncerramentoAutomaticoDoPrograma(Programa programa)
        {
            // Programme 7 gives job Job_EncerramentoAutomaticoDoPrograma_7 and trigger
            // Trigger_EncerramentoAutomaticoDoPrograma_7, both in group
            // EncerramentoAutomaticoDePrograma.
            var jobName = $"Job_EncerramentoAutomaticoDoPrograma_{programa.Id}";

            var jobKeys = _scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals("EncerramentoAutomaticoDePrograma")).Result;

            var jobJaFoiAgendado = jobKeys.Any(x => x.Name == jobName);

            // Skipping an existing name keeps ScheduleJob from failing on a duplicate job key.
            if (jobJaFoiAgendado)
                return;

            var agendamentoDoJob = JobBuilder.Create<JobDeEncerramentoAutomaticoDePrograma>()
                                             .WithIdentity(jobName, "EncerramentoAutomaticoDePrograma")
                                             .Build();

            // Read back as IdDoPrograma by JobDeEncerramentoAutomaticoDePrograma, so the key must
            // match there.
            agendamentoDoJob.JobDataMap["IdDoPrograma"] = programa.Id;

            // The local conversion keeps the same instant when passed to StartAt. The trigger
            // fires once, at the programme's FimRealUtc.
            var trigger = TriggerBuilder.Create()
                                        .WithIdentity($"Trigger_EncerramentoAutomaticoDoPrograma_{programa.Id}", "EncerramentoAutomaticoDePrograma")
                                        .StartAt(programa.FimRealUtc.ToLocalTime())
                                        .ForJob(jobName, "EncerramentoAutomaticoDePrograma")
                                        .Build();

            // Blocks until the scheduler has stored both; any error surfaces as an
            // AggregateException.
            _scheduler.ScheduleJob(agendamentoDoJob, trigger).Wait();
        }
    }
}
