/*
 * Reads Canal entities through one injected NHibernate session. The lookups that filter on
 * programs eager-load each channel's Programas with FetchMany, and list results are materialized
 * with ToList while the session is open.
 */
using br.ixvanor.produto.servicos.Entidades;
using Dapper;
using NHibernate;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace br.ixvanor.produto.servicos.Persistencia.Repositorios
{
    public class RepositorioCanal
    {
        private readonly ISession _session;

        public RepositorioCanal(ISession session)
        {
            _session = session;
        }

        public Canal ObterPeloId(int id)
        {
            // Get returns null when no Canal has that id.
            return _session.Get<Canal>(id);
        }

        public IEnumerable<Canal> ObterTodos()
        {
            return _session.Query<Canal>().ToList();
        }

        public IEnumerable<Canal> ObterTodosOnde(Expression<Func<Canal, bool>> expressao)
        {
            // NHibernate translates the expression to SQL, so it may only use members and calls
            // the LINQ provider can translate.
            return _session.Query<Canal>().Where(expressao).ToList();
        }

        public Canal ObterCanalPeloIdDoPrograma(int idDoPrograma)
        {
            // SingleOrDefault returns null when no channel holds the program and throws when more
            // than one does.
            return _session
                    .Query<Canal>()
                    .FetchMany(x => x.Programas)
                    .SingleOrDefault(x => x.Programas.Any(y => y.Id == idDoPrograma));
        }

        public Canal ObterCanalPeloIdDaAgenda(int idDaAgenda)
        {
            return _session
                    .Query<Canal>()
                    .FetchMany(x => x.Programas)
                    .SingleOrDefault(x => x.Programas.Any(y => y.IdDaAgenda == idDaAgenda));
        }

        public IEnumerable<Canal> ObterTodosOsCanaisComProgramasQueAindaNaoTerminaram()
        {
            return _session.Query<Canal>()
                .FetchMany(x => x.Programas)
                .Where(x => x.Programas
                    .Any(y => y.FimRealUtc > DateTime.UtcNow))
                .ToList();
        }

        /// <summary>
        /// Both time filters test single programs, so a channel with one finished and one pending
        /// program appears in both lists.
        /// </summary>
        public IEnumerable<Canal> ObterTodosOsCanaisComProgramasFinalizados()
        {
            return _session.Query<Canal>()
                .FetchMany(x => x.Programas)
                .Where(x => x.Programas
                    .Any(y => y.FimRealUtc <= DateTime.UtcNow))
                .ToList();
        }
    }
}
