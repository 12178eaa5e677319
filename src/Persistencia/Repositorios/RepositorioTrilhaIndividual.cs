using NHibernate;

namespace br.ixvanor.produto.servicos.Persistencia.Repositorios
{
    public class RepositorioTrilhaIndividual
    {
        private readonly ISession _session;

        public RepositorioTrilhaIndividual(ISession session)
        {
            _session = session;
        }

        /// <summary>
        /// Both ids are optional, and a null is passed on to the procedure as a database NULL.
        /// </summary>
        public void ClonarUsuarioTrilhaViaProcedure(int? idTrilha = null, int? idUsuario = null)
        {
            // ExecuteUpdate discards any result set, so the procedure's output is never read here.
            _session
                .CreateSQLQuery(@"EXEC PROC_ClonarTrilhaIndividual :@IdTrilha, :@IdUsuario")
                .SetParameter("@IdTrilha", idTrilha)
                .SetParameter("@IdUsuario", idUsuario)
                .ExecuteUpdate();
        }
    }
}
