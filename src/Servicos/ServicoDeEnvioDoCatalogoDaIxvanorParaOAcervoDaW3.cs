/*
 * Sends content items that have not yet been sent to the W3 API, in batches. Control runs in this
 * order: a stored procedure refreshes the integration table, the unsent items are read and then
 * enriched with their users' documents, and the items are split into batches of adjacent entries
 * with the same external training id. For each batch, an access token is requested, the JSON
 * payload is posted, and the items are marked as sent only if the API accepts them. Each step
 * opens and closes its own database session.
 */
using br.ixvanor.produto.servicos.DTO;
using br.ixvanor.produto.servicos.Entidades;
using br.ixvanor.produto.servicos.Persistencia;
using br.ixvanor.produto.servicos.Persistencia.Repositorios;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Net.Http;
using RestSharp;
using log4net;

namespace br.ixvanor.produto.servicos.Servicos
{
    public class ServicoDeEnvioDoCatalogoDaIxvanorParaOAcervoDaW3
    {
        private readonly ILog _log;
        /// <summary>
        /// Read when the object is constructed, so a missing or non-numeric app setting makes
        /// int.Parse throw and the constructor fail.
        /// </summary>
        private readonly int quantidadeDeItensParaSeremEnviadosPDI = int.Parse(ConfigurationManager.AppSettings["QuantidadeDeItensParaSeremEnviadosPDI"]);

        public ServicoDeEnvioDoCatalogoDaIxvanorParaOAcervoDaW3()
        {
            _log = LogManager.GetLogger(GetType());
        }

        public void EnviarOsItensQueAindaNaoForamEnviados()
        {
            // The procedure runs before the read below, so the list of unsent items reflects the
            // refreshed integration table.
            AtualizarListagemConteudos();
            var itens = ObterOsItensNaoEnviados();
            // With nothing pending, no token is requested and nothing is sent.
            if (!itens.Any())
                return;

            itens = ObterDocumentosDosUsuariosDosItensQueAindaNaoForamEnviados(itens);

            EnviarOsItens(itens);
        }

        private void AtualizarListagemConteudos()
        {
            using (var sessao = SessionFactory.Instancia.ObterSessao())
            {
                // UniqueResult is used only to execute the procedure; its result is discarded.
                sessao.CreateSQLQuery("EXEC PROC_AtualizarIntegracaoW3AcervoPDI").UniqueResult();
            }
        }

        public IEnumerable<IntegracaoW3AcervoPDIItem> ObterOsItensNaoEnviados()
        {
            // The session is disposed as soon as the repository result is returned.
            using (var sessao = SessionFactory.Instancia.ObterSessao())
            {
                var repositorio = new RepositorioIntegracaoW3AcervoPDIItem(sessao);
                return repositorio.ObterTodosOsItensQueAindaNaoForamEnviados();
            }
        }

        public IEnumerable<IntegracaoW3AcervoPDIItem> ObterDocumentosDosUsuariosDosItensQueAindaNaoForamEnviados(IEnumerable<IntegracaoW3AcervoPDIItem> itens)
        {
            using (var sessao = SessionFactory.Instancia.ObterSessao())
            {
                var repositorio = new RepositorioIntegracaoW3AcervoPDIItem(sessao);
                return repositorio.ObterDocumentosDosUsuariosDosItensQueAindaNaoForamEnviados(itens);
            }
        }

        private void EnviarOsItens(IEnumerable<IntegracaoW3AcervoPDIItem> itens)
        {
            #region Autenticação
            var configuracao = new ConfiguracaoAPI();
            #endregion
            // Only exceptions use up an attempt. A batch that the API rejects returns false
            // without throwing, so it is not retried here; its items stay unsent for the next run.
            int tentativas = 5;
            while (tentativas > 0)
            {
                try
                {
                    var itensParaEnvio = new List<IntegracaoW3AcervoPDIItem>();

                    // Batches are runs of adjacent items with the same IdTreinamentoExterno; the
                    // input is not sorted here. Example: ids A, A, B, A give three batches: [A,
                    // A], [B], [A].
                    foreach (var item in itens)
                    {
                        if (itensParaEnvio.Count == 0 || itensParaEnvio.Any(x => x.IdTreinamentoExterno == item.IdTreinamentoExterno))
                        {
                            itensParaEnvio.Add(item);
                            continue;
                        }

                        // A new id closes the current batch, which is sent before a new batch is
                        // started with this item.
                        RealizeEnvio(itensParaEnvio, configuracao);

                        itensParaEnvio = new List<IntegracaoW3AcervoPDIItem>();
                        itensParaEnvio.Add(item);
                    }

                    // Sends the last batch, which the loop leaves unsent.
                    if (itensParaEnvio.Count > 0)
                    {
                        RealizeEnvio(itensParaEnvio, configuracao);
                    }
                    return;
                }
                catch (Exception ex)
                {
                    _log.Error(ex.Message, ex);
                    tentativas--;
                }
            }
        }

        private void RealizeEnvio(List<IntegracaoW3AcervoPDIItem> itensParaEnvio, ConfiguracaoAPI configuracao)
        {

            var envio = GerarOEnvioParaAW3(itensParaEnvio);
            var foiEnviado = EnviarOsItensParaAW3(envio, configuracao);
            if (foiEnviado)
            {
                // Rejected batches are not marked, so the next run picks them up again.
                MarcarOsItensComoEnviados(itensParaEnvio);
            }
        }

        private IntegracaoW3AcervoPDIEnvioDTO GerarOEnvioParaAW3(IEnumerable<IntegracaoW3AcervoPDIItem> itens)
        {
            // The item list comes from a deferred Select, so the field mapping and any
            // NullReferenceException from a null PT-BR field happen during JSON serialization.
            // That exception reaches the retry loop.
            var enviarItens = new IntegracaoW3AcervoPDIEnvioDTO
            {
                // Requisitos técnicos da W3
                TipoCarga = Constantes.TipoCarga,
                IntegracaoItensPDI = Constantes.IntegracaoItensPDI,
                IntegracaoItensAC = Constantes.IntegracaoItensAC,
                IdiomaPrincipal = Constantes.IdiomaPrincipal,

                AcervoPDI = itens.Select(x => new IntegracaoW3AcervoPDIEnvioItemDTO
                {
                    CodTreinamentoExterno = $"{x.TipoTreinamentoExterno}_{ x.IdTreinamentoExterno }",
                    
                    NomCategoriaAcaoPTBR = x.NomCategoriaAcaoPTBR.Trim(),
                    NomCategoriaAcaoENUS = x.NomCategoriaAcaoENUS.Trim(),
                    NomCategoriaAcaoESES = x.NomCategoriaAcaoESES.Trim(),
                    DscCategoriaAcaoPTBR = x.DscAcaoPTBR.Trim(),
                    DscCategoriaAcaoENUS = x.DscAcaoENUS == null ? x.DscAcaoPTBR.Trim() : x.DscAcaoENUS.Trim(),
                    DscCategoriaAcaoESES = x.DscAcaoESES == null ? x.DscAcaoPTBR.Trim() : x.DscAcaoESES.Trim(),

                    NomAcaoPTBR = x.NomAcaoPTBR,
                    NomAcaoENUS = x.NomAcaoENUS == null ? x.NomAcaoPTBR.Trim() : x.NomAcaoENUS.Trim(),
                    NomAcaoESES = x.NomAcaoESES == null ? x.NomAcaoPTBR.Trim() : x.NomAcaoESES.Trim(),
                    DscAcaoPTBR = x.DscAcaoPTBR,
                    DscAcaoENUS = x.DscAcaoENUS == null ? x.DscAcaoPTBR.Trim() : x.DscAcaoENUS.Trim(),
                    DscAcaoESES = x.DscAcaoESES == null ? x.DscAcaoPTBR.Trim() : x.DscAcaoESES.Trim(),
                    IndAtivo = x.DeveEnviarComoInativo ? 'N' : x.IndAtivo,

                    NomItemPTBR = x.NomItemPTBR.Trim(),
                    NomItemENUS = x.NomItemENUS == null ? x.NomItemPTBR.Trim() : x.NomItemENUS.Trim(),
                    NomItemESES = x.NomItemESES == null ? x.NomItemPTBR.Trim() : x.NomItemESES.Trim(),
                    DscLinkTreinamentoExterno = ObterOLinkDeAcessoAoConteudoNoLMS(x),
                    UsuarioPublicoAlvo = x.UsuarioPublicoAlvo
                })
            };

            return enviarItens;
        }

        private string ObterOLinkDeAcessoAoConteudoNoLMS(IntegracaoW3AcervoPDIItem conteudo)
        {
            // Example: type 3 and id 42 give "tipo-conteudo=3&id-conteudo=42".
            return $"tipo-conteudo={conteudo.TipoTreinamentoExterno}&id-conteudo={conteudo.IdTreinamentoExterno}";
        }

        private bool EnviarOsItensParaAW3(IntegracaoW3AcervoPDIEnvioDTO envio, ConfiguracaoAPI configuracao)
        {
            var urlAPI = configuracao.Url;
            var cookieContainer = new System.Net.CookieContainer();
            var modulo = "/w3.pdi/";
            List<RestResponseCookie> cookies;
            // A new token is requested for every batch. The cookies from the token response are
            // copied onto the import request below.
            var tokenAcesso = GetToken(modulo, configuracao, out cookies);

            using (var handler = new HttpClientHandler() { CookieContainer = cookieContainer })
            using (HttpClient apiClient = new HttpClient(handler))
            {
                var json = JsonConvert.SerializeObject(envio);
                
                // The import endpoint is the configured base URL, then the module path, then the
                // relative resource path.
                var clientApi = new RestClient(urlAPI + modulo);
                var request = new RestRequest("api/v2/AcervoPDI/ImportacaoAcervoPdi", Method.POST);
                request.AddHeader("Accept", "application/json");
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + tokenAcesso);
                request.AddJsonBody(json);
                foreach (var item in cookies)
                {
                    request.AddCookie(item.Name, item.Value);
                }

                var response = clientApi.Execute(request);
                var content = response.Content;
                if (content == null)
                    throw new InvalidOperationException("The response stream is null");
                if (response.IsSuccessful)
                {
                    return true;
                }

                else if (response.StatusDescription!= "OK")
                {
                    // The error body is read as the validation return. When it includes per-item
                    // results, each action, competency and message is added to the log line. An
                    // empty body or one that is not JSON is logged as it came.
                    IntegracaoW3AcervoPDIRetornoDTO retorno = null;
                    try
                    {
                        retorno = JsonConvert.DeserializeObject<IntegracaoW3AcervoPDIRetornoDTO>(response.Content);
                    }
                    catch (JsonException)
                    {
                    }
                    var mensagem = retorno?.DcsMensagemValidacao ?? response.Content;
                    var resultados = retorno?.ObjetoRetorno;
                    var detalhes = $" {mensagem}";
                    if (resultados != null) detalhes += $" Dados: {string.Join(", ", resultados.Select(x => $"Ação: {x.NomAcaoPTBR} - Competencia: {x.NomItemPTBR} - Erro: {x.DscMensagemValidacao}"))}";

                    _log.Error(detalhes);
                }
                else
                {
                    // Reached only when the request failed but the status description is still
                    // "OK".
                    _log.Error(response.StatusCode);
                }
                // Every unsuccessful response ends here, so the caller leaves the batch unmarked.
                return false;
            }
        }
        private string GetToken(string modulo, ConfiguracaoAPI configuracao, out List<RestResponseCookie> cookies)
        {
            var client_id = configuracao.Client_id;
            var client_secret = configuracao.Client_secret;
            var urlAPI = configuracao.Url;
            var uri = new Uri(urlAPI);
            var token = string.Empty;

            // Client-credentials token request, sent as a form post to the module's api/token
            // endpoint.
            var clientToken = new RestClient(urlAPI + modulo);
            var request = new RestRequest("api/token", Method.POST);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddParameter("client_id", client_id);
            request.AddParameter("client_secret", client_secret);
            request.AddParameter("grant_type", "client_credentials");
            var response = clientToken.Execute(request);

            cookies = new List<RestResponseCookie>();

            // An empty body leaves the token empty and the cookie list empty. A non-JSON body
            // makes DeserializeObject throw, and the exception reaches the retry loop.
            if (!string.IsNullOrEmpty(response.Content))
            {
                token = JsonConvert.DeserializeObject<tokenAcesso>(response.Content).access_token;
                foreach (var item in response.Cookies)
                {
                    cookies.Add(item);
                }
            }

            return token;
        }

        private void MarcarOsItensComoEnviados(IEnumerable<IntegracaoW3AcervoPDIItem> itensEnviados)
        {
            using (var sessao = SessionFactory.Instancia.ObterSessao())
            {
                // The unsent items are read again in this session so that the entities being
                // updated are loaded there. The changes are written when the transaction commits.
                sessao.Transaction.Begin(IsolationLevel.ReadUncommitted);
                var repositorio = new RepositorioIntegracaoW3AcervoPDIItem(sessao);
                var itens = repositorio.ObterTodosOsItensQueAindaNaoForamEnviados();
                // The join on Id keeps only items that are still unsent. An item already marked
                // elsewhere, or no longer returned, is skipped.
                var itensComuns = itens.Join(itensEnviados, itemNaoEnviado => itemNaoEnviado.Id, itemEnviado => itemEnviado.Id, (itemNaoEnviado, itemEnviado) => itemNaoEnviado);

                // All items in one batch get the same timestamp.
                var hoje = DateTime.Now;
                foreach (var item in itensComuns)
                {
                    item.EnviadoEm = hoje;
                }
                sessao.Transaction.Commit();
            }
        }
    }
}
