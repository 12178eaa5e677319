/*
 * Ends one live event once its real end time has passed. It loads the event, completes its YouTube
 * broadcasts, and, if the event is still marked as transmitting, reloads it in a fresh session to
 * mark the transmission ended and commit. Each database access opens its own short session, so the
 * later steps check the copy loaded at the start.
 */
using System;
using System.Data;
using br.ixvanor.produto.servicos.Entidades;
using br.ixvanor.produto.servicos.Persistencia;
using br.ixvanor.produto.servicos.Persistencia.Repositorios;

namespace br.ixvanor.produto.servicos.Servicos
{
    public class ServicoDeEncerramentoDeEvento
    {
        private readonly ServicoDeEncerramentoDeEventoNoYoutube _servicoDeEncerramentoDeEventoNoYoutube;

        public ServicoDeEncerramentoDeEvento(ServicoDeEncerramentoDeEventoNoYoutube servicoDeEncerramentoDeEventoNoYoutube)
        {
            _servicoDeEncerramentoDeEventoNoYoutube = servicoDeEncerramentoDeEventoNoYoutube;
        }

        public void EncerrarEventoCasoJaTenhaTerminado(int idDoEvento)
        {
            var eventoAoVivo = ObterOEventoAoVivoPeloId(idDoEvento);

            if (eventoAoVivo == null)
                return;

            // The comparison is strict and in UTC, so an event whose end equals the current
            // instant is left for a later call.
            if (eventoAoVivo.FimRealUtc < DateTime.UtcNow)
            {
                EncerrarEvento(eventoAoVivo);
            }
        }

        private EventoAoVivo ObterOEventoAoVivoPeloId(int idDoEvento)
        {
            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                var repositorioEvento = new RepositorioEventoAoVivo(session);
                return repositorioEvento.ObterPeloId(idDoEvento);
            }
        }

        private void EncerrarEvento(EventoAoVivo eventoAoVivo)
        {
            // The YouTube step runs first and unconditionally; if it throws, the system state is
            // not changed.
            EncerrarEventoNoYoutube(eventoAoVivo);

            if (eventoAoVivo.EstaTransmitindo())
            {
                EncerrarEventoNoSistema(eventoAoVivo.Id);
            }
        }

        private void EncerrarEventoNoYoutube(EventoAoVivo eventoAoVivo)
        {
            _servicoDeEncerramentoDeEventoNoYoutube.EncerrarEventoNoYoutube(eventoAoVivo.IdDoLiveBroadcastDeTeste);
            // The test broadcast is ended before the main one, each through the same
            // list-then-transition call.
            _servicoDeEncerramentoDeEventoNoYoutube.EncerrarEventoNoYoutube(eventoAoVivo.IdDoLiveBroadcast);
        }

        private void EncerrarEventoNoSistema(int idDoEvento)
        {
            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                session.Transaction.Begin(IsolationLevel.ReadUncommitted);

                var repositorioEvento = new RepositorioEventoAoVivo(session);
                var eventoAoVivo = repositorioEvento.ObterPeloId(idDoEvento);
                
                // The commit happens only when the event is found again; otherwise the session is
                // disposed without a commit.
                if (eventoAoVivo != null)
                {
                    eventoAoVivo.EncerrarTransmissao();

                    session.Transaction.Commit();
                }
            }
        }
    }
}
