/*
 * Closes every live event whose time has ended and registers attendance for students who joined
 * its video session, then catches up on attendance still missing for YouTube and external webinar
 * access. Events are handled one at a time. For each event, the closing and the attendance
 * registration run in parallel on the thread pool and are awaited together before the next event
 * starts. Each task logs its own exception without rethrowing, so one failing event does not stop
 * the rest. An error while loading data is logged by the outer catch and ends the run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using br.ixvanor.produto.servicos.Entidades;
using br.ixvanor.produto.servicos.Persistencia;
using br.ixvanor.produto.servicos.Persistencia.Repositorios;
using log4net;

namespace br.ixvanor.produto.servicos.Servicos
{
    public class ServicoDeEncerramentoDeEventosFinalizados
    {
        private readonly ServicoDeEncerramentoDeEventoNoYoutube _servicoDeEncerramentoDeEventoNoYoutube;
        private readonly ServicoDeRegistroDePresencaParaAlunosQueAcessaramAVideoConferencia _servicoDeRegistroDePresencaParaAlunosQueAcessaramAVideoConferencia;
        private readonly ILog _log;
        
        public ServicoDeEncerramentoDeEventosFinalizados(
            ServicoDeEncerramentoDeEventoNoYoutube servicoDeEncerramentoDeEventoNoYoutube,
            ServicoDeRegistroDePresencaParaAlunosQueAcessaramAVideoConferencia servicoDeRegistroDePresencaParaAlunosQueAcessaramAVideoConferencia)
        {
            _servicoDeEncerramentoDeEventoNoYoutube = servicoDeEncerramentoDeEventoNoYoutube;
            _servicoDeRegistroDePresencaParaAlunosQueAcessaramAVideoConferencia = servicoDeRegistroDePresencaParaAlunosQueAcessaramAVideoConferencia;
            _log = LogManager.GetLogger(GetType());
        }

        public async Task EncerrarEventosFinalizados()
        {
            try
            {
                IEnumerable<EventoAoVivo> eventos;
                using (var session = SessionFactory.Instancia.ObterSessao())
                {
                    var repositorioEventoAoVivo = new RepositorioEventoAoVivo(session);

                    // The event list is taken in its own session, which is disposed before any
                    // event is processed.
                    eventos = repositorioEventoAoVivo.ObterTodosOsEventosQueJaTerminaram();
                }

                foreach (var evento in eventos)
                {
                    var tarefas = new Task[]
                    {
                        EncerrarEvento(evento),
                        RegistrarPresencaParaOsAlunosQueAcessaramAVideoConferencia(evento)
                    };

                    // Awaiting here keeps at most two tasks running at once; ConfigureAwait(false)
                    // lets the loop continue on any thread.
                    await Task.WhenAll(tarefas).ConfigureAwait(false);
                }

                IEnumerable<AlunoAgenda> alunosAgendas;
                using(var session = SessionFactory.Instancia.ObterSessao())
                {
                    var repositorioAlunoAgenda = new RepositorioAlunoAgenda(session);

                    var alunosAgendasYoutube = repositorioAlunoAgenda.ObterTodosEmQueOAlunoAcessouAVideoConferenciaEAindaNaoFoiRegistradaAPresenca();
                    var alunosAgendasExterno = repositorioAlunoAgenda.ObterTodosEmQueOAlunoAcessouWebinarExternoEAindaNaoFoiRegistradaAPresenca();

                    // Union drops records that compare equal, so a record that appears in both
                    // lists is registered once.
                    alunosAgendas = alunosAgendasYoutube.Union(alunosAgendasExterno);
                }

                // This runs only after every event has been processed.
                await RegistrarPresencasQueFaltaram(alunosAgendas).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message, ex);
            }
        }

        private Task EncerrarEvento(EventoAoVivo eventoAoVivo)
        {
            return Task.Run(() =>
            {
                try
                {
                    EncerrarEventoNoYoutube(eventoAoVivo);

                    // This uses the state loaded at the start of the run; the YouTube step runs
                    // first, and if it throws, the system update is skipped.
                    if (eventoAoVivo.EstaTransmitindo())
                    {
                        EncerrarEventoNoSistema(eventoAoVivo.Id);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex.Message, ex);
                }
            });
        }

        private void EncerrarEventoNoYoutube(EventoAoVivo eventoAoVivo)
        {
            _servicoDeEncerramentoDeEventoNoYoutube.EncerrarEventoNoYoutube(eventoAoVivo.IdDoLiveBroadcastDeTeste);
            _servicoDeEncerramentoDeEventoNoYoutube.EncerrarEventoNoYoutube(eventoAoVivo.IdDoLiveBroadcast);
        }

        private void EncerrarEventoNoSistema(int idDoEvento)
        {
            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                // Uses the default isolation level; the commit runs even when the event is no
                // longer found, which leaves nothing changed.
                session.Transaction.Begin();

                var repositorioEvento = new RepositorioEventoAoVivo(session);
                var eventoAoVivo = repositorioEvento.ObterPeloId(idDoEvento);

                if (eventoAoVivo != null)
                {
                    eventoAoVivo.EncerrarTransmissao();
                }

                session.Transaction.Commit();
            }
        }

        private Task RegistrarPresencaParaOsAlunosQueAcessaramAVideoConferencia(EventoAoVivo eventoAoVivo)
        {
            return Task.Run(() =>
            {
                try
                {
                    _servicoDeRegistroDePresencaParaAlunosQueAcessaramAVideoConferencia.RegistrarPresencaParaTodosOsAlunosQueAcessaramAVideoConferencia(eventoAoVivo.Id);
                }
                catch (Exception ex)
                {
                    _log.Error(ex.Message, ex);
                }
            });
        }

        private Task RegistrarPresencasQueFaltaram(IEnumerable<AlunoAgenda> alunosAgendas)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Grouping by agenda id gives each agenda one call: records for agendas 5, 5
                    // and 8 produce a call for 5 with two records and one for 8 with one record.
                    var agendas = alunosAgendas.GroupBy(x => x.IdDaAgenda);

                    // An exception on one agenda stops the agendas after it, since the try
                    // surrounds the whole loop.
                    foreach (var agenda in agendas)
                    {
                        _servicoDeRegistroDePresencaParaAlunosQueAcessaramAVideoConferencia.RegistrarPresencaParaTodosOsAlunosQueAcessaramAVideoConferencia(agenda.Key, agenda);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex.Message, ex);
                }
            });
        }
    }
}
