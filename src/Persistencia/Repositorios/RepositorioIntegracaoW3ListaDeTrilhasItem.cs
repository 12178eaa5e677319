/*
 * Handles the W3 integration's list of trails: a stored procedure refreshes it, pending rows are
 * those with an empty EnviadoEm, and single items are looked up by id. Everything runs on the
 * caller's session.
 */
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.servicos.Entidades;
using NHibernate;
using NHibernate.Linq;

namespace br.ixvanor.produto.servicos.Persistencia.Repositorios
{
    public class RepositorioIntegracaoW3ListaDeTrilhasItem
    {
        private readonly ISession _session;

        public RepositorioIntegracaoW3ListaDeTrilhasItem(ISession session)
        {
            _session = session;
        }

        public IEnumerable<IntegracaoW3ListaDeTrilhasItem> ObterTodosOsItensQueAindaNaoForamEnviados()
        {
            return _session.Query<IntegracaoW3ListaDeTrilhasItem>().Where(item => !item.EnviadoEm.HasValue).ToList();
        }

        public IntegracaoW3ListaDeTrilhasItem ObterPeloId(int id)
        { 
            // Returns null when no item has the given id.
            return _session.Get<IntegracaoW3ListaDeTrilhasItem>(id);
        }

        public void ExecutarAProcedureParaAtualizarAListagem()
        {
            // Runs with the default command timeout, and the value UniqueResult returns is thrown
            // away.
            _session.CreateSQLQuery("EXEC PROC_AtualizarIntegracaoW3ListaDeTrilhas").UniqueResult();
        }
    }
}
