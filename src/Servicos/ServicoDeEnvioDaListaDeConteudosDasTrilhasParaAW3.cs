/*
 * EnviarOsItensQueAindaNaoForamEnviados drives the whole run. Each database step (refresh, read,
 * mark) opens its own session from SessionFactory.Instancia, and all HTTP calls share one
 * CookieContainer. AutenticarNaW3 posts the credentials, and the session cookie in the reply lands
 * in that container. Every later list or delete request builds a new HttpClient over a handler on
 * the same container, so it goes out with that cookie. The login must therefore run before the
 * sends, and it is repeated before each inactive item. The send methods try twice on exceptions
 * and report the outcome as a bool.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using br.ixvanor.produto.servicos.DTO;
using br.ixvanor.produto.servicos.Entidades;
using br.ixvanor.produto.servicos.Persistencia;
using br.ixvanor.produto.servicos.Persistencia.Repositorios;
using log4net;
using Newtonsoft.Json;

namespace br.ixvanor.produto.servicos.Servicos
{
    /// <summary>
    /// Refreshes the list of the trails' contents, then pushes the pending contents to the W3
    /// résumé API. Active contents go out as one list and inactive ones as one delete each. A
    /// content is marked sent only after W3 accepts it, so failures are retried on the next run.
    /// </summary>
    public class ServicoDeEnvioDaListaDeConteudosDasTrilhasParaAW3
    {
        private readonly ILog _log;
        private readonly CookieContainer _cookieContainer;
        /// <summary>
        /// The same external list code goes in the list post and in every delete, so both address
        /// one list on the W3 side.
        /// </summary>
        private const string CodListaExterno = "7";

        public ServicoDeEnvioDaListaDeConteudosDasTrilhasParaAW3()
        {
            _log = LogManager.GetLogger(GetType());
            // Lives as long as the service instance and carries the W3 session cookie from the
            // login to the later requests.
            _cookieContainer = new CookieContainer();
        }

        public void EnviarOsItensQueAindaNaoForamEnviados()
        {
            // The catalogue must be refreshed before the pending items are read, or newly changed
            // contents would wait until the next run.
            AtualizarListagemDeConteudosDasTrilhas();

            var itens = ObterOsItensNaoEnviados();
            if (!itens.Any())
                return;

            var ativos = itens.Where(x => x.EstaAtivo).ToList();
            if (ativos.Any())
            {
                // Wait blocks until the login finishes. A failed login surfaces as an
                // AggregateException wrapping the HttpRequestException, which ends the whole run
                // before any inactive item is handled.
                AutenticarNaW3().Wait();
                bool sucesso = EnviarOsItensAtivos(ativos);
                // When both attempts fail, nothing is marked, so the same active items come back
                // as pending. The inactive branch below runs either way.
                if (sucesso)
                {
                    MarcarOsItensAtivosComoEnviados(ativos);
                }
            }

            var inativos = itens.Where(x => !x.EstaAtivo).ToList();
            if (inativos.Any())
            {
                EnviarOsItensInativos(inativos);
            }
        }

        private void AtualizarListagemDeConteudosDasTrilhas()
        {
            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                var repositorio = new RepositorioIntegracaoW3ListaDeConteudosDasTrilhasItem(session);
                repositorio.ExecutarAProcedureParaAtualizarAListagem();
            }
        }

        private IEnumerable<IntegracaoW3ListaDeConteudosDasTrilhasItem> ObterOsItensNaoEnviados()
        {
            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                var repositorio = new RepositorioIntegracaoW3ListaDeConteudosDasTrilhasItem(session);
                return repositorio.ObterTodosOsItensQueAindaNaoForamEnviados();
            }
        }

        private async Task AutenticarNaW3()
        {

            var usuario = ConfigurationManager.AppSettings["UsuarioParaAutenticacaoNaApiDaW3"];
            var senha = ConfigurationManager.AppSettings["SenhaParaAutenticacaoNaApiDaW3"];
            var url = ConfigurationManager.AppSettings["UrlDaApiDoCurriculoDaW3"];

            var uri = new Uri(url);
            string baseUrl = $"{uri.Scheme}://{uri.Authority}";

            using (var handler = new HttpClientHandler { CookieContainer = _cookieContainer })
            using (var httpClient = new HttpClient(handler))
            {
                httpClient.BaseAddress = new Uri(baseUrl);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                // User and password travel in the query string, escaped. A missing appSetting is
                // sent as an empty value rather than leaving the parameter out.
                var uriString = $"{uri.LocalPath}/Autenticacao/Autenticar?userName={Uri.EscapeDataString(usuario ?? string.Empty)}&password={Uri.EscapeDataString(senha ?? string.Empty)}";

                // Limits the life of a pooled connection to this endpoint to 60000 ms (one
                // minute); after that, the connection is closed instead of being reused for later
                // requests.
                ServicePointManager.FindServicePoint(new Uri($"{baseUrl}{uriString}")).ConnectionLeaseTimeout = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;
                using (HttpResponseMessage response = await httpClient.PostAsync(uriString, new StringContent(string.Empty))
                    .ConfigureAwait(false))
                {
                    // A non-success login throws here and faults the task. There is no retry.
                    response.EnsureSuccessStatusCode();
                }
            }
        }

        private bool EnviarOsItensAtivos(IEnumerable<IntegracaoW3ListaDeConteudosDasTrilhasItem> itens)
        {
            bool sucesso = false;
            // Two attempts: i runs 2, then 1. An exception is logged and the loop goes round
            // again. Any returned result, true or false, leaves the loop at once, so a list the
            // API rejects with 400 is not retried.
            for (int i = 2; i > 0; i--)
            {
                try
                {
                    var envio = GerarOEnvioDosItensAtivosParaAW3(itens);
                    // Result wraps a failure in AggregateException, which the catch below handles
                    // like any other exception.
                    sucesso = EnviarOsItensAtivosParaAW3(envio).Result;
                    break;
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                    sucesso = false;
                }
            }
            return sucesso;
        }

        private IntegracaoW3ListaEnvioDTO GerarOEnvioDosItensAtivosParaAW3(IEnumerable<IntegracaoW3ListaDeConteudosDasTrilhasItem> itens)
        {
            // Only Lista becomes the JSON body. The two flags, both fixed at false here, travel as
            // query parameters instead. The list names in the three languages are fixed, and each
            // item copies its names, external code and sequence.
            return new IntegracaoW3ListaEnvioDTO
            {
                Lista = new IntegracaoW3ListaEnvioListaDTO
                {
                    NomListaPTBR = "Conteúdos das trilhas",
                    NomListaENUS = "Knowledge path contents",
                    NomListaESES = "Contenidos del camino",
                    IndHierarquica = "N",
                    CodListaExterno = CodListaExterno,
                    Itens = itens.Select(x => new IntegracaoW3ListaEnvioItemDTO
                    {
                        NomItemPTBR = x.NomItemPTBR,
                        NomItemENUS = x.NomItemENUS,
                        NomItemESES = x.NomItemESES,
                        CodItemExterno = x.CodItemExterno,
                        NumSequencia = x.NumSequencia
                    }).ToList()
                },
                ExcluirItensNaoInformados = false,
                ReordenarListaAlfabeticamente = false
            };
        }

        private async Task<bool> EnviarOsItensAtivosParaAW3(IntegracaoW3ListaEnvioDTO envio)
        {
            var url = ConfigurationManager.AppSettings["UrlDaApiDoCurriculoDaW3"];

            var uri = new Uri(url);
            string baseUrl = $"{uri.Scheme}://{uri.Authority}";

            using (var handler = new HttpClientHandler { CookieContainer = _cookieContainer })
            using (var httpClient = new HttpClient(handler))
            {
                httpClient.BaseAddress = new Uri(baseUrl);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                var envioJson = JsonConvert.SerializeObject(envio.Lista);
                // The bools are written by bool.ToString, giving for example
                // ?excluirItensNaoInformados=False&reordenarListaAlfabeticamente=False.
                var uriString = $"{uri.LocalPath}/IntegracaoLista/Post?excluirItensNaoInformados={envio.ExcluirItensNaoInformados}&reordenarListaAlfabeticamente={envio.ReordenarListaAlfabeticamente}";

                ServicePointManager.FindServicePoint(new Uri($"{baseUrl}{uriString}")).ConnectionLeaseTimeout = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;
                using (HttpResponseMessage response = await httpClient.PostAsync(uriString, new StringContent(envioJson, Encoding.UTF8, "application/json"))
                    .ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode) return true;

                    // Only a 400 has its body logged, and only when the body is not blank; any
                    // other failure status logs just the status code. In both cases false is
                    // returned rather than thrown, so the retry loop does not try again.
                    if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        string responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        if(!string.IsNullOrWhiteSpace(responseString))
                            _log.Error(responseString);
                    }
                    else
                        _log.Error(response.StatusCode);
                    return false;
                }
            }
        }

        private void MarcarOsItensAtivosComoEnviados(IEnumerable<IntegracaoW3ListaDeConteudosDasTrilhasItem> itens)
        {
            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                // The passed items belong to a session that is already disposed. They are
                // therefore loaded again here, and Commit flushes every changed EnviadoEm in one
                // transaction.
                session.Transaction.Begin(IsolationLevel.ReadUncommitted);

                var repositorio = new RepositorioIntegracaoW3ListaDeConteudosDasTrilhasItem(session);
                var itensNaoEnviados = repositorio.ObterTodosOsItensQueAindaNaoForamEnviados();

                // The join by Id keeps only the reloaded entities that were in the sent list and
                // are still pending. An item that stopped being pending in between is left as is.
                // All matched items get the same timestamp.
                var paraEnviar = itensNaoEnviados.Join(itens, itemNaoEnviado => itemNaoEnviado.Id, item => item.Id, (itemNaoEnviado, item) => itemNaoEnviado);
                var data = DateTime.Now;
                foreach (var item in paraEnviar)
                {
                    item.EnviadoEm = data;
                }

                session.Transaction.Commit();
            }
        }

        private void EnviarOsItensInativos(IEnumerable<IntegracaoW3ListaDeConteudosDasTrilhasItem> itens)
        {
            foreach (var item in itens)
            {
                // A new login before each delete replaces the session cookie in the shared
                // container. A failed login throws out of the loop: items handled earlier stay
                // marked, and the rest remain pending.
                AutenticarNaW3().Wait();

                bool sucesso = EnviarOItemInativo(item);
                if (sucesso)
                {
                    MarcarOItemInativoComoEnviado(item);
                }
            }
        }

        private bool EnviarOItemInativo(IntegracaoW3ListaDeConteudosDasTrilhasItem item)
        {
            bool sucesso = false;
            // Same two-attempt loop as for the active list: it retries only on an exception, not
            // on a false result.
            for (int i = 2; i > 0; i--)
            {
                try
                {
                    var envio = GerarOEnvioDoItemInativoParaAW3(item);
                    sucesso = EnviarOItemInativoParaAW3(envio).Result;
                    break;
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                    sucesso = false;
                }
            }
            return sucesso;
        }

        private IntegracaoW3ListaExclusaoEnvioDTO GerarOEnvioDoItemInativoParaAW3(IntegracaoW3ListaDeConteudosDasTrilhasItem item)
        {
            return new IntegracaoW3ListaExclusaoEnvioDTO
            {
                CodListaExterno = CodListaExterno,
                CodItemExterno = item.CodItemExterno
            };
        }

        private async Task<bool> EnviarOItemInativoParaAW3(IntegracaoW3ListaExclusaoEnvioDTO envio)
        {
            var url = ConfigurationManager.AppSettings["UrlDaApiDoCurriculoDaW3"];

            var uri = new Uri(url);
            string baseUrl = $"{uri.Scheme}://{uri.Authority}";

            using (var handler = new HttpClientHandler { CookieContainer = _cookieContainer })
            using (var httpClient = new HttpClient(handler))
            {
                httpClient.BaseAddress = new Uri(baseUrl);
                // No Accept header is set here, unlike the other calls. For example, list 7 and
                // item code ABC give
                // .../IntegracaoLista/Delete?codListaExterno=7&codItemExterno=ABC&reordenarListaAlfabeticamente=False.
                var uriString = $"{uri.LocalPath}/IntegracaoLista/Delete?codListaExterno={envio.CodListaExterno}&codItemExterno={envio.CodItemExterno}&reordenarListaAlfabeticamente={Boolean.FalseString}";

                ServicePointManager.FindServicePoint(new Uri($"{baseUrl}{uriString}")).ConnectionLeaseTimeout = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;
                using (HttpResponseMessage response = await httpClient.DeleteAsync(uriString)
                    .ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode) return true;

                    if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        string responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        if (!string.IsNullOrWhiteSpace(responseString))
                            _log.Error(responseString);
                    }
                    else
                        _log.Error(response.StatusCode);
                    return false;
                }
            }
        }

        private void MarcarOItemInativoComoEnviado(IntegracaoW3ListaDeConteudosDasTrilhasItem item)
        {
            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                session.Transaction.Begin(IsolationLevel.ReadUncommitted);

                var repositorio = new RepositorioIntegracaoW3ListaDeConteudosDasTrilhasItem(session);
                // Loads the entity again by Id in this session, so the change to EnviadoEm is
                // tracked and written by Commit.
                var entidade = repositorio.ObterPeloId(item.Id);

                entidade.EnviadoEm = DateTime.Now;
                session.Transaction.Commit();
            }
        }
    }
}
