/*
 * Uses raw SQL on the caller's NHibernate session to report whether a user import created by the
 * integration is waiting for password rules.
 */
using NHibernate;
using NHibernate.Linq;

namespace br.ixvanor.produto.servicos.Persistencia.Repositorios
{
    public class RepositorioIntegracaoEmMassa
    {
        private readonly ISession _session;

        public RepositorioIntegracaoEmMassa(NHibernate.ISession session)
        {
            _session = session;
        }

        public int ExisteIntegracaoPendente()
        {
            dynamic importacaoUsuario = _session.CreateSQLQuery(
                "SELECT * FROM ImportacaoUsuario WHERE CriadaPor = 'Integracao' AND Situacao = 'AguardandoRegrasSenha'"
                ).UniqueResult();

            // UniqueResult throws when more than one row matches. With one row, the row's first
            // column is returned; with none, 0.
            return (importacaoUsuario != null) ? importacaoUsuario[0] : 0;
        }
    }
}
