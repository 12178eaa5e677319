/*
 * Reads unsent IntegracaoW3ListaDeCursosItem rows (those with no EnviadoEm) or one row by id, and
 * runs a stored procedure that updates the listing through the same session.
 */
using br.ixvanor.produto.servicos.Entidades;
using NHibernate.Linq;
using System.Collections.Generic;
using System.Linq;

namespace br.ixvanor.produto.servicos.Persistencia.Repositorios
{
    public class RepositorioIntegracaoW3ListaDeCursosItem
    {
        private readonly NHibernate.ISession _session;

        public RepositorioIntegracaoW3ListaDeCursosItem(NHibernate.ISession session)
        {
            _session = session;
        }

        public IEnumerable<IntegracaoW3ListaDeCursosItem> ObterTodosOsItensQueAindaNaoForamEnviados()
        {
            return _session.Query<IntegracaoW3ListaDeCursosItem>()
                           .Where(item => !item.EnviadoEm.HasValue)
                           .ToList();
        }

        public IntegracaoW3ListaDeCursosItem ObterPeloId(int id)
        {
            return _session.Get<IntegracaoW3ListaDeCursosItem>(id);
        }

        public void ExecutarAProcedureParaAtualizarAListagem()
        {
            // UniqueResult only executes the procedure and its value is discarded; entities this
            // session has already loaded are not refreshed by it.
            _session.CreateSQLQuery("EXEC PROC_AtualizarIntegracaoW3ListaDeCursos").UniqueResult();
        }
    }
}
