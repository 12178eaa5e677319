/*
 * Loads live events through the caller's NHibernate session: by id, all of them, by a caller-built
 * expression, or split by whether their real end time has passed in UTC. Each list query runs and
 * is materialized with ToList before the method returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.servicos.Entidades;
using NHibernate;
using NHibernate.Linq;

namespace br.ixvanor.produto.servicos.Persistencia.Repositorios
{
    public class RepositorioEventoAoVivo
    {
        private readonly ISession _session;

        public RepositorioEventoAoVivo(NHibernate.ISession session)
        {
            _session = session;
        }

        public EventoAoVivo ObterPeloId(int id)
        { 
            return _session.Get<EventoAoVivo>(id);
        }

        public IEnumerable<EventoAoVivo> ObterTodos()
        {
            return _session.Query<EventoAoVivo>().ToList();
        }

        public IEnumerable<EventoAoVivo> ObterTodosOnde(System.Linq.Expressions.Expression<Func<EventoAoVivo, bool>> expressao)
        {
            return _session.Query<EventoAoVivo>().Where(expressao).ToList();
        }

        public IEnumerable<EventoAoVivo> ObterTodosOsEventosQueJaTerminaram()
        {
            // An event counts as ended only if its real end is before the current UTC time and its
            // status is Transmitindo or Concluido; events with any other status are left out even
            // after their end has passed.
            return _session.Query<EventoAoVivo>().Where(
                x => 
                    x.FimRealUtc < DateTime.UtcNow &&
                    (x.Status == EventoAoVivo.EventoAoVivoStatus.Transmitindo || x.Status == EventoAoVivo.EventoAoVivoStatus.Concluido)
                ).ToList();
        }
        
        public IEnumerable<EventoAoVivo> ObterTodosOsEventosQueAindaNaoTerminaram()
        {
            // Checks only the end time, with no status filter. Both comparisons are strict, so an
            // event whose end equals the moment of the query falls in neither list.
            return _session.Query<EventoAoVivo>().Where(x => x.FimRealUtc > DateTime.UtcNow).ToList();
        }
    }
}
