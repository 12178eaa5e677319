/*
 * Finds trail enrolments that lack a per-user copy of the trail, and starts copies through a
 * stored procedure that takes an optional trail id and user id. Both run on the caller's
 * NHibernate session.
 */
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.servicos.Entidades;
using NHibernate;
using NHibernate.Linq;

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
        /// Enrolments whose user has no individual copy of the enrolled trail.
        /// </summary>
        public List<UsuariosTrilha> ObterUsuarioTrilhaSemTrilhaIndiv()
        {
            return _session.Query<UsuariosTrilha>()
                .Where(x => !_session.Query<TrilhaIndiv>().Any(y => y.IdUsuario == x.IdUsuario && y.IdTrilha == x.IdTrilha))
                .ToList();
        }

        public void ClonarUsuarioTrilhaViaProcedure(int? idTrilha = null, int? idUsuario = null)
        {
            // Both ids are passed exactly as given, null included. ExecuteUpdate returns an
            // affected-row count, which is discarded.
            _session
                .CreateSQLQuery(@"EXEC PROC_ClonarTrilhaIndividual :@IdTrilha, :@IdUsuario")
                .SetParameter("@IdTrilha", idTrilha)
                .SetParameter("@IdUsuario", idUsuario)
                .ExecuteUpdate();
        }
    }
}
