/*
 * A Quartz job that handles one live event, whose id it reads from the job data that
 * JobDeAgendamentoDoEncerramentoAutomaticoDosEventos stored. It first asks the closing service to
 * close the event if it has finished, then registers attendance for the students who accessed the
 * video conference. Both services come from the Windsor container. An exception at any step is
 * logged and swallowed.
 */
using System;
using br.ixvanor.produto.servicos.Servicos;
using br.ixvanor.produto.servicos.Windsor;
using Castle.Windsor;
using log4net;
using Quartz;
using System.Threading.Tasks;

namespace br.ixvanor.produto.servicos.Jobs
{
    public class JobDeEncerramentoAutomaticoDeEvento : IJob
    {
        private readonly ILog _log;
        private readonly ServicoDeEncerramentoDeEvento _servicoDeEncerramentoDeEvento;
        private readonly ServicoDeRegistroDePresencaParaAlunosQueAcessaramAVideoConferencia _servicoDeRegistroDePresencaParaAlunosQueAcessaramAVideoConferencia;


        public JobDeEncerramentoAutomaticoDeEvento()
        {
            IWindsorContainer windsorContainer = ContainerBootstrapper.Instance.Container;

            _servicoDeEncerramentoDeEvento = windsorContainer.Resolve<ServicoDeEncerramentoDeEvento>();
            _servicoDeRegistroDePresencaParaAlunosQueAcessaramAVideoConferencia = windsorContainer.Resolve<ServicoDeRegistroDePresencaParaAlunosQueAcessaramAVideoConferencia>();

            _log = LogManager.GetLogger(GetType());
        }

        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                var dataMap = context.JobDetail.JobDataMap;
                // GetInt throws if IdDoEvento is missing or is not an int, and that failure is
                // caught below before either service runs.
                var idDoEvento = dataMap.GetInt("IdDoEvento");

                _log.Info(string.Format("Início da execução do job de encerramento automático do evento {0}", idDoEvento));

                // Runs first. If it throws, the attendance registration below is skipped for this
                // run.
                _servicoDeEncerramentoDeEvento.EncerrarEventoCasoJaTenhaTerminado(idDoEvento);

                // Uses the same event id. It runs after the closing call whether or not that call
                // actually closed the event.
                _servicoDeRegistroDePresencaParaAlunosQueAcessaramAVideoConferencia.RegistrarPresencaParaTodosOsAlunosQueAcessaramAVideoConferencia(idDoEvento);

                _log.Info(string.Format("Fim da execução do job de encerramento automático do evento {0}", idDoEvento));
            }
            catch (Exception ex)
            {
                // Failures are only logged, and this one-shot job is not re-run by this code.
                _log.Error(ex.Message, ex);
            }

            return Task.CompletedTask;
        }
    }
}
