/*
 * Tests the services that push pending rows of the W3 integration tables to its HTTP API: the
 * catalog, completed actions, three lists and the curricula. Each service is resolved from the
 * container and run once. A row counts as sent once its EnviadoEm is set. Tests check the logged
 * request bodies and statuses and the pending counts, including rows left pending when a request
 * is rejected or authentication fails.
 */
using System;
using System.Linq;
using br.ixvanor.produto.servicos.Servicos;
using br.ixvanor.produto.servicos.Windsor;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Servicos.Testes
{
    public class W3Testes : Teste
    {
        /// <summary>
        /// Resolves services from the container that ContainerBootstrapper builds.
        /// </summary>
        private static T Servico<T>() => ContainerBootstrapper.Instance.Container.Resolve<T>();

        /// <summary>
        /// A row is pending while EnviadoEm is null.
        /// </summary>
        private static int Pendentes(string tabela) => Valor<int>($"SELECT COUNT(*) FROM {tabela} WHERE EnviadoEm IS NULL");

        /// <summary>
        /// Each call gets a fresh code; passing null for nomAcaoPTBR makes a row the API rejects.
        /// </summary>
        private static void InserirItemDoAcervo(int idDoCurso, string nomAcaoPTBR = "Ação")
        {
            Executar(@"INSERT INTO IntegracaoW3AcervoPDI (CodTreinamentoExterno, IdTreinamentoExterno, TipoBaseTreinamentoExterno, TipoTreinamentoExterno,
                           NomCategoriaAcaoPTBR, NomCategoriaAcaoENUS, NomCategoriaAcaoESES, NomAcaoPTBR, NomAcaoENUS, NomAcaoESES, DscAcaoPTBR, IndAtivo, NomItemPTBR, CriadoEm)
                       VALUES (@codigo, @idDoCurso, 'Curso', 'CursoOnline', 'Categoria', 'Category', 'Categoría', @nomAcaoPTBR, 'Action', 'Acción', 'Descrição', 'S', 'Competência', @agora)",
                new { codigo = Guid.NewGuid(), idDoCurso, nomAcaoPTBR, agora = DateTime.Now });
        }

        private static void PrepararAcervo()
        {
            Limpar("IntegracaoW3AcervoPDI", "Curso", "PublicoAlvo", "CursoRestritoPara", "UsuarioPublicoAlvo", "Usuario");
        }

        [Fact]
        public void OCatalogoEEnviadoEmUmPostPorTreinamentoComOPublicoDosRestritos()
        {
            PrepararAcervo();
            // Course 1 is public; course 2 is restricted to audience 1 (hierarchy /1/).
            Executar("INSERT INTO Curso (Id, Visibilidade) VALUES (1, 'Publico'), (2, 'Restrito')");
            Executar("INSERT INTO PublicoAlvo (Id, Hierarquia) VALUES (1, '/1/'), (2, '/1/2/')");
            Executar("INSERT INTO CursoRestritoPara (IdCurso, IdPublicoAlvo) VALUES (2, 1)");
            // User 41 belongs to audience 2, whose hierarchy /1/2/ lies under /1/, with no end
            // date. The expected audience entry is the user's Documento 41141.
            Executar("INSERT INTO UsuarioPublicoAlvo (IdUsuario, IdPublicoAlvo, DataFinal) VALUES (41, 2, NULL)");
            Executar("INSERT INTO Usuario (IdPessoa, Documento, Status) VALUES (41, '41141', 'Ativo')");
            // Items are inserted as 2, 1, 2, yet the posts come out grouped by training with
            // course 1 first.
            InserirItemDoAcervo(2);
            InserirItemDoAcervo(1);
            InserirItemDoAcervo(2);
            var inicio = InicioDoRegistro();

            Servico<ServicoDeEnvioDoCatalogoDaIxvanorParaOAcervoDaW3>().EnviarOsItensQueAindaNaoForamEnviados();

            // Two token requests for the two catalog posts.
            Assert.Equal(2, Requisicoes(inicio, "/w3.pdi/api/token").Count);
            var envios = Requisicoes(inicio, "/ImportacaoAcervoPdi").Select(x => Corpo(x)["AcervoPDI"]).ToList();
            Assert.Equal(new[] { 1, 2 }, envios.Select(x => x.Count()));
            // The external code is built as the content type, an underscore and the course id.
            Assert.Equal("CursoOnline_1", (string)envios[0][0]["CodTreinamentoExterno"]);
            // A public course sends an empty audience list; both rows of restricted course 2 carry
            // the sub-audience member.
            Assert.Empty(envios[0][0]["UsuarioPublicoAlvo"]);
            Assert.All(envios[1], x => Assert.Equal(new[] { "41141" }, x["UsuarioPublicoAlvo"].ToObject<string[]>()));
            // All three catalog rows end up marked sent.
            Assert.Equal(0, Pendentes("IntegracaoW3AcervoPDI"));
        }

        [Fact]
        public void UmRestritoSemPublicoVaiInativoEUmGrupoRejeitadoFicaPendente()
        {
            PrepararAcervo();
            Executar("INSERT INTO Curso (Id, Visibilidade) VALUES (3, 'Restrito'), (4, 'Publico')");
            // Course 3 is restricted but has no audience rows; course 4's item lacks its
            // Portuguese action name.
            InserirItemDoAcervo(3);
            InserirItemDoAcervo(4, nomAcaoPTBR: null);
            var inicio = InicioDoRegistro();

            Servico<ServicoDeEnvioDoCatalogoDaIxvanorParaOAcervoDaW3>().EnviarOsItensQueAindaNaoForamEnviados();

            var envios = Requisicoes(inicio, "/ImportacaoAcervoPdi");
            // Course 3 is posted first and accepted with IndAtivo N. Course 4 is rejected with
            // 400, and only its row stays pending.
            Assert.Equal(new[] { 200, 400 }, envios.Select(x => (int)x["Status"]));
            Assert.Equal("N", (string)Corpo(envios[0])["AcervoPDI"][0]["IndAtivo"]);
            Assert.Equal(4, Valor<int>("SELECT IdTreinamentoExterno FROM IntegracaoW3AcervoPDI WHERE EnviadoEm IS NULL"));
        }

        [Fact]
        public void UmItemSemVisibilidadeInterrompeOCatalogoSemEnviarNada()
        {
            PrepararAcervo();
            Executar("INSERT INTO Curso (Id, Visibilidade) VALUES (1, 'Publico')");
            InserirItemDoAcervo(1);
            // Course 9 has no Curso row, so its visibility cannot be found.
            InserirItemDoAcervo(9);
            var inicio = InicioDoRegistro();

            // The failure comes before any post, so even course 1 is not sent and both rows stay
            // pending.
            Assert.ThrowsAny<Exception>(() => Servico<ServicoDeEnvioDoCatalogoDaIxvanorParaOAcervoDaW3>().EnviarOsItensQueAindaNaoForamEnviados());

            Assert.Empty(Requisicoes(inicio, "/ImportacaoAcervoPdi"));
            Assert.Equal(2, Pendentes("IntegracaoW3AcervoPDI"));
        }

        private static void InserirAcoesConcluidas()
        {
            Limpar("IntegracaoW3AcoesConcluidas");
            // Two completed actions share one code; the first is concluded (S), the second not
            // (N).
            Executar(@"INSERT INTO IntegracaoW3AcoesConcluidas (CodTreinamentoExterno, IdTreinamentoExterno, TipoTreinamentoExterno, CodFuncionarioNumero,
                           CodFuncionarioTipo, IndConclusao, DatConclusao, CriadoEm)
                       VALUES (@codigo, 7, 'CursoOnline', '900', 'F', 'S', @data, @data), (@codigo, 8, 'CursoPresencial', '901', 'F', 'N', @data, @data)",
                new { codigo = Guid.NewGuid(), data = new DateTime(2026, 3, 4, 5, 6, 7) });
        }

        [Fact]
        public void AsAcoesConcluidasVaoEmUmPostEFicamEnviadas()
        {
            InserirAcoesConcluidas();
            var inicio = InicioDoRegistro();

            Servico<ServicoDeEnvioDosConteudosConcluidosParaAW3>().EnviarOsItensQueAindaNaoForamEnviados();

            // Single: both actions go in one post.
            var acoes = Corpo(Requisicoes(inicio, "/ConclusaoAcoes/ConcluirAcoes").Single())["AcoesConcluidas"];
            Assert.Equal(new[] { "CursoOnline_7", "CursoPresencial_8" }, acoes.Select(x => (string)x["CodTreinamentoExterno"]).OrderBy(x => x));
            // Both rows share the timestamp, which is sent as day/month/year with a 24-hour time.
            Assert.Equal("04/03/2026 05:06:07", (string)acoes[0]["DatConclusao"]);
            Assert.Equal(0, Pendentes("IntegracaoW3AcoesConcluidas"));
        }

        [Fact]
        public void ComASenhaErradaAW3Responde401EAsAcoesFicamPendentes()
        {
            InserirAcoesConcluidas();
            // Replaces the API password in Configuracao and reloads the cache.
            Configurar(("SenhaParaAutenticacaoNaApiDaW3", "errada"));
            var inicio = InicioDoRegistro();

            Servico<ServicoDeEnvioDosConteudosConcluidosParaAW3>().EnviarOsItensQueAindaNaoForamEnviados();

            // Assert.All passes on an empty list, so these two lines check only the status of
            // requests actually made; the pending count shows nothing was marked sent.
            Assert.All(Requisicoes(inicio, "/w3.pdi/api/token"), x => Assert.Equal(401, (int)x["Status"]));
            Assert.All(Requisicoes(inicio, "/ConclusaoAcoes/ConcluirAcoes"), x => Assert.Equal(401, (int)x["Status"]));
            Assert.Equal(2, Pendentes("IntegracaoW3AcoesConcluidas"));
        }

        /// <summary>
        /// Adds one active item with sequence 1 and one inactive item with sequence 2. Codes are
        /// typed object, so the same helper serves numeric and text codes.
        /// </summary>
        private static void InserirItensDaLista(string tabela, object ativo, object inativo)
        {
            Executar($@"INSERT INTO {tabela} (CodItemExterno, NomItemPTBR, NomItemENUS, NomItemESES, NumSequencia, EstaAtivo, CriadoEm)
                        VALUES (@ativo, 'Item', 'Item', 'Item', 1, @sim, @agora), (@inativo, 'Inativo', 'Inactive', 'Inactivo', 2, @nao, @agora)",
                new { ativo, inativo, sim = true, nao = false, agora = DateTime.Now });
        }

        [Fact]
        public void AsListasDeCursosTrilhasEConteudosSaoPostadasEOsInativosExcluidos()
        {
            Limpar("IntegracaoW3ListaDeCursos", "IntegracaoW3ListaDeTrilhas", "IntegracaoW3ListaDeConteudosDasTrilhas");
            InserirItensDaLista("IntegracaoW3ListaDeCursos", 10, 11);
            InserirItensDaLista("IntegracaoW3ListaDeTrilhas", 20, 21);
            InserirItensDaLista("IntegracaoW3ListaDeConteudosDasTrilhas", "CursoOnline_30", "CursoOnline_31");
            var inicio = InicioDoRegistro();

            // Each list service posts its own list under its own CodListaExterno.
            Servico<ServicoDeEnvioDaListaDeCursosParaAW3>().EnviarOsItensQueAindaNaoForamEnviados();
            Servico<ServicoDeEnvioDaListaDeTrilhasParaAW3>().EnviarOsItensQueAindaNaoForamEnviados();
            Servico<ServicoDeEnvioDaListaDeConteudosDasTrilhasParaAW3>().EnviarOsItensQueAindaNaoForamEnviados();

            var listas = Requisicoes(inicio, "/IntegracaoLista/Post").Select(Corpo).ToList();
            Assert.Equal(new[] { "5", "6", "7" }, listas.Select(x => (string)x["CodListaExterno"]));
            // Each post carries only the active item; the inactive one is removed by a Delete
            // request whose query gives the list and item codes.
            Assert.Equal(new[] { "10", "20", "CursoOnline_30" }, listas.Select(x => (string)x["Itens"].Single()["CodItemExterno"]));
            var exclusoes = Requisicoes(inicio, "/IntegracaoLista/Delete").Select(Consulta);
            Assert.Equal(new[] { "5:11", "6:21", "7:CursoOnline_31" }, exclusoes.Select(x => x["codListaExterno"] + ":" + x["codItemExterno"]));
            Assert.All(Requisicoes(inicio, "/w3.curriculo/api/"), x => Assert.Equal(200, (int)x["Status"]));
            // Inactive rows also count as sent once deleted.
            Assert.Equal(0, Pendentes("IntegracaoW3ListaDeCursos") + Pendentes("IntegracaoW3ListaDeTrilhas") + Pendentes("IntegracaoW3ListaDeConteudosDasTrilhas"));
        }

        [Fact]
        public void UmaListaRejeitadaFicaPendente()
        {
            Limpar("IntegracaoW3ListaDeCursos");
            // A null Portuguese name makes the API reject the post with 400.
            Executar(@"INSERT INTO IntegracaoW3ListaDeCursos (CodItemExterno, NomItemPTBR, NumSequencia, EstaAtivo, CriadoEm) VALUES (12, NULL, 1, @sim, @agora)",
                new { sim = true, agora = DateTime.Now });
            var inicio = InicioDoRegistro();

            Servico<ServicoDeEnvioDaListaDeCursosParaAW3>().EnviarOsItensQueAindaNaoForamEnviados();

            Assert.Equal(400, (int)Requisicoes(inicio, "/IntegracaoLista/Post").Single()["Status"]);
            Assert.Equal(1, Pendentes("IntegracaoW3ListaDeCursos"));
        }

        [Fact]
        public void OsCurriculosVaoUmPorFuncionarioComAsSecoesEOTotalDeHoras()
        {
            Limpar("IntegracaoW3CurriculoCurso", "IntegracaoW3CurriculoTrilha", "IntegracaoW3CurriculoHoras");
            var agora = DateTime.Now;
            // Employee E1 has one course row and one track row; the hours rows cover E1 for two
            // years and E2 for one.
            Executar(@"INSERT INTO IntegracaoW3CurriculoCurso (CodFuncionarioExterno, IdDoCurso, Tipo, CargaHoraria, Status, PossuiCertificado, DataDeConclusao, Aproveitamento, Rodada, CriadoEm)
                       VALUES ('E1', 100, 'Online', '8', 'Concluido', @sim, @agora, 90.5, 1, @agora)", new { sim = true, agora });
            Executar(@"INSERT INTO IntegracaoW3CurriculoTrilha (CodFuncionarioExterno, IdDaTrilha, IdDoConteudo, TipoDoConteudo, CargaHoraria, Status, PossuiCertificado, ATrilhaEstaAtiva, Rodada, CriadoEm)
                       VALUES ('E1', 7, 200, 'CursoOnline', '2', 'EmAndamento', @nao, @sim, 1, @agora)", new { sim = true, nao = false, agora });
            Executar(@"INSERT INTO IntegracaoW3CurriculoHoras (CodFuncionarioExterno, Ano, HorasGastasEmCursosDasTrilhas, HorasGastasEmCursosLivres, TotalDeHorasGastasEmCursos, CriadoEm)
                       VALUES ('E1', 2025, 10.5, 2, 12.5, @agora), ('E1', 2026, 4, 1, 5, @agora), ('E2', 2026, 1, 0, 1, @agora)", new { agora });
            var inicio = InicioDoRegistro();

            Servico<ServicoDeEnvioDosCurriculosParaAW3>().EnviarOsCurriculos();

            var curriculos = Requisicoes(inicio, "/IntegracaoCurriculo/ImportarRespostasSecoes").Select(Corpo).ToList();
            // One curriculum per employee, E1 then E2; E2 is sent although it has only hours rows.
            Assert.Equal(new[] { "E1", "E2" }, curriculos.Select(x => (string)x["CodFuncionarioExterno"]));
            Assert.Equal(new[] { "IxvanorCursos", "IxvanorTrilhas", "IxvanorHorasInvestidasTreinamentos" }, curriculos[0]["Secoes"].Select(x => (string)x["IDSecao"]));
            var horas = curriculos[0]["Secoes"][2]["Respostas"].Select(x => string.Join("|", x["RespostaAtributo"].Select(a => (string)a["DscResposta"]))).ToList();
            // Hour rows go newest year first, then a total row: 10.50+4.00=14.50, 2.00+1.00=3.00
            // and 12.50+5.00=17.50, written with a decimal comma and two places.
            Assert.Equal(new[] { "2026|4,00|1,00|5,00", "2025|10,50|2,00|12,50", "TOTAL GERAL|14,50|3,00|17,50" }, horas);
            Assert.Equal(0, Pendentes("IntegracaoW3CurriculoCurso") + Pendentes("IntegracaoW3CurriculoTrilha") + Pendentes("IntegracaoW3CurriculoHoras"));
        }
    }
}
