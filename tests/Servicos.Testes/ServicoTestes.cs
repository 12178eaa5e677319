/*
 * Starts the built service as its own process under mono-service and reads its console output. It
 * then checks the settings the service writes back and its shutdown on kill. A second test reloads
 * the settings cache directly to check which source wins for each key and which defaults the
 * intervals take.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using br.ixvanor.produto.servicos;
using Xunit;

namespace Servicos.Testes
{
    public class ServicoTestes : Teste
    {
        [Fact]
        public void OServicoIniciaSobOMonoServiceCopiaAsChavesParaOBancoEParaNoKill()
        {
            // With AtualizarChavesAgendador true, the service is expected to write its keys to
            // Configuracao and then set that flag to false.
            Configurar(("AtualizarChavesAgendador", "true"), ("TipoCarga", "antiga"));
            // Renaming this procedure makes the first round of the W3 course list fail.
            Executar("ALTER PROCEDURE PROC_AtualizarIntegracaoW3ListaDeCursos RENAME TO PROC_Renomeada");
            var raiz = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));
            // The pid that mono-service writes to this lock file is read later for kill; deleting
            // the file first keeps a stale pid from being used.
            var trava = Path.Combine(Path.GetTempPath(), "servico-teste.lock");
            File.Delete(trava);
            var saida = new StringBuilder();
            var processo = Process.Start(new ProcessStartInfo("mono-service", $"--no-daemon -l:{trava} Servicos.exe")
            {
                WorkingDirectory = Path.Combine(raiz, "src", "bin", "Debug", "net48"),
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            // Output arrives on another thread, so the builder is locked both here and in texto.
            processo.OutputDataReceived += (s, e) => { lock (saida) saida.AppendLine(e.Data); };
            processo.BeginOutputReadLine();
            Func<string> texto = () => { lock (saida) return saida.ToString(); };

            var jobsImediatos = new[]
            {
                "EncerramentoDeEventosFinalizados.Job_EncerramentoDeEventosFinalizados", "CopiarTrilhaIndiv.Job_CopiarTrilhaIndiv",
                "ExecutarIntegracaoEmMassa.Job_ExecutarIntegracaoEmMassa", "AtualizarDashboardMinhaEquipe.Job_AtualizarDashboardMinhaEquipe",
                "AtualizacaoDeAgendamentosDiversos.Job_AtualizacaoDeAgendamentosDiversos"
            };
            try
            {
                // Waits up to 90 seconds for a line containing Tarefas cont, the Quartz execution
                // line of each immediate job, and the failed procedure's name.
                Esperar(() => texto().Contains("Tarefas cont") && jobsImediatos.All(x => texto().Contains("Calling Execute on job " + x))
                    && texto().ToLowerInvariant().Contains("proc_atualizarintegracaow3listadecursos"), 90);
                // The pause leaves time for a second W3 round to appear in the output if the
                // interval were not kept.
                Thread.Sleep(3000);
            }
            finally
            {
                Executar("ALTER PROCEDURE PROC_Renomeada RENAME TO PROC_AtualizarIntegracaoW3ListaDeCursos");
            }
            // A failed round of the W3 lists waits for the interval like a good one.
            Assert.Single(texto().Split('\n'), x => x.Contains("Iniciando o envio da lista de cursos para a w3."));
            Assert.Contains("Criado o job do agendador de encerramento automático dos programas.", texto());
            Assert.Equal("C", Valor<string>("SELECT Valor FROM Configuracao WHERE Chave = 'TipoCarga'"));
            Assert.Equal("false", Valor<string>("SELECT Valor FROM Configuracao WHERE Chave = 'AtualizarChavesAgendador'"));

            // kill with no signal option sends SIGTERM to the pid read from the lock file.
            Process.Start("kill", File.ReadAllText(trava).Trim()).WaitForExit();
            // The W3 tasks stop without waiting out their interval of five minutes.
            Assert.True(processo.WaitForExit(30000));
            Assert.Contains("Serviço encerrado.", texto());
        }

        [Fact]
        public void AsChavesDoModuloNoBancoValemAntesDoAppConfigEOsIntervalosTemPadrao()
        {
            // TipoCarga in the table overrides the app config. An empty IdiomaPrincipal falls back
            // to PTBR. The unparsable intervals give 15 and 0.
            Configurar(("TipoCarga", "B"), ("IdiomaPrincipal", ""), ("IntervaloParaExecucaoDeJobDeAgendamento", "abc"),
                ("IntervaloParaExecucaoDeJobDeAtualizacaoagendamentosDiversos", "30"), ("IntervaloParaExecucaoDeJobDeIntegracaoEmMassa", "x"));
            // Inserted after Configurar has already reloaded, so the cache is reloaded again
            // below.
            Executar("INSERT INTO Configuracao (Modulo, Chave, Valor) VALUES ('OutroModulo', 'IntegracaoItensAC', 'N')");
            GerenciadorChaves.ObtenhaInstancia().CarregueValores();

            Assert.Equal("B", Constantes.TipoCarga);
            Assert.Equal("PTBR", Constantes.IdiomaPrincipal);
            // IntegracaoItensAC set under another module leaves the constant at S, while
            // RetornaValorBanco reads that row and returns N.
            Assert.Equal("S", Constantes.IntegracaoItensAC);
            Assert.Equal("N", Constantes.RetornaValorBanco("IntegracaoItensAC"));
            Assert.Equal("S", Constantes.RetornaValorBanco("IntegracaoItensPDI"));
            Assert.Equal(15, Constantes.IntervaloParaExecucaoDeJobDeAgendamento);
            Assert.Equal(30, Constantes.IntervaloParaExecucaoDeJobDeAtualizacaoDeAgendamentosDiversos);
            Assert.Equal(0, Constantes.IntervaloParaExecucaoDeJobDeIntegracaoEmMassa);
            Assert.True(Constantes.PossuiIntegracaoComAW3);
        }
    }
}
