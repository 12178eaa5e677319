/*
 * Serves the completed-actions queue of the W3 integration: a stored procedure refreshes the
 * table, and a query loads the rows not yet sent. Both go through the caller's session.
 */
using br.ixvanor.produto.servicos.Entidades;
using NHibernate;
using NHibernate.Linq;
using System.Collections.Generic;
using System.Linq;

namespace br.ixvanor.produto.servicos.Persistencia.Repositorios
{
    public class RepositorioIntegracaoW3AcaoConcluida
    {
        private readonly ISession _session;

        public RepositorioIntegracaoW3AcaoConcluida(ISession session)
        {
            _session = session;
        }

        public void ExecutarAProcedureParaAtualizarAListagem()
        {
            // NHibernate query timeouts are in seconds, so the procedure may run for up to 2000
            // seconds; whatever it returns is discarded.
            _session.CreateSQLQuery("EXEC PROC_AtualizarIntegracaoW3AcoesConcluidas").SetTimeout(2000).UniqueResult();
        }

        public IEnumerable<IntegracaoW3AcaoConcluida> ObterTodosOsItensQueAindaNaoForamEnviados()
        {
            // A row is pending while its EnviadoEm has no value.
            return _session.Query<IntegracaoW3AcaoConcluida>().Where(item => !item.EnviadoEm.HasValue).ToList();
        }
    }
}
