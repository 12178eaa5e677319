/*
 * Runs each scheduled job once by calling Execute(null) and waiting on its task. It then checks
 * what the job did through the database and the logged HTTP requests. Each test first empties the
 * tables it reads. It also takes a marker, either the request log size or the last procedure call
 * id, so that only calls made by the job are compared. Tests that rename a procedure restore it in
 * a finally block, so later tests sharing the database see the original.
 */
using System;
using System.Linq;
using br.ixvanor.produto.servicos.Jobs;
using Xunit;

namespace Servicos.Testes
{
    public class AgendamentosTestes : Teste
    {
        [Fact]
        public void UmaImportacaoPendenteIniciaAIntegracaoEmMassaNoLms()
        {
            Limpar("ImportacaoUsuario");
            // Inserir returns the new identity, which the job is expected to send back as the form
            // field idImportacao.
            var importacao = Inserir("INSERT INTO ImportacaoUsuario (CriadaPor, Situacao) VALUES ('Integracao', 'AguardandoRegrasSenha')", null);
            var inicio = InicioDoRegistro();

            new JobDeExecutarIntegracaoEmMassa().Execute(null).Wait();

            var requisicao = Requisicoes(inicio, "/ImportacaoEmMassa/IniciarIntegracao").Single();
            Assert.Equal($"idImportacao={importacao}", (string)requisicao["Corpo"]);
            Assert.Equal(200, (int)requisicao["Status"]);
        }

        [Fact]
        public void ODashboardRodaAsQuatroProceduresEmOrdemERegistraOHistorico()
        {
            Limpar("HistoricoAtualizacaoDashboardMinhaEquipe");
            // Procedure calls are logged with growing ids, so only calls after this id belong to
            // the job.
            var ultima = UltimaChamadaDeProcedure();

            new JobDeAtualizacaoDoDashboardMinhaEquipe().Execute(null).Wait();

            // ChamadasDeProcedureDesde orders by log id, so this checks the run order; a call
            // without parameters leaves a trailing colon.
            Assert.Equal(new[]
            {
                "PROC_AtualizarConteudosEncerradosRecentemente:", "PROC_AtualizarStatusDosUsuariosNosCursos:",
                "PROC_AtualizarMediasDosUsuariosNosCursos:", "PROC_AtualizarConteudosProximosDoVencimento:"
            }, ChamadasDeProcedureDesde(ultima));
            Assert.Equal("Sucesso", Valor<string>("SELECT Status FROM HistoricoAtualizacaoDashboardMinhaEquipe"));
        }

        [Fact]
        public void UmaFalhaNoDashboardRegistraErroComAMensagem()
        {
            Limpar("HistoricoAtualizacaoDashboardMinhaEquipe");
            // With the third procedure missing, the job fails partway through its sequence.
            Executar("ALTER PROCEDURE PROC_AtualizarMediasDosUsuariosNosCursos RENAME TO PROC_Renomeada");
            try
            {
                // There is no catch here, so the test passes only if the job records the failure
                // and completes instead of faulting the task.
                new JobDeAtualizacaoDoDashboardMinhaEquipe().Execute(null).Wait();
            }
            finally
            {
                Executar("ALTER PROCEDURE PROC_Renomeada RENAME TO PROC_AtualizarMediasDosUsuariosNosCursos");
            }

            var historico = Consultar<(string Status, string Observacao)>("SELECT Status, Observacao FROM HistoricoAtualizacaoDashboardMinhaEquipe").Single();
            Assert.Equal("Erro", historico.Status);
            // Compared in lower case so the check does not depend on how the database cases the
            // missing name.
            Assert.Contains("proc_atualizarmediasdosusuariosnoscursos", historico.Observacao.ToLowerInvariant());
        }

        [Fact]
        public void AFilaDoBancoRecalculaCadaUsuarioEConteudoUmaVezEEsvazia()
        {
            Limpar("FilaBanco", "TrilhaIndivItem", "TrilhaIndiv", "Usuario");
            // Users 11 (Ativo) and 12 (Demitido) each get a copy of track 5 with an online course
            // (20), a classroom course (22) and a video (21).
            Executar("INSERT INTO Usuario (IdPessoa, Documento, Status) VALUES (11, '111', 'Ativo'), (12, '222', 'Demitido')");
            foreach (var usuario in new[] { 11, 12 })
            {
                var copia = Inserir("INSERT INTO TrilhaIndiv (IdUsuario, IdTrilha, DataCopia) VALUES (@usuario, 5, @hoje)", new { usuario, hoje = DateTime.Today });
                Executar("INSERT INTO TrilhaIndivItem (IdTrilhaIndiv, IdConteudo, TipoConteudoTrilha) VALUES (@copia, 20, 'CursoOnline'), (@copia, 22, 'CursoPresencial'), (@copia, 21, 'Video')", new { copia });
            }
            // The queue holds pair 10/20 twice, pair 11/20 once, and one track row carrying only
            // Parametros3 = 5.
            Executar(@"INSERT INTO FilaBanco (Parametros1, Parametros2, Parametros3, NomeRotina) VALUES
                       ('10', '20', '0', 'Recalculo'), ('10', '20', '0', 'Recalculo'), ('11', '20', '0', 'Recalculo'), (NULL, NULL, '5', 'Recalculo')");
            var ultima = UltimaChamadaDeProcedure();

            new JobDeAtualizacaoDeAgendamentosDiversos().Execute(null).Wait();

            // Trace: the two 10/20 rows give one call. 11/20 comes both directly and from track 5
            // but is called once. Track 5 adds 11/22. User 12 (Demitido) and video 21 produce
            // nothing. The expected track-derived calls all carry 0 as the third argument. Sorted
            // because call order is not asserted.
            Assert.Equal(new[] { "PROC_UsuarioCursoStatusProgOriginal:10,20,0", "PROC_UsuarioCursoStatusProgOriginal:11,20,0", "PROC_UsuarioCursoStatusProgOriginal:11,22,0" },
                ChamadasDeProcedureDesde(ultima).OrderBy(x => x));
            Assert.Equal(0, Valor<int>("SELECT COUNT(*) FROM FilaBanco"));
        }

        [Fact]
        public void UmaLinhaQueEntraNaFilaDuranteORecalculoFicaParaOProximo()
        {
            Limpar("FilaBanco", "TrilhaIndivItem", "TrilhaIndiv", "Usuario");
            Executar("INSERT INTO Usuario (IdPessoa, Documento, Status) VALUES (11, '111', 'Ativo')");
            var copia = Inserir("INSERT INTO TrilhaIndiv (IdUsuario, IdTrilha, DataCopia) VALUES (11, 5, @hoje)", new { hoje = DateTime.Today });
            Executar("INSERT INTO TrilhaIndivItem (IdTrilhaIndiv, IdConteudo, TipoConteudoTrilha) VALUES (@copia, 20, 'CursoOnline')", new { copia });
            Executar("INSERT INTO FilaBanco (Parametros1, Parametros2, Parametros3, NomeRotina) VALUES ('10', '20', '0', 'Recalculo'), (NULL, NULL, '5', 'Recalculo')");
            // While each recalculation runs, the same pair and the same track enter the queue again.
            Executar("ALTER PROCEDURE PROC_UsuarioCursoStatusProgOriginal RENAME TO PROC_Renomeada");
            // The replacement keeps the three-parameter signature the job calls, and only enqueues
            // rows tagged Nova.
            Executar(@"CREATE PROCEDURE PROC_UsuarioCursoStatusProgOriginal(IdUsuario INT, IdCurso INT, IdTrilha INT) LANGUAGE sql AS
                       'INSERT INTO FilaBanco (Parametros1, Parametros2, Parametros3, NomeRotina) VALUES (IdUsuario, IdCurso, ''0'', ''Nova''), (NULL, NULL, ''5'', ''Nova'')'");
            try
            {
                new JobDeAtualizacaoDeAgendamentosDiversos().Execute(null).Wait();
            }
            finally
            {
                // Drop first, because the original name must be free before the renamed procedure
                // can take it back.
                Executar("DROP PROCEDURE PROC_UsuarioCursoStatusProgOriginal");
                Executar("ALTER PROCEDURE PROC_Renomeada RENAME TO PROC_UsuarioCursoStatusProgOriginal");
            }

            // Two calls ran (10/20, and 11/20 from track 5), each enqueuing a '0' row and a '5'
            // row. All four survive while every Recalculo row is gone, so the job deletes only the
            // rows it read.
            Assert.Equal(new[] { "0", "0", "5", "5" }, Consultar<string>("SELECT Parametros3 FROM FilaBanco WHERE NomeRotina = 'Nova' ORDER BY Parametros3"));
            Assert.Equal(0, Valor<int>("SELECT COUNT(*) FROM FilaBanco WHERE NomeRotina = 'Recalculo'"));
        }

        [Fact]
        public void SoOInscritoSemCopiaIndividualDaTrilhaPedeACopia()
        {
            Limpar("UsuariosTrilha", "TrilhaIndivItem", "TrilhaIndiv");
            // Enrollments: user 31 in track 7, user 32 in tracks 7 and 8.
            Executar(@"INSERT INTO UsuariosTrilha (Ativo, InscritoEm, IdUsuario, IdTrilha, Status, Progresso, VinculadoAutomaticamente) VALUES
                       (@sim, @hoje, 31, 7, 'EmAndamento', 0, @nao), (@sim, @hoje, 32, 7, 'EmAndamento', 0, @nao), (@sim, @hoje, 32, 8, 'EmAndamento', 0, @nao)",
                new { sim = true, nao = false, hoje = DateTime.Today });
            // Existing copies cover 32/7 and 31/8. A copy counts only for its own user and track
            // pair, which leaves 31/7 and 32/8 to be requested.
            Executar("INSERT INTO TrilhaIndiv (IdUsuario, IdTrilha, DataCopia) VALUES (32, 7, @hoje), (31, 8, @hoje)", new { hoje = DateTime.Today });
            var inicio = InicioDoRegistro();

            new JobDeCopiarTrilhaIndiv().Execute(null).Wait();

            var copias = Requisicoes(inicio, "/LMS/Api/TrilhaIndividual/Copia").Select(x => (string)x["Corpo"]).OrderBy(x => x);
            Assert.Equal(new[] { "idTrilha=7&idUsuario=31", "idTrilha=8&idUsuario=32" }, copias);
        }
    }
}
