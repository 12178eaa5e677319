/*
 * Builds one Castle Windsor container for the process on the first access to Instance, by running
 * every installer found in this assembly. The service and its loops resolve schedulers and sending
 * services from this container.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Castle.Windsor.Installer;

namespace br.ixvanor.produto.servicos.Windsor
{
    using System;

    public class ContainerBootstrapper : IContainerAccessor, IDisposable
    {
        private static ContainerBootstrapper _instance;
        private static readonly object LockObject = new object();
        private readonly IWindsorContainer _container;

        private ContainerBootstrapper(IWindsorContainer container)
        {
            this._container = container;
        }

        public IWindsorContainer Container { get { return this._container; } }

        /// <summary>
        /// Obtem a instância compartilhada da classe.
        /// </summary>
        public static ContainerBootstrapper Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the container is
                // built, and the inner one stops a thread that waited on the lock from
                // bootstrapping a second time.
                if (_instance == null)
                {
                    lock (LockObject)
                    {
                        if (_instance == null)
                            _instance = Bootstrap();
                    }
                }

                return _instance;
            }
        }
                
        private static ContainerBootstrapper Bootstrap()
        {
            var container = new WindsorContainer();
            container.Install(FromAssembly.This());
            return new ContainerBootstrapper(container);
        }

        /// <summary>
        /// Disposes the container but leaves _instance set, so Instance still returns this object
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            this.Container.Dispose();
        }
    }
}
