/*
 * Hands out NHibernate sessions from one factory shared by the whole process. Instancia stays null
 * until Inicializar has run, so Inicializar must be called before any service calls
 * Instancia.ObterSessao.
 */
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using NHibernate;

namespace br.ixvanor.produto.servicos.Persistencia
{
    /// <summary>
    /// Holds the single NHibernate session factory, built once by Inicializar from the "Default"
    /// connection string and the ClassMaps of this assembly.
    /// </summary>
    public class SessionFactory
    {
        private static readonly object LockObject = new object();
        private readonly ISessionFactory _sessionFactory;

        private SessionFactory(ISessionFactory sessionFactory)
        {
            _sessionFactory = sessionFactory;
        }

        public static SessionFactory Instancia { get; private set; }

        public static void Inicializar()
        {
            lock (LockObject)
            {
                // Later calls return without rebuilding, so settings changed after the first call
                // are not picked up. The lock stops two threads that make the first call at once
                // from each building a factory.
                if (Instancia != null)
                    return;

                Instancia = new SessionFactory(Fluently.Configure()
                    .Database(MsSqlConfiguration.MsSql2012.ConnectionString(c => c.FromConnectionStringWithKey("Default")))
                    .Mappings(m => m.FluentMappings.AddFromAssemblyOf<SessionFactory>())
                    .BuildSessionFactory());
            }
        }

        public ISession ObterSessao()
        {
            return _sessionFactory.OpenSession();
        }
    }
}
