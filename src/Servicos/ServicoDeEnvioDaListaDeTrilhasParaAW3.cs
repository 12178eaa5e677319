/*
 * Pushes a list of trail items to an external HTTP API and records in the database which items
 * were delivered. EnviarOsItensQueAindaNaoForamEnviados drives the flow: it refreshes the listing
 * through a stored procedure, loads the unsent items, then sends all active items in one POST and
 * deletes each inactive item with its own DELETE. One CookieContainer field is shared by every
 * HttpClientHandler, so cookies set by the authentication response are sent with the later
 * requests. Each successful call is followed by a separate NHibernate session that stamps
 * EnviadoEm on the delivered items.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using br.ixvanor.produto.servicos.DTO;
using br.ixvanor.produto.servicos.Entidades;
using br.ixvanor.produto.servicos.Persistencia;
using log4net;
using Newtonsoft.Json;
using NHibernate;
using System;
using br.ixvanor.produto.servicos.Persistencia.Repositorios;
using System.Data;

namespace br.ixvanor.produto.servicos.Servicos
{
    public class ServicoDeEnvioDaListaDeTrilhasParaAW3
    {
        private readonly ILog _log;
        /// <summary>
        /// Lives as long as the service instance, so cookies from AutenticarNaW3 reach the requests
        /// made afterwards by other HttpClient instances.
        /// </summary>
        private readonly CookieContainer _cookieContainer;
        /// <summary>
        /// Sent as the list code in both the POST body and the DELETE query, so both calls address
        /// the same external list.
        /// </summary>
        private const string CodListaExterno = "6";

        public ServicoDeEnvioDaListaDeTrilhasParaAW3()
        {
            _log = LogManager.GetLogger(GetType());
            _cookieContainer = new CookieContainer();
        }

        public void EnviarOsItensQueAindaNaoForamEnviados()
        {
            // Runs before the read so the unsent set reflects the refreshed listing.
            AtualizarListagemDeTrilhas();
            var todosOsItensNaoEnviados = ObterOsItensNaoEnviados();

            if (!todosOsItensNaoEnviados.Any())
                return;

            var foiAutenticadoNaW3 = false;
            var itensAtivos = todosOsItensNaoEnviados.Where(x => x.EstaAtivo).ToList();

            if (itensAtivos.Any())
            {
                // Authentication failures are not caught here: EnsureSuccessStatusCode throws,
                // Wait wraps the error in an AggregateException, and the whole run stops before
                // anything is sent.
                AutenticarNaW3().Wait();
                foiAutenticadoNaW3 = true;
                var foiEnviado = EnviarOsItensAtivos(itensAtivos);

                if (foiEnviado)
                {
                    // When the send fails, the active items are left without an EnviadoEm stamp.
                    MarcarOsItensAtivosComoEnviados(itensAtivos);
                }
            }

            var itensInativos = todosOsItensNaoEnviados.Where(x => !x.EstaAtivo).ToList();

            if (itensInativos.Any())
            {
                if (!foiAutenticadoNaW3)
                {
                    AutenticarNaW3().Wait();
                }

                // EnviarOsItensInativos authenticates again before each item, so this path
                // re-authenticates even after the call above.
                EnviarOsItensInativos(itensInativos);
            }
        }

        private void AtualizarListagemDeTrilhas()
        {
            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                var repositorio = new RepositorioIntegracaoW3ListaDeTrilhasItem(session);
                repositorio.ExecutarAProcedureParaAtualizarAListagem();
            }
        }

        private IEnumerable<IntegracaoW3ListaDeTrilhasItem> ObterOsItensNaoEnviados()
        {
            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                var repositorio = new RepositorioIntegracaoW3ListaDeTrilhasItem(session);
                return repositorio.ObterTodosOsItensQueAindaNaoForamEnviados();
            }
        }

        private async Task AutenticarNaW3()
        {
            var usuario = ConfigurationManager.AppSettings["UsuarioParaAutenticacaoNaApiDaW3"];
            var senha = ConfigurationManager.AppSettings["SenhaParaAutenticacaoNaApiDaW3"];
            var url = ConfigurationManager.AppSettings["UrlDaApiDoCurriculoDaW3"];
            var uri = new Uri(url);
            // Only scheme and authority become the base address. The path of the configured URL is
            // kept in LocalPath and prefixed to every route below.
            var baseUrl = $"{uri.Scheme}://{uri.Authority}";

            using (var handler = new HttpClientHandler {CookieContainer = _cookieContainer})
            using (var httpClient = new HttpClient(handler))
            {
                httpClient.BaseAddress = new Uri(baseUrl);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // A missing setting is replaced by an empty string because Uri.EscapeDataString
                // throws on null.
                var pathEQuery = $"{uri.LocalPath}/Autenticacao/Autenticar?userName={Uri.EscapeDataString(usuario ?? string.Empty)}&password={Uri.EscapeDataString(senha ?? string.Empty)}";

                // Any connection to this service point is closed once it has been open for 60000
                // ms (one minute), so a pooled connection is not reused indefinitely.
                ServicePointManager.FindServicePoint(new Uri($"{baseUrl}{pathEQuery}")).ConnectionLeaseTimeout =
                    (int) TimeSpan.FromMinutes(1).TotalMilliseconds;

                // Supostamente esta requisição é uma requisição POST
                var response = await httpClient.PostAsync(pathEQuery, new StringContent(string.Empty)).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
            }
        }

        private bool EnviarOsItensAtivos(IEnumerable<IntegracaoW3ListaDeTrilhasItem> itens)
        {
            var foiEnviado = false;

            // Allows at most two attempts, but the break runs after any attempt that does not
            // throw. A false result from a non-success status is therefore not retried; only
            // exceptions are. Example: a timeout on the first attempt is logged, and the second
            // attempt's true is returned.
            for (var tentativasRestantes = 2; tentativasRestantes > 0; tentativasRestantes--)
            {
                try
                {
                    var envio = GerarOEnvioDosItensAtivosParaAW3(itens);
                    // Blocking with Result is workable because the awaited calls use
                    // ConfigureAwait(false) and do not need to return to a captured context.
                    // Exceptions arrive wrapped in an AggregateException, which the catch below
                    // handles.
                    foiEnviado = EnviarOsItensAtivosParaAW3(envio).Result;
                    break;
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                    foiEnviado = false;
                }
            }

            return foiEnviado;
        }

        private IntegracaoW3ListaEnvioDTO GerarOEnvioDosItensAtivosParaAW3(
            IEnumerable<IntegracaoW3ListaDeTrilhasItem> itens)
        {
            // The flags stay in the DTO only to be copied into the query string. Just Lista is
            // serialized as the body.
            var envio = new IntegracaoW3ListaEnvioDTO
            {
                Lista = new IntegracaoW3ListaEnvioListaDTO
                {
                    NomListaPTBR = "Trilha",
                    NomListaENUS = "Knowledge path",
                    NomListaESES = "Camino",
                    IndHierarquica = "N",
                    CodListaExterno = CodListaExterno,
                    Itens = itens.Select(x => new IntegracaoW3ListaEnvioItemDTO
                    {
                        NomItemPTBR = x.NomItemPTBR, 
                        NomItemENUS = x.NomItemENUS, 
                        NomItemESES = x.NomItemESES, 
                        CodItemExterno = x.CodItemExterno.ToString(CultureInfo.InvariantCulture), 
                        NumSequencia = x.NumSequencia
                    }).ToList()
                },
                ExcluirItensNaoInformados = false,
                ReordenarListaAlfabeticamente = false
            };

            return envio;
        }

        private async Task<bool> EnviarOsItensAtivosParaAW3(IntegracaoW3ListaEnvioDTO envio)
        {
            var url = ConfigurationManager.AppSettings["UrlDaApiDoCurriculoDaW3"];
            var uri = new Uri(url);
            var baseUrl = $"{uri.Scheme}://{uri.Authority}";

            using (var handler = new HttpClientHandler { CookieContainer = _cookieContainer })
            using (var httpClient = new HttpClient(handler))
            {
                httpClient.BaseAddress = new Uri(baseUrl);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                var envioJson = JsonConvert.SerializeObject(envio.Lista);
                // Interpolating a bool produces "False" or "True", so the query carries, for
                // example, excluirItensNaoInformados=False.
                var pathEQuery = $"{uri.LocalPath}/IntegracaoLista/Post?excluirItensNaoInformados={envio.ExcluirItensNaoInformados}&reordenarListaAlfabeticamente={envio.ReordenarListaAlfabeticamente}";
                ServicePointManager.FindServicePoint(new Uri($"{baseUrl}{pathEQuery}")).ConnectionLeaseTimeout = (int) TimeSpan.FromMinutes(1).TotalMilliseconds;
                // Supostamente esta requisição é uma requisição POST
                var response = await httpClient.PostAsync(pathEQuery, 
                    new StringContent(envioJson, System.Text.Encoding.UTF8, "application/json")).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }

                // For 400 responses, the body is logged when it is not blank. For any other
                // failure, only the status code is logged. Both cases return false.
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (!string.IsNullOrWhiteSpace(responseString))
                    {
                        _log.Error(responseString);
                    }
                }
                else
                {
                    _log.Error(response.StatusCode);
                }

                return false;
            }
        }

        private void MarcarOsItensAtivosComoEnviados(IEnumerable<IntegracaoW3ListaDeTrilhasItem> itens)
        {
            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                // The items passed in came from a session that has already been disposed. They are
                // reloaded here so that the changes are tracked by this session and written on
                // commit.
                session.Transaction.Begin(IsolationLevel.ReadUncommitted);

                var repositorio = new RepositorioIntegracaoW3ListaDeTrilhasItem(session);
                var todosOsItensNaoEnviados = repositorio.ObterTodosOsItensQueAindaNaoForamEnviados();

                // Stamps only items that are still unsent and were part of the batch that was
                // sent. Example: sent ids 1,2,3 and still-unsent ids 2,3,4 give 2 and 3.
                var todosOsItensNaoEnviadosAindaPresentes = todosOsItensNaoEnviados
                    .Join(itens, 
                        itemNaoEnviado => itemNaoEnviado.Id,
                        item => item.Id, 
                        (itemNaoEnviado, item) => itemNaoEnviado);

                // Read once so every item in the batch gets the same timestamp.
                var dataDeEnvio = DateTime.Now;

                foreach (var item in todosOsItensNaoEnviadosAindaPresentes)
                {
                    item.EnviadoEm = dataDeEnvio;
                }

                session.Transaction.Commit();
            }
        }

        private void EnviarOsItensInativos(IEnumerable<IntegracaoW3ListaDeTrilhasItem> itens)
        {
            foreach (var item in itens)
            {
                // This call sits outside EnviarOItemInativo's try, so an authentication failure
                // ends the loop for the remaining items. Failures while sending are caught per
                // item, and the loop goes on.
                AutenticarNaW3().Wait();
                var foiEnviado = EnviarOItemInativo(item);

                if (foiEnviado)
                {
                    MarcarOItemInativoComoEnviado(item);
                }
            }
        }

        private bool EnviarOItemInativo(IntegracaoW3ListaDeTrilhasItem item)
        {
            var foiEnviado = false;

            // Same retry rule as EnviarOsItensAtivos: two attempts, and only a thrown exception
            // leads to the second one.
            for (var tentativasRestantes = 2; tentativasRestantes > 0; tentativasRestantes--)
            {
                try
                {
                    var envio = GerarOEnvioDoItemInativoParaAW3(item);
                    foiEnviado = EnviarOItemInativoParaAW3(envio).Result;
                    break;
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                    foiEnviado = false;
                }
            }

            return foiEnviado;
        }

        private IntegracaoW3ListaExclusaoEnvioDTO GerarOEnvioDoItemInativoParaAW3(IntegracaoW3ListaDeTrilhasItem item)
        {
            var envio = new IntegracaoW3ListaExclusaoEnvioDTO
            {
                CodListaExterno = CodListaExterno,
                CodItemExterno = item.CodItemExterno.ToString(CultureInfo.InvariantCulture)
            };

            return envio;
        }

        private async Task<bool> EnviarOItemInativoParaAW3(IntegracaoW3ListaExclusaoEnvioDTO envio)
        {
            var url = ConfigurationManager.AppSettings["UrlDaApiDoCurriculoDaW3"];
            var uri = new Uri(url);
            var baseUrl = $"{uri.Scheme}://{uri.Authority}";

            using (var handler = new HttpClientHandler { CookieContainer = _cookieContainer })
            using (var httpClient = new HttpClient(handler))
            {
                httpClient.BaseAddress = new Uri(baseUrl);
                var envioJson = JsonConvert.SerializeObject(envio);

                // The item is identified entirely by query parameters. The trailing flag renders
                // as "False".
                var pathEQuery = $"{uri.LocalPath}/IntegracaoLista/Delete?" +
                    $"codListaExterno={envio.CodListaExterno}" +
                    $"&codItemExterno={envio.CodItemExterno}" +
                    $"&reordenarListaAlfabeticamente={false}";

                ServicePointManager.FindServicePoint(new Uri($"{baseUrl}{pathEQuery}")).ConnectionLeaseTimeout = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;
                // Supostamente esta requisição é uma requisição DELETE
                var response = await httpClient.DeleteAsync(pathEQuery).ConfigureAwait(false);
                
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }

                // Same failure handling as the active send: the body is logged for 400, the status
                // code otherwise, and false is returned.
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (!string.IsNullOrWhiteSpace(responseString))
                    {
                        _log.Error(responseString);
                    }
                }
                else
                {
                    _log.Error(response.StatusCode);
                }

                return false;
            }
        }

        private void MarcarOItemInativoComoEnviado(IntegracaoW3ListaDeTrilhasItem item)
        {
            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                session.Transaction.Begin(IsolationLevel.ReadUncommitted);
                var repositorio = new RepositorioIntegracaoW3ListaDeTrilhasItem(session);
                // Reloaded by Id in this session, for the same reason as in
                // MarcarOsItensAtivosComoEnviados: the passed instance is detached.
                var itemATerAtualizado = repositorio.ObterPeloId(item.Id);
                itemATerAtualizado.EnviadoEm = DateTime.Now;
                session.Transaction.Commit();
            }
        }
    }
}
