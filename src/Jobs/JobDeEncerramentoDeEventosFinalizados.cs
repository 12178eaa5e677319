/*
 * A Quartz job that runs ServicoDeEncerramentoDeEventosFinalizados between a start and an end log
 * line. It blocks on the service's task so the whole closing work finishes inside the run. Errors
 * are logged and swallowed.
 */
using br.ixvanor.produto.servicos.Servicos;
using br.ixvanor.produto.servicos.Windsor;
using Castle.Windsor;
using log4net;
using Quartz;
using System.Threading.Tasks;

using System;

namespace br.ixvanor.produto.servicos.Jobs
{
    public class JobDeEncerramentoDeEventosFinalizados : IJob
    {
        private readonly ServicoDeEncerramentoDeEventosFinalizados _servicoDeEncerramentoDeEventosFinalizados;
        private readonly ILog _log;

        public JobDeEncerramentoDeEventosFinalizados()
        {
            IWindsorContainer windsorContainer = ContainerBootstrapper.Instance.Container;

            _servicoDeEncerramentoDeEventosFinalizados = windsorContainer.Resolve<ServicoDeEncerramentoDeEventosFinalizados>();
            _log = LogManager.GetLogger(GetType());
        }
        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                _log.Info("Início da execução do job de encerramento de eventos finalizados.");

                // Wait keeps the end log line after the asynchronous work completes and brings its
                // errors into the catch below. Those errors arrive wrapped in an
                // AggregateException, whose Message is generic.
                _servicoDeEncerramentoDeEventosFinalizados.EncerrarEventosFinalizados().Wait();

                _log.Info("Fim da execução do job de encerramento de eventos finalizados.");
            }
            catch (Exception ex)
            {
                // The exception object is logged with the message, so the inner exceptions of an
                // AggregateException are still recorded.
                _log.Error(ex.Message, ex);
            }

            return Task.CompletedTask;
        }
    }
}
