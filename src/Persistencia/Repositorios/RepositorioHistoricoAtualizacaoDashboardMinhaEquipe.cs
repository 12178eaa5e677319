/*
 * Persists a dashboard-update history record through the injected NHibernate session. When the row
 * is actually written depends on the caller's flush or transaction and on the entity's id
 * generator.
 */
using br.ixvanor.produto.servicos.Entidades;
using NHibernate;

namespace br.ixvanor.produto.servicos.Persistencia.Repositorios
{
    public class RepositorioHistoricoAtualizacaoDashboardMinhaEquipe
    {
        private readonly ISession _session;

        public RepositorioHistoricoAtualizacaoDashboardMinhaEquipe(ISession session)
        {
            _session = session;
        }

        public void Salvar(HistoricoAtualizacaoDashboardMinhaEquipe registro)
        {
            _session.Save(registro);
        }
    }
}
