/*
 * A Quartz job that resolves ServicoDeIntegracaoEmMassa from the Windsor container when
 * constructed, and on each run calls IniciarIntegracao between two log lines. Exceptions are
 * logged and swallowed, and the job returns a completed task either way.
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
    public class JobDeExecutarIntegracaoEmMassa : IJob
    {
        private readonly ILog _log;
        private readonly ServicoDeIntegracaoEmMassa _servicoIntegracaoEmMassa;

        public JobDeExecutarIntegracaoEmMassa()
        {
            IWindsorContainer windsorContainer = ContainerBootstrapper.Instance.Container;

            // Resolved from the shared container instance in the parameterless constructor.
            _servicoIntegracaoEmMassa = windsorContainer.Resolve<ServicoDeIntegracaoEmMassa>();

            _log = LogManager.GetLogger(GetType());
        }

        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                _log.Info("Início da execução do job de integração em massa");

                // Called synchronously, so the end log line follows the whole integration.
                _servicoIntegracaoEmMassa.IniciarIntegracao();

                _log.Info("Fim da execução do job de integração em massa");
            }
            catch (Exception ex)
            {
                // On failure only the error is logged, and the end log line is not written.
                _log.Error(ex.Message, ex);
            }

            return Task.CompletedTask;
        }
    }
}
