/*
 * A Quartz job that resolves ServicoDeAtualizacaoDoDashboardMinhaEquipe from the Windsor container
 * when it is constructed, and on each run calls its IniciarAtualizacao between a start and an end
 * log line. Any exception is caught and logged, and the method returns a completed task either
 * way.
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
    public class JobDeAtualizacaoDoDashboardMinhaEquipe : IJob
    {
        private readonly ILog _log;
        private readonly ServicoDeAtualizacaoDoDashboardMinhaEquipe _servicoAtualizacaoDoDashboardMinhaEquipe;

        public JobDeAtualizacaoDoDashboardMinhaEquipe()
        {
            IWindsorContainer windsorContainer = ContainerBootstrapper.Instance.Container;

            // Taken from the shared container instance in the parameterless constructor.
            _servicoAtualizacaoDoDashboardMinhaEquipe = windsorContainer.Resolve<ServicoDeAtualizacaoDoDashboardMinhaEquipe>();

            _log = LogManager.GetLogger(GetType());
        }

        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                _log.Info("Início da execução do job de atualização do Dashboard Minha Equipe");

                // Runs synchronously, so the end log line is written only after the refresh
                // returns.
                _servicoAtualizacaoDoDashboardMinhaEquipe.IniciarAtualizacao();

                _log.Info("Fim da execução do job de atualização do Dashboard Minha Equipe");
            }
            catch (Exception ex)
            {
                // On failure the end log line is skipped; only the error and its message are
                // recorded.
                _log.Error(ex.Message, ex);
            }

            return Task.CompletedTask;
        }
    }
}
