/*
 * A Quartz job that resolves ServicoDeAgendamentosDiversos from the Windsor container when it is
 * constructed. On each run it calls the service's IniciarAtualizacao between two log lines. Errors
 * are logged and swallowed, so Quartz receives a completed task either way.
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
    public class JobDeAtualizacaoDeAgendamentosDiversos : IJob
    {
        private readonly ILog _log;

        private readonly ServicoDeAgendamentosDiversos _servicoDeAgendamentosDiversos;

        public JobDeAtualizacaoDeAgendamentosDiversos()
        {
            IWindsorContainer windsorContainer = ContainerBootstrapper.Instance.Container;

            // Resolved in the parameterless constructor, since this job takes no constructor
            // arguments.
            _servicoDeAgendamentosDiversos = windsorContainer.Resolve<ServicoDeAgendamentosDiversos>();

            _log = LogManager.GetLogger(GetType());
        }

        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                _log.Info("Início da execução do job de atualização do Dashboard Minha Equipe");

                // Runs synchronously inside Execute, so the returned task is already complete when
                // Quartz gets it.
                _servicoDeAgendamentosDiversos.IniciarAtualizacao();

                _log.Info("Fim da execução do job de atualização do Dashboard Minha Equipe");
            }
            catch (Exception ex)
            {
                // Only the message and the exception are logged, and the closing info line is
                // skipped.
                _log.Error(ex.Message, ex);
            }

            return Task.CompletedTask;
        }
    }
}
