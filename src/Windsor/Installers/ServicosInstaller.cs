/*
 * Registers each application service as its own concrete type with a transient lifestyle, so every
 * resolve builds a new object and Windsor fills constructor parameters by resolving the other
 * registered services. Services that open database sessions or read configuration in their
 * constructors repeat that work on each resolve. For example, resolving the finished-events
 * service also builds a new YouTube service, which loads its credentials.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using br.ixvanor.produto.servicos.Servicos;

namespace br.ixvanor.produto.servicos.Windsor.Installers
{
    public class ServicosInstaller: IWindsorInstaller
    {
        public void Install(IWindsorContainer container, Castle.MicroKernel.SubSystems.Configuration.IConfigurationStore store)
        {
            // Registration order does not matter for resolution; a service can depend on one
            // registered later in this method.
            container.Register(Component.For<ServicoDeEncerramentoDePrograma>().ImplementedBy<ServicoDeEncerramentoDePrograma>().LifestyleTransient());
            container.Register(Component.For<ServicoDeEncerramentoDeProgramaNoAzure>().ImplementedBy<ServicoDeEncerramentoDeProgramaNoAzure>().LifestyleTransient());
            container.Register(Component.For<ServicoDeEncerramentoDeProgramaFinalizados>().ImplementedBy<ServicoDeEncerramentoDeProgramaFinalizados>().LifestyleTransient());
            container.Register(Component.For<ServicoDeEncerramentoDeEvento>().ImplementedBy<ServicoDeEncerramentoDeEvento>().LifestyleTransient());
            // Because this service is transient, the YouTube service built for the single-event
            // closer and the one built for the finished-events closer are separate objects, each
            // with its own credential.
            container.Register(Component.For<ServicoDeEncerramentoDeEventoNoYoutube>().ImplementedBy<ServicoDeEncerramentoDeEventoNoYoutube>().LifestyleTransient());
            container.Register(Component.For<ServicoDeEncerramentoDeEventosFinalizados>().ImplementedBy<ServicoDeEncerramentoDeEventosFinalizados>().LifestyleTransient());
            container.Register(Component.For<ServicoDeRegistroDePresencaParaAlunosQueAcessaramAVideoConferencia>().ImplementedBy<ServicoDeRegistroDePresencaParaAlunosQueAcessaramAVideoConferencia>().LifestyleTransient());
            container.Register(Component.For<ServicoDeEnvioDoCatalogoDaIxvanorParaOAcervoDaW3>().ImplementedBy<ServicoDeEnvioDoCatalogoDaIxvanorParaOAcervoDaW3>().LifestyleTransient());
            container.Register(Component.For<ServicoDeEnvioDosConteudosConcluidosParaAW3>().ImplementedBy<ServicoDeEnvioDosConteudosConcluidosParaAW3>().LifestyleTransient());
            container.Register(Component.For<ServicoDeEnvioDaListaDeCursosParaAW3>().ImplementedBy<ServicoDeEnvioDaListaDeCursosParaAW3>().LifestyleTransient());
            container.Register(Component.For<ServicoDeEnvioDaListaDeTrilhasParaAW3>().ImplementedBy<ServicoDeEnvioDaListaDeTrilhasParaAW3>().LifestyleTransient());
            container.Register(Component.For<ServicoDeEnvioDaListaDeConteudosDasTrilhasParaAW3>().ImplementedBy<ServicoDeEnvioDaListaDeConteudosDasTrilhasParaAW3>().LifestyleTransient());
            container.Register(Component.For<ServicoDeEnvioDosCurriculosParaAW3>().ImplementedBy<ServicoDeEnvioDosCurriculosParaAW3>().LifestyleTransient());
            container.Register(Component.For<ServicoDeTrilhaIndividualCopia>().ImplementedBy<ServicoDeTrilhaIndividualCopia>().LifestyleTransient());
            container.Register(Component.For<ServicoDeIntegracaoEmMassa>().ImplementedBy<ServicoDeIntegracaoEmMassa>().LifestyleTransient());
            // These two have parameterless constructors, so resolving them only creates the
            // object; each opens its database session when its update method is called.
            container.Register(Component.For<ServicoDeAtualizacaoDoDashboardMinhaEquipe>().ImplementedBy<ServicoDeAtualizacaoDoDashboardMinhaEquipe>().LifestyleTransient());
            container.Register(Component.For<ServicoDeAgendamentosDiversos>().ImplementedBy<ServicoDeAgendamentosDiversos>().LifestyleTransient());
        }
    }
}
