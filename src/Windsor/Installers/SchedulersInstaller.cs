/*
 * Creates Quartz scheduler objects and registers them in the Windsor container under two names, so
 * consumers pick the program-closing or the event-closing scheduler by name.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Quartz;
using Quartz.Impl;
using br.ixvanor.produto.servicos;

namespace br.ixvanor.produto.servicos.Windsor.Installers
{
    public class SchedulersInstaller: IWindsorInstaller
    {
        public void Install(IWindsorContainer container, Castle.MicroKernel.SubSystems.Configuration.IConfigurationStore store)
        {
            // GetDefaultScheduler returns a task, and Result blocks until the scheduler is
            // available.
            IScheduler schedulerDeEncerramentoDeProgramas = StdSchedulerFactory.GetDefaultScheduler().Result;
            IScheduler schedulerDeEncerramentoDeEventos = StdSchedulerFactory.GetDefaultScheduler().Result;

            // Registering an existing instance makes the container hand out that same object on
            // every resolve.
            container.Register(Component.For<IScheduler>().Instance(schedulerDeEncerramentoDeProgramas).Named(Constantes.SchedulerDeEncerramentoAutomaticoDosProgramas));
            container.Register(Component.For<IScheduler>().Instance(schedulerDeEncerramentoDeEventos).Named(Constantes.SchedulerDeEncerramentoAutomaticoDosEventos));
        }
    }
}
