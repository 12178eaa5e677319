/*
 * A Quartz job that reads IdDoPrograma from the job data set by
 * JobDeAgendamentoDoEncerramentoAutomaticoDosProgramas. It asks the programme closing service to
 * stop that programme if it has finished. Errors are logged and swallowed, and no start or end log
 * lines are written.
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
    public class JobDeEncerramentoAutomaticoDePrograma : IJob
    {
        private readonly ILog _log;
        private readonly ServicoDeEncerramentoDePrograma _servicoDeEncerramentoDePrograma;

        public JobDeEncerramentoAutomaticoDePrograma()
        {
            IWindsorContainer windsorContainer = ContainerBootstrapper.Instance.Container;

            _servicoDeEncerramentoDePrograma = windsorContainer.Resolve<ServicoDeEncerramentoDePrograma>();

            _log = LogManager.GetLogger(GetType());
        }

        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                var dataMap = context.JobDetail.JobDataMap;
                // GetInt throws when the key is missing or is not an int, and the catch below logs
                // that.
                var idDoPrograma = dataMap.GetInt("IdDoPrograma");

                // The service decides whether the programme has actually finished; this job only
                // passes the id through.
                _servicoDeEncerramentoDePrograma.PararOProgramaCasoJaTenhaTerminado(idDoPrograma);
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message, ex);
            }

            return Task.CompletedTask;
        }
    }
}
