/*
 * A Quartz job that resolves ServicoDeTrilhaIndividualCopia from the Windsor container when
 * constructed, and on each run calls CopiaTrilhaIndiv between two log lines. Exceptions are logged
 * rather than rethrown, so the job returns a completed task either way.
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
    public class JobDeCopiarTrilhaIndiv : IJob
    {
        private readonly ILog _log;
        private readonly ServicoDeTrilhaIndividualCopia _servicoTrilhaIndividualCopia;

        public JobDeCopiarTrilhaIndiv()
        {
            IWindsorContainer windsorContainer = ContainerBootstrapper.Instance.Container;

            // Resolved from the shared container instance in the parameterless constructor.
            _servicoTrilhaIndividualCopia = windsorContainer.Resolve<ServicoDeTrilhaIndividualCopia>();

            _log = LogManager.GetLogger(GetType());
        }

        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                _log.Info("Início da execução do job de copia de trilha indiv");

                // Called synchronously, so the end log line comes only after the copy returns.
                _servicoTrilhaIndividualCopia.CopiaTrilhaIndiv();

                _log.Info("Fim da execução do job de copia de trilha indiv");
            }
            catch (Exception ex)
            {
                // A failed copy is recorded here only, and the end log line is not written.
                _log.Error(ex.Message, ex);
            }

            return Task.CompletedTask;
        }
    }
}
