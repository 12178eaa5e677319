/*
 * Sends completed training-action records to the remote W3 API and stamps them as sent.
 * EnviarOsItensQueAindaNaoForamEnviados runs a database procedure that refreshes the list, reads
 * the unsent records and posts them as one JSON batch. It marks those records only when the post
 * succeeds. Every database step opens its own session from SessionFactory. The post first gets a
 * bearer token and cookies from api/token, then calls ConcluirAcoes through RestSharp. Errors are
 * logged, and a thrown exception leads to one more attempt.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using RestSharp;
using br.ixvanor.produto.servicos.DTO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using br.ixvanor.produto.servicos.Entidades;
using br.ixvanor.produto.servicos.Persistencia;
using br.ixvanor.produto.servicos.Persistencia.Repositorios;
using log4net;

namespace br.ixvanor.produto.servicos.Servicos
{
    public class ServicoDeEnvioDosConteudosConcluidosParaAW3
    {
        /// <summary>
        /// Named after the runtime type; receives the exception messages and the API error
        /// responses.
        /// </summary>
        readonly ILog _log;

        public ServicoDeEnvioDosConteudosConcluidosParaAW3()
        {
            _log = LogManager.GetLogger(GetType());
        }

        /// <summary>
        /// Order matters: the procedure runs first so the unsent query sees newly completed
        /// actions. Items are stamped only after a successful post, so a failed run leaves them
        /// unsent for the next call.
        /// </summary>
        public void EnviarOsItensQueAindaNaoForamEnviados()
        {
            AtualizarListagemDeAcoesConcluidas();

            var itensNaoEnviados = ObterOsItensNaoEnviados();

            // With no pending items, no token request or post is made.
            if (!itensNaoEnviados.Any()) return;

            var envioComSucesso = EnviarOsItens(itensNaoEnviados);

            if (envioComSucesso)
            {
                MarcarOsItensComoEnviados(itensNaoEnviados);
            }
        }

        private void AtualizarListagemDeAcoesConcluidas()
        {
            using (var sessao = SessionFactory.Instancia.ObterSessao())
            {
                var repositorio = new RepositorioIntegracaoW3AcaoConcluida(sessao);
                repositorio.ExecutarAProcedureParaAtualizarAListagem();
            }
        }

        private IEnumerable<IntegracaoW3AcaoConcluida> ObterOsItensNaoEnviados()
        {
            using (var sessao = SessionFactory.Instancia.ObterSessao())
            {
                var repositorio = new RepositorioIntegracaoW3AcaoConcluida(sessao);
                // These instances only supply the payload and the Ids; the stamping step re-reads
                // the rows in its own session.
                return repositorio.ObterTodosOsItensQueAindaNaoForamEnviados();
            }
        }

        private bool EnviarOsItens(IEnumerable<IntegracaoW3AcaoConcluida> itens)
        {
            bool boolRetorno = false;
            ConfiguracaoAPI config = new ConfiguracaoAPI();

            // Runs at most twice (i = 2, then 1). The break follows any call that returns
            // normally, whether it returned true or false. A second attempt happens only when
            // building the payload, getting the token or posting throws. Each throw is logged and
            // leaves the result false.
            for (int i = 2; i > 0; i--)
            {
                try
                {
                    IntegracaoW3AcoesConcluidasEnvioDTO envio = GerarOEnvioParaAW3(itens);
                    boolRetorno = EnviarOsItensParaAW3(envio, config);
                    break;
                }
                catch (Exception ex)
                {
                    _log.Error(ex.Message, ex);
                    boolRetorno = false;
                }
            }
            return boolRetorno;
        }

        private IntegracaoW3AcoesConcluidasEnvioDTO GerarOEnvioParaAW3(IEnumerable<IntegracaoW3AcaoConcluida> itens)
        {
            // Every item gets the same fixed TipoCarga and CodEficacia. Example:
            // TipoTreinamentoExterno "T" with IdTreinamentoExterno 42 gives CodTreinamentoExterno
            // "T_42". DatConclusao is sent as day/month/year with 24-hour time. ToList builds the
            // list once, before serialization.
            var envio = new IntegracaoW3AcoesConcluidasEnvioDTO
            {
                TipoCarga = "C",
                AcoesConcluidas = itens.Select(x => new IntegracaoW3AcoesConcluidasEnvioItemDTO
                {
                    CodTreinamentoExterno = string.Format("{0}_{1}", x.TipoTreinamentoExterno, x.IdTreinamentoExterno), // o código de integração (externo) da ação de T&D
                    CodFuncionario = x.CodFuncionarioNumero,
                    DatConclusao = x.DatConclusao.ToString("dd/MM/yyyy HH:mm:ss"),
                    IndConclusao = x.IndConclusao, // S = aluno finalizou a ação; N = aluno reprovou há quantidade máxima de tentativas
                    CodEficacia = 3        //(eFIC_CONCLUSAO_REPROVADO) - conforme documento
                })
                .ToList()
            };
            return envio;
        }

        private bool EnviarOsItensParaAW3(IntegracaoW3AcoesConcluidasEnvioDTO envio, ConfiguracaoAPI configuracao)
        {
            // Both the token call and the post go to Url + "/w3.pdi/", so the configured Url must
            // not end in a path that breaks this concatenation.
            var baseUrl = configuracao.Url;
            var cookieContainer = new CookieContainer();
            var module = "/w3.pdi/";
            List<RestResponseCookie> cookies;
            //obtem o token
            string token = GetToken(module, configuracao, out cookies);
            using (var httpClientHandler = new HttpClientHandler() { CookieContainer = cookieContainer })
            using (var httpClient = new HttpClient(httpClientHandler, true))
            {
                var envioJson = JsonConvert.SerializeObject(envio);

                var client = new RestClient(baseUrl + module);
                RestRequest restRequest = new RestRequest("api/v2/ConclusaoAcoes/ConcluirAcoes", Method.POST);

                restRequest.AddHeader("Accept", "application/json");
                restRequest.AddHeader("Content-Type", "application/json");
                restRequest.AddHeader("Authorization", "Bearer " + token);
                restRequest.AddJsonBody(envioJson);

                foreach (var cookie in cookies)
                {
                    // The cookies returned by the token call are copied onto the post, so the
                    // server sees the same authenticated session.
                    restRequest.AddCookie(cookie.Name, cookie.Value);//temos que passar os cookies de autenticação da chamada anterior
                }
                //Post Request
                IRestResponse restResponse = client.Execute(restRequest);
                var responseJson = restResponse.Content;
                // A null body throws. EnviarOsItens catches it, logs it and tries once more.
                if (responseJson == null)
                {
                    throw new InvalidOperationException("The response stream is null");
                }
                // Any 2xx status counts as success, whatever the body says.
                if (restResponse.IsSuccessful) return true;
                
                // A 400 body is read as the return DTO and logged through its string form. Other
                // statuses log only the code. Both paths return false without throwing, so no
                // retry follows.
                if (restResponse.StatusCode == HttpStatusCode.BadRequest)
                {
                    var retorno = JsonConvert.DeserializeObject<IntegracaoW3AcoesConcluidasRetornoDTO>(restResponse.Content);
                    string mensagemDeErro = string.Format(" {0}", retorno);
                    _log.Error(mensagemDeErro);
                }
                else
                {
                    _log.Error(restResponse.StatusCode);
                }
                return false;
            }

        }

        /// <summary>
        /// Posts a form-encoded client_credentials request (client_id, client_secret) to api/token
        /// and returns the access_token field of the JSON reply.
        /// </summary>
        string GetToken(string modulo, ConfiguracaoAPI configuracao, out List<RestResponseCookie> cookies)
        {
            var userName = configuracao.Client_id;
            var password = configuracao.Client_secret;
            var baseUrl = configuracao.Url;
            var url = new Uri(baseUrl);

            string tokenJson = string.Empty;
            var clientLogin = new RestClient(baseUrl + modulo);
            RestRequest request = new RestRequest("api/token", Method.POST);

            request.AddHeader("Accept", "application/json");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddParameter("client_id", userName);
            request.AddParameter("client_secret", password);
            request.AddParameter("grant_type", "client_credentials");

            IRestResponse restResponse = clientLogin.Execute(request);
            var responseJson = restResponse.Content;
            // The list is created before the check, so the caller can iterate it even when the
            // login body is empty.
            cookies = new List<RestResponseCookie>();
            // An empty body yields an empty token and no cookies, instead of an exception.
            if (!string.IsNullOrEmpty(restResponse.Content))
            {
                tokenJson = JsonConvert.DeserializeObject<tokenAcesso>(restResponse.Content).access_token;
                foreach (var cookie in restResponse.Cookies)
                {
                    cookies.Add(cookie);
                }
            }
            return tokenJson;
        }

        async private Task<bool> EnviarOsItensParaAW3(IntegracaoW3AcoesConcluidasEnvioDTO envio)
        {
            var usuario = Constantes.UsuarioParaAutenticacaoNaApiDaW3;
            var senha = Constantes.SenhaParaAutenticacaoNaApiDaW3;
            var url = Constantes.UrlDaApiDoPDIDaW3;
            var uri = new Uri(url);
            var baseUrl = string.Format("{0}://{1}", uri.Scheme, uri.Authority);
            var cookieContainer = new CookieContainer();

            using (var httpClientHandler = new HttpClientHandler() { CookieContainer = cookieContainer })
            using (var httpClient = new HttpClient(httpClientHandler, true))
            {
                httpClient.BaseAddress = new Uri(baseUrl);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var localPath = string.Format("{0}/Autenticacao/Autenticar?userName={1}&password={2}", uri.LocalPath, Uri.EscapeDataString(usuario ?? string.Empty), Uri.EscapeDataString(senha ?? string.Empty));
                ServicePointManager.FindServicePoint(new Uri(string.Format("{0}{1}", baseUrl, localPath))).ConnectionLeaseTimeout = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;
                var response = await httpClient.PostAsync(localPath, new StringContent(string.Empty)).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();

                var envioJson = JsonConvert.SerializeObject(envio);
                localPath = string.Format("{0}/ConclusaoAcoes/ConcluirAcoes", uri.LocalPath);
                ServicePointManager.FindServicePoint(new Uri(string.Format("{0}{1}", baseUrl, localPath))).ConnectionLeaseTimeout = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;
                response = await httpClient.PostAsync(localPath, new StringContent(envioJson, Encoding.UTF8, "application/json")).ConfigureAwait(false);

                if (response.IsSuccessStatusCode) return true;
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    using (var responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    {
                        if (responseStream != null)
                        {
                            var serializer = new JsonSerializer();
                            using (var sr = new StreamReader(responseStream, Encoding.UTF8))
                            using (var jsonTextReader = new JsonTextReader(sr))
                            {
                                var retorno = serializer.Deserialize<IntegracaoW3AcoesConcluidasRetornoDTO>(jsonTextReader);
                                _log.Error(retorno);
                            }
                        }
                    }
                }
                else
                {
                    _log.Error(response.StatusCode);
                }
            }
            return false;
        }

        private void MarcarOsItensComoEnviados(IEnumerable<IntegracaoW3AcaoConcluida> itens)
        {
            // Runs in one transaction. The only writes are the EnviadoEm assignments before
            // Commit.
            using (var sessao = SessionFactory.Instancia.ObterSessao())
            {
                sessao.Transaction.Begin(IsolationLevel.ReadUncommitted);

                var repositorio = new RepositorioIntegracaoW3AcaoConcluida(sessao);
                // Re-reading the unsent rows here means a row stamped by another run after the
                // send no longer appears, so it is not stamped again.
                var itensDoBanco = repositorio.ObterTodosOsItensQueAindaNaoForamEnviados();
                // The join on Id keeps only rows that are both still unsent and in the posted
                // batch. Example: posted Ids {1, 2, 3} and unsent Ids {2, 3, 4} stamp 2 and 3; row
                // 4 waits for the next run.
                var itensDoBancoParaSeremAtualizados = itensDoBanco.Join(itens, itemNaoEnviado => itemNaoEnviado.Id, item => item.Id, (itemNaoEnviado, item) => itemNaoEnviado).ToList();
                // A single local DateTime.Now is taken once, so every item stamped in this call
                // shares the same EnviadoEm value.
                var agora = DateTime.Now;
                foreach (var item in itensDoBancoParaSeremAtualizados)
                {
                    item.EnviadoEm = agora;
                }
                sessao.Transaction.Commit();
            }
        }
    }
}
