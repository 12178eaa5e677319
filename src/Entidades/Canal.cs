/*
 * A channel owns a collection of programmes. It answers questions about one of them by id: whether
 * it has finished, is running or is transmitting, and what its Azure identification is. It can
 * also close that programme. Every by-id lookup uses SingleOrDefault, so an unknown id throws
 * InvalidOperationException with a message naming the id, and two programmes sharing an id make
 * SingleOrDefault itself throw. The list of programmes not yet finished is built against the UTC
 * clock at the moment of the call.
 */
using System.Collections.Generic;
using System.Linq;

namespace br.ixvanor.produto.servicos.Entidades
{
    public class Canal
    {
        public virtual int Id { get; protected set; }
        public virtual string Nome { get; protected set; }
        public virtual bool EstaRodando { get; protected set; }
        public virtual string IdentificacaoNoAzure { get; protected set; }
        public virtual string IngestUrl { get; protected set; }
        public virtual string PreviewUrl { get; protected set; }

        /// <summary>
        /// Backing collection that every query in the class reads. It starts as an empty list, so a
        /// new channel answers every by-id call with the not-scheduled exception.
        /// </summary>
        private ICollection<Programa> _programas = new List<Programa>();
        public virtual IEnumerable<Programa> Programas
        {
            get { return _programas; }
            // The assigned sequence must implement ICollection<Programa>, or the cast throws
            // InvalidCastException.
            protected set { _programas = (ICollection<Programa>)value; }
        }

        protected Canal()
        {
        }

        public virtual void EncerrarPrograma(int idDoPrograma)
        {
            // The channel only checks that the programme belongs to it; the closing itself is
            // delegated to the programme's own Encerrar.
            var programaParaEncerrar = _programas.SingleOrDefault(x => x.Id == idDoPrograma);

            if (programaParaEncerrar == null)
                throw new System.InvalidOperationException($"O programa {idDoPrograma} não está agendado nesse canal.");

            programaParaEncerrar.Encerrar();
        }
        public virtual IEnumerable<Programa> ObterTodosOsProgramasQueAindaNaoTerminaram()
        {
            // ToList returns a snapshot fixed at call time. A programme whose FimRealUtc equals
            // the current instant is already left out, because the comparison is strictly greater.
            return _programas.Where(x => x.FimRealUtc > System.DateTime.UtcNow).ToList();
        }

        /// <summary>
        /// Same lookup-then-delegate pattern as the methods below, each differing only in which
        /// member of the found programme it returns.
        /// </summary>
        public virtual bool OProgramaJaTerminou(int idDoPrograma)
        {
            var programaEncontrado = _programas.SingleOrDefault(x => x.Id == idDoPrograma);

            if (programaEncontrado == null)
                throw new System.InvalidOperationException($"O programa {idDoPrograma} não está agendado nesse canal.");

            return programaEncontrado.JaTerminou();
        }

        public virtual bool OProgramaEstaRodando(int idDoPrograma)
        {
            var programaEncontrado = _programas.SingleOrDefault(x => x.Id == idDoPrograma);

            if (programaEncontrado == null)
                throw new System.InvalidOperationException($"O programa {idDoPrograma} não está agendado nesse canal.");

            return programaEncontrado.EstaRodando;
        }

        public virtual bool OProgramaEstaTransmitindo(int idDoPrograma)
        {
            var programaEncontrado = _programas.SingleOrDefault(x => x.Id == idDoPrograma);

            if (programaEncontrado == null)
                throw new System.InvalidOperationException($"O programa {idDoPrograma} não está agendado nesse canal.");

            return programaEncontrado.EstaTransmitindo;
        }

        public virtual string ObterAIdentificacaoDoProgramaNoAzure(int idDoPrograma)
        {
            var programaEncontrado = _programas.SingleOrDefault(x => x.Id == idDoPrograma);

            if (programaEncontrado == null)
                throw new System.InvalidOperationException($"O programa {idDoPrograma} não está agendado nesse canal.");

            return programaEncontrado.IdentificacaoNoAzure;
        }
    }
}
