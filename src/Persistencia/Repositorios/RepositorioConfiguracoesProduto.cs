/*
 * Reads the product configuration through the NHibernate session the caller passes in.
 */
using System.Linq;
using br.ixvanor.produto.servicos.Entidades;
using NHibernate;
using NHibernate.Linq;

namespace br.ixvanor.produto.servicos.Persistencia.Repositorios
{
    public class RepositorioConfiguracoesProduto
    {
        private readonly ISession _session;

        public RepositorioConfiguracoesProduto(NHibernate.ISession session)
        {
            _session = session;
        }

        public ConfiguracoesProduto ObterConfiguracao()
        {
            // Takes whichever row the query returns first, with no ordering, and returns null when
            // the table is empty.
            return _session.Query<ConfiguracoesProduto>().FirstOrDefault();
        }
    }
}
