/*
 * Exposes four parameterless stored procedures that refresh data, each run as native SQL on the
 * injected NHibernate session. Each uses a command timeout of 0, which ADO.NET providers such as
 * SqlClient treat as no limit. The caller owns the session and any transaction, and the code
 * enforces no call order.
 */
using NHibernate;

namespace br.ixvanor.produto.servicos.Persistencia.Repositorios
{
    public class RepositorioDashboardMinhaEquipe
    {
        private readonly ISession _session;

        public RepositorioDashboardMinhaEquipe(ISession session)
        {
            _session = session;
        }

        public void AtualizarStatusDosUsuarioNosCursos()
        {
            _session.CreateSQLQuery("EXEC PROC_AtualizarStatusDosUsuariosNosCursos")
                .SetTimeout(0)
                .ExecuteUpdate();
        }

        public void AtualizarConteudosEncerradosRecentemente()
        {
            _session.CreateSQLQuery("EXEC PROC_AtualizarConteudosEncerradosRecentemente")
                .SetTimeout(0)
                .ExecuteUpdate();
        }

        public void AtualizarMediaDosUsuarioNosCursos()
        {
            _session.CreateSQLQuery("EXEC PROC_AtualizarMediasDosUsuariosNosCursos")
                .SetTimeout(0)
                .ExecuteUpdate();
        }

        public void AtualizarConteudosProximosDoVencimento()
        {
            _session.CreateSQLQuery("EXEC PROC_AtualizarConteudosProximosDoVencimento")
                .SetTimeout(0)
                .ExecuteUpdate();
        }
    }
}
