/*
 * Tests the closing of live events. One job schedules closings on the started scheduler, another
 * ends events already past their end, and a service closes a single event on demand. Each agenda
 * gets one approved student who reached the video conference. Each event gets a main and a test
 * broadcast. Results are read from the event status and from the logged requests for broadcast
 * transitions and attendance registration.
 */
using System;
using System.Linq;
using br.ixvanor.produto.servicos.Jobs;
using br.ixvanor.produto.servicos.Servicos;
using br.ixvanor.produto.servicos.Windsor;
using Xunit;

namespace Servicos.Testes
{
    public class EventosTestes : Teste
    {
        public EventosTestes()
        {
            Limpar("EventoAoVivo", "AlunoAgenda", "Aluno", "Agenda");
        }

        private static int InserirAgenda(DateTime data, string urlLinkExterno, int idDoAluno)
        {
            var agenda = Inserir("INSERT INTO Agenda (Data, HorarioInicial, HorarioFinal, UrlLinkExterno) VALUES (@data, '08:00', '10:00', @urlLinkExterno)",
                new { data = data.Date, urlLinkExterno });
            // The user id is the student id plus 1000, so student 501 becomes user 1501 in the
            // attendance body.
            Executar("INSERT INTO Aluno (IdPapel, IdUsuario) VALUES (@idDoAluno, @idDoUsuario)", new { idDoAluno, idDoUsuario = idDoAluno + 1000 });
            Executar(@"INSERT INTO AlunoAgenda (IdAgenda, TipoDeInscricao, AcessouVideoConferencia, Compareceu, Status, IdAluno)
                       VALUES (@agenda, 'VideoConferencia', @sim, NULL, 'Aprovado', @idDoAluno)", new { agenda, sim = true, idDoAluno });
            return agenda;
        }

        private static int InserirEvento(int agenda, string broadcast, DateTime fimRealUtc, string status)
        {
            // The test broadcast id is the main id plus -teste. The event starts one hour before
            // its end, with official and real times equal.
            return Inserir(@"INSERT INTO EventoAoVivo (IdAgenda, IdDoLiveBroadcast, IdDoLiveStream, UrlDeIngestao, NomeDoStream, UrlDaTransmissao,
                                 IdDoLiveBroadcastDeTeste, IdDoLiveStreamDeTeste, NomeDoStreamDeTeste, UrlDaTransmissaoDoTeste, Resolucao,
                                 InicioOficialUtc, FimOficialUtc, InicioRealUtc, FimRealUtc, Status)
                             VALUES (@agenda, @broadcast, 'stream', 'rtmp://ingestao', 'stream', 'https://transmissao',
                                 @broadcastDeTeste, 'stream-teste', 'stream-teste', 'https://teste', '720p',
                                 @inicio, @fimRealUtc, @inicio, @fimRealUtc, @status)",
                new { agenda, broadcast, broadcastDeTeste = broadcast + "-teste", inicio = fimRealUtc.AddHours(-1), fimRealUtc, status });
        }

        private static string Status(int evento) => Valor<string>("SELECT Status FROM EventoAoVivo WHERE Id = @evento", new { evento });

        /// <summary>
        /// Returns the id query parameter of each transition request, in arrival order.
        /// </summary>
        private static string[] Transicoes(int inicio)
            => Requisicoes(inicio, "/liveBroadcasts/transition").Select(x => Consulta(x)["id"]).ToArray();

        [Fact]
        public void OEventoQueAindaNaoTerminouEEncerradoNoSeuFimComAPresencaRegistrada()
        {
            var agenda = InserirAgenda(DateTime.Today, "", 501);
            var evento = InserirEvento(agenda, "bc-automatico", DateTime.UtcNow.AddSeconds(3), "Transmitindo");
            var inicio = InicioDoRegistro();
            // The job only schedules the closing three seconds ahead; the started scheduler is
            // what runs it.
            SchedulerIniciado();

            new JobDeAgendamentoDoEncerramentoAutomaticoDosEventos().Execute(null).Wait();

            // Closing happens on a scheduler thread, so the test waits for the attendance request
            // before asserting.
            Esperar(() => Requisicoes(inicio, "/ListaDePresenca/RegistrarPresencas").Any());
            Assert.Equal("Concluido", Status(evento));
            // The test broadcast is transitioned before the main one.
            Assert.Equal(new[] { "bc-automatico-teste", "bc-automatico" }, Transicoes(inicio));
            var presenca = Corpo(Requisicoes(inicio, "/ListaDePresenca/RegistrarPresencas").Single());
            Assert.Equal(agenda, (int)presenca["IdDaAgenda"]);
            Assert.Equal(1501, (int)presenca["Alunos"].Single()["IdDoUsuario"]);
        }

        [Fact]
        public void OsEventosFinalizadosSaoEncerradosEAsPresencasQueFaltaramSaoEnviadasPorAgenda()
        {
            var ontem = DateTime.Today.AddDays(-1);
            var agendaDoEvento = InserirAgenda(ontem, "", 502);
            var webinarExterno = InserirAgenda(ontem, "https://webinar.externo", 503);
            // Agendas: yesterday's with the event, yesterday's external webinar, and tomorrow's
            // external webinar.
            InserirAgenda(DateTime.Today.AddDays(1), "https://webinar.futuro", 504);
            var evento = InserirEvento(agendaDoEvento, "bc-finalizado", DateTime.UtcNow.AddHours(-1), "Transmitindo");
            var inicio = InicioDoRegistro();

            new JobDeEncerramentoDeEventosFinalizados().Execute(null).Wait();

            Assert.Equal("Concluido", Status(evento));
            // Unlike the scheduled path, no test-broadcast transition is made here.
            Assert.Equal(new[] { "bc-finalizado" }, Transicoes(inicio));
            var agendas = Requisicoes(inicio, "/ListaDePresenca/RegistrarPresencas").Select(x => (int)Corpo(x)["IdDaAgenda"]).ToList();
            // The event's agenda is posted twice and the external webinar once; tomorrow's agenda
            // is not posted.
            Assert.Equal(new[] { agendaDoEvento, agendaDoEvento, webinarExterno }, agendas.OrderBy(x => x).ToArray());
        }

        [Fact]
        public void SoOEventoTerminadoETransmitindoEConcluido()
        {
            var agenda = InserirAgenda(DateTime.Today, "", 505);
            // One event ended five minutes ago but is Pronto; the other is still transmitting and
            // ends in an hour.
            var parado = InserirEvento(agenda, "bc-parado", DateTime.UtcNow.AddMinutes(-5), "Pronto");
            var futuro = InserirEvento(agenda, "bc-automatico", DateTime.UtcNow.AddHours(1), "Transmitindo");
            var inicio = InicioDoRegistro();
            var servico = ContainerBootstrapper.Instance.Container.Resolve<ServicoDeEncerramentoDeEvento>();

            servico.EncerrarEventoCasoJaTenhaTerminado(parado);
            servico.EncerrarEventoCasoJaTenhaTerminado(futuro);
            // An id with no row must not throw.
            servico.EncerrarEventoCasoJaTenhaTerminado(-1);

            Assert.Equal("Pronto", Status(parado));
            Assert.Equal("Transmitindo", Status(futuro));
            // EndsWith matches only requests on that path, not the transition path. The three
            // calls make two such requests and no transition.
            Assert.Equal(2, Requisicoes(inicio, "/youtube/v3/liveBroadcasts").Count);
            Assert.Empty(Transicoes(inicio));
        }
    }
}
