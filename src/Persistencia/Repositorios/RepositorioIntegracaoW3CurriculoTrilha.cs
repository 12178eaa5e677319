/*
 * Reads curriculum trail rows for the W3 integration that are still waiting to be sent, detected
 * by an empty EnviadoEm. One method returns them across all employees, the other filters by a
 * single external employee code, through the caller's NHibernate session.
 */
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.servicos.Entidades;
using NHibernate;
using NHibernate.Linq;

namespace br.ixvanor.produto.servicos.Persistencia.Repositorios
{
    public class RepositorioIntegracaoW3CurriculoTrilha
    {
        private readonly ISession _session;

        public RepositorioIntegracaoW3CurriculoTrilha(ISession session)
        {
            _session = session;
        }

        public IEnumerable<IntegracaoW3CurriculoTrilha> ObterTodosOsItensQueAindaNaoForamEnviados()
        {
            return _session.Query<IntegracaoW3CurriculoTrilha>().Where(item => !item.EnviadoEm.HasValue).ToList();
        }

        public IEnumerable<IntegracaoW3CurriculoTrilha> ObterTodosOsItensDoUsuarioQueAindaNaoForamEnviados(string codFuncionarioExterno)
        {
            // The unsent test and the code equality are sent as a single query, so other
            // employees' rows are never loaded.
            return _session.Query<IntegracaoW3CurriculoTrilha>().Where(
                item => !item.EnviadoEm.HasValue 
                    && item.CodFuncionarioExterno == codFuncionarioExterno
            ).ToList();
        }
    }
}
