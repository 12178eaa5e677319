/*
 * Tests stopping live programs. The scheduled job stops a program when it ends. The service,
 * called directly, only clears the database flag for a program already stopped on Azure. Each test
 * starts from a single running channel.
 */
using System;
using System.Linq;
using br.ixvanor.produto.servicos.Jobs;
using br.ixvanor.produto.servicos.Servicos;
using br.ixvanor.produto.servicos.Windsor;
using Xunit;

namespace Servicos.Testes
{
    public class ProgramasTestes : Teste
    {
        /// <summary>
        /// Id of the channel the constructor inserts; every program is attached to it.
        /// </summary>
        private readonly int _canal;

        public ProgramasTestes()
        {
            Limpar("Programa", "Canal");
            _canal = Inserir("INSERT INTO Canal (Nome, EstaRodando, IdentificacaoNoAzure, IngestUrl, PreviewUrl) VALUES ('Canal', @sim, 'canal-lms', 'rtmp://ingest', 'https://preview')", new { sim = true });
        }

        /// <summary>
        /// Inserts a program that is both running and transmitting, started one hour before
        /// fimRealUtc.
        /// </summary>
        private int InserirPrograma(string identificacaoNoAzure, DateTime fimRealUtc)
        {
            return Inserir(@"INSERT INTO Programa (Nome, InicioOficialUtc, FimOficialUtc, InicioRealUtc, FimRealUtc, EstaRodando, EstaTransmitindo,
                                 IdentificacaoNoAzure, UrlDaTransmissaoAoVivo, UrlDaGravacao, IdAgenda, IdCanal)
                             VALUES ('Programa', @inicio, @fimRealUtc, @inicio, @fimRealUtc, @sim, @sim, @identificacaoNoAzure, 'https://ao-vivo', 'https://gravacao', 1, @canal)",
                new { inicio = fimRealUtc.AddHours(-1), fimRealUtc, sim = true, identificacaoNoAzure, canal = _canal });
        }

        private static bool EstaRodando(int programa) => Valor<bool>("SELECT EstaRodando FROM Programa WHERE Id = @programa", new { programa });

        [Fact]
        public void OProgramaRodandoEParadoNoAzureENoBancoAoTerminar()
        {
            var programa = InserirPrograma("programa-rodando", DateTime.UtcNow.AddSeconds(3));
            var inicio = InicioDoRegistro();
            SchedulerIniciado();

            new JobDeAgendamentoDoEncerramentoAutomaticoDosProgramas().Execute(null).Wait();

            // The stop runs on a scheduler thread, so the test polls the database flag.
            Esperar(() => !EstaRodando(programa));
            var paradas = Requisicoes(inicio, "/Stop");
            Assert.Single(paradas);
            Assert.Equal(202, (int)paradas[0]["Status"]);
        }

        [Fact]
        public void UmProgramaJaParadoNoAzureSoEParadoNoBancoEUmIdSemCanalEErro()
        {
            // Identification programa-parado is expected to be reported as already stopped. The
            // service then clears the flag after one lookup on /Programs and sends no Stop.
            var programa = InserirPrograma("programa-parado", DateTime.UtcNow.AddMinutes(-1));
            var inicio = InicioDoRegistro();
            var servico = ContainerBootstrapper.Instance.Container.Resolve<ServicoDeEncerramentoDePrograma>();

            servico.PararOProgramaCasoJaTenhaTerminado(programa);

            Assert.False(EstaRodando(programa));
            Assert.Empty(Requisicoes(inicio, "/Stop"));
            Assert.Single(Requisicoes(inicio, "/Programs"));
            // The table holds one program, so id + 1000 has no row and must raise
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => servico.PararOProgramaCasoJaTenhaTerminado(programa + 1000));
        }
    }
}
