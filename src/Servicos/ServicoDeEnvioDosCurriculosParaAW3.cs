/*
 * Refreshes the pending training records with a stored procedure, reads the unsent courses,
 * trilhas and hours, and merges them into one DTO per CodFuncionarioExterno. Each DTO is then
 * posted as JSON to the API whose URL is in appSettings, with a fresh authentication before each
 * one. When a post succeeds, the matching rows get EnviadoEm stamped in one transaction.
 * EnviarOsCurriculos drives that order, and each DTO fails on its own: its error is logged and the
 * loop moves on. The only state the instance keeps between calls is the shared cookie container.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using br.ixvanor.produto.servicos.DTO;
using br.ixvanor.produto.servicos.Entidades;
using br.ixvanor.produto.servicos.Persistencia;
using br.ixvanor.produto.servicos.Persistencia.Repositorios;
using log4net;
using Newtonsoft.Json;
using NHibernate;

namespace br.ixvanor.produto.servicos.Servicos
{
    public class ServicoDeEnvioDosCurriculosParaAW3
    {
        private readonly ILog _log;
        /// <summary>
        /// One container for the service's lifetime, handed to every HttpClientHandler built in
        /// AutenticarNaW3 and EnviarOCurriculoParaAW3. Cookies from the authentication response are
        /// therefore sent with the following import request, even though each call creates and
        /// disposes its own HttpClient.
        /// </summary>
        private readonly CookieContainer _cookieContainer;

        public ServicoDeEnvioDosCurriculosParaAW3()
        {
            _log = LogManager.GetLogger(GetType());
            _cookieContainer = new CookieContainer();
        }

        public void EnviarOsCurriculos()
        {
            // The procedure runs before any read, in its own session. UniqueResult is called only
            // to execute it, and its return value is discarded.
            AtualizarAListaDeCurriculosQuePrecisamSerEnviados();


            // Força o uso da cultura Brasil nesta thread enquanto os currículos são obtidos
            var cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("pt-BR");

            IEnumerable<IntegracaoW3CurriculoEnvioDTO> curriculos;
            try
            {
                curriculos = ObterOsCurriculosQuePrecisamSerEnviados();
            }
            finally
            {
                // The previous culture is restored before sending, even when a read fails, so only
                // the reads and the DTO building run under pt-BR; JSON serialization and the HTTP
                // calls run under the thread's original culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
            }


            // With nothing pending there is no authentication and no HTTP call at all.
            if (curriculos.Any() == false)
                return;
            EnviarOsCurriculosQuePrecisamSerEnviados(curriculos);
        }

        private void AtualizarAListaDeCurriculosQuePrecisamSerEnviados()
        {
            using (ISession session = SessionFactory.Instancia.ObterSessao())
            {
                IQuery sql = session.CreateSQLQuery("EXEC PROC_AtualizarIntegracaoW3Curriculo");
                sql.UniqueResult();
            }
        }

        /// <summary>
        /// Courses create the first DTOs; trilhas and hours reuse the DTO with the same key or
        /// append a new one. For example, user A with courses and hours and user B with only
        /// trilhas give two DTOs: A holding courses and hours, B holding trilhas.
        /// </summary>
        private IEnumerable<IntegracaoW3CurriculoEnvioDTO> ObterOsCurriculosQuePrecisamSerEnviados()
        {
            List<IntegracaoW3CurriculoEnvioDTO> curriculosDTO = new List<IntegracaoW3CurriculoEnvioDTO>();

            var cursos = ObterOsCursosQuePrecisamSerEnviados();
            var cursosPorUsuario = cursos.GroupBy(x => x.CodFuncionarioExterno);
            foreach (var grupo in cursosPorUsuario)
            {
                var dto = new IntegracaoW3CurriculoEnvioDTO(grupo.Key);
                dto.ConfigurarOsCursos(grupo.ToArray());

                curriculosDTO.Add(dto);
            }

            var trilhas = ObterAsTrilhasQuePrecisamSerEnviados();
            var trilhasPorUsuario = trilhas.GroupBy(x => x.CodFuncionarioExterno);
            foreach (var grupo in trilhasPorUsuario)
            {
                // A key is added at most once across the three passes, so this lookup finds zero
                // or one DTO and SingleOrDefault never sees duplicates. Each lookup is a linear
                // scan of the list.
                var dto = curriculosDTO.SingleOrDefault(x => x.CodFuncionarioExterno == grupo.Key);
                if (dto == null)
                {
                    dto = new IntegracaoW3CurriculoEnvioDTO(grupo.Key);
                    curriculosDTO.Add(dto);
                }
                
                dto.ConfigurarAsTrilhas(grupo.ToArray());
            }


            var horas = ObterAsHorasQuePrecisamSerEnviados();
            var horasPorUsuario = horas.GroupBy(x => x.CodFuncionarioExterno);
            foreach (var grupo in horasPorUsuario)
            {
                var dto = curriculosDTO.SingleOrDefault(x => x.CodFuncionarioExterno == grupo.Key);
                if (dto == null)
                {
                    dto = new IntegracaoW3CurriculoEnvioDTO(grupo.Key);
                    curriculosDTO.Add(dto);
                }

                dto.ConfigurarAsHoras(grupo.ToArray());

            }


            return curriculosDTO;
        }

        private IEnumerable<IntegracaoW3CurriculoCurso> ObterOsCursosQuePrecisamSerEnviados()
        {
            // Each of the three readers opens its own session for a single repository call and
            // returns the repository's result directly.
            using (ISession session = SessionFactory.Instancia.ObterSessao())
            {
                var repositorio = new RepositorioIntegracaoW3CurriculoCurso(session);
                return repositorio.ObterTodosOsItensQueAindaNaoForamEnviados();
            }
        }

        private IEnumerable<IntegracaoW3CurriculoTrilha> ObterAsTrilhasQuePrecisamSerEnviados()
        {
            using (ISession session = SessionFactory.Instancia.ObterSessao())
            {
                var repositorio = new RepositorioIntegracaoW3CurriculoTrilha(session);
                return repositorio.ObterTodosOsItensQueAindaNaoForamEnviados();
            }
        }

        private IEnumerable<IntegracaoW3CurriculoHoras> ObterAsHorasQuePrecisamSerEnviados()
        {
            using (ISession session = SessionFactory.Instancia.ObterSessao())
            {
                var repositorio = new RepositorioIntegracaoW3CurriculoHoras(session);
                return repositorio.ObterTodosOsItensQueAindaNaoForamEnviados();
            }
        }

        /// <summary>
        /// Authentication runs again before every DTO. Wait rethrows a failure wrapped in an
        /// AggregateException, and that wrapper is what gets logged before the loop continues with
        /// the next DTO.
        /// </summary>
        private void EnviarOsCurriculosQuePrecisamSerEnviados(IEnumerable<IntegracaoW3CurriculoEnvioDTO> curriculos)
        {
            foreach (var curriculo in curriculos)
            {
                try
                {
                    AutenticarNaW3().Wait();

                    bool enviadoComSucesso = EnviarOCurriculo(curriculo);
                    if (enviadoComSucesso)
                    {
                        // Rows are stamped only after the API accepted the DTO; on false they stay
                        // without EnviadoEm.
                        MarcarOCurriculoComoEnviado(curriculo);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Reads the user, password and URL from appSettings and sends an empty POST to the
        /// Autenticacao/Autenticar route under the URL's path. A missing URL setting makes new Uri
        /// throw, which aborts this DTO in the caller.
        /// </summary>
        private async Task AutenticarNaW3()
        {
            var usuario = ConfigurationManager.AppSettings["UsuarioParaAutenticacaoNaApiDaW3"];
            var senha = ConfigurationManager.AppSettings["SenhaParaAutenticacaoNaApiDaW3"];
            var url = ConfigurationManager.AppSettings["UrlDaApiDoCurriculoDaW3"];

            var uri = new Uri(url);
            string baseUrl = string.Format("{0}://{1}", uri.Scheme, uri.Authority);

            using (var handler = new HttpClientHandler { CookieContainer = _cookieContainer })
            using (var httpClient = new HttpClient(handler))
            {
                httpClient.BaseAddress = new Uri(baseUrl);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // The user and password travel in the query string, URL-encoded.
                var localPath = string.Format("{0}/Autenticacao/Autenticar?userName={1}&password={2}", uri.LocalPath, Uri.EscapeDataString(usuario ?? string.Empty), Uri.EscapeDataString(senha ?? string.Empty));
                // Limita o tempo de vida da conexão no keep-alive pool
                ServicePointManager.FindServicePoint(new Uri(string.Format("{0}{1}", baseUrl, localPath)))
                    .ConnectionLeaseTimeout = Convert.ToInt32(TimeSpan.FromMinutes(1).TotalMilliseconds);

                // ConfigureAwait(false) lets the continuation run without the caller's context,
                // which matters because the caller blocks on Wait.
                HttpResponseMessage response = await httpClient.PostAsync(localPath, new StringContent(string.Empty)).ConfigureAwait(false);
                // Any non-2xx status throws HttpRequestException here, so the send for this DTO is
                // never attempted.
                response.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Allows up to two attempts, and only an exception causes a retry. Trace: the first
        /// attempt throws, it is logged, the counter goes from 2 to 1, and a second attempt runs; a
        /// second throw takes it to 0 and the method returns false. If the first attempt returns
        /// false (say a 400), the break exits at once with no retry.
        /// </summary>
        private bool EnviarOCurriculo(IntegracaoW3CurriculoEnvioDTO curriculo)
        {
            var enviadoComSucesso = false;
            var contadorDeTentativasDeEnvio = 2;
            while (contadorDeTentativasDeEnvio > 0)
            {
                try
                {
                    // Result blocks and wraps any failure in an AggregateException, which the
                    // catch below logs.
                    enviadoComSucesso = EnviarOCurriculoParaAW3(curriculo).Result;
                    break;
                }
                catch (Exception ex)
                {
                    _log.Error(ex.Message, ex);
                    enviadoComSucesso = false;
                }

                contadorDeTentativasDeEnvio--;
            }

            return enviadoComSucesso;
        }


        /// <summary>
        /// Serializes the whole DTO with Newtonsoft's default settings under the thread's restored
        /// culture and POSTs it to IntegracaoCurriculo/ImportarRespostasSecoes under the configured
        /// path. A 2xx status returns true. Other statuses are logged and return false, and that
        /// false is not retried. Exceptions from the request or serialization propagate to the
        /// retry loop in EnviarOCurriculo.
        /// </summary>
        private async Task<bool> EnviarOCurriculoParaAW3(IntegracaoW3CurriculoEnvioDTO curriculo)
        {
            var url = ConfigurationManager.AppSettings["UrlDaApiDoCurriculoDaW3"];
            var uri = new Uri(url);
            string baseUrl = string.Format("{0}://{1}", uri.Scheme, uri.Authority);

            using (var handler = new HttpClientHandler {CookieContainer = _cookieContainer})
            using (var httpClient = new HttpClient(handler))
            {
                httpClient.BaseAddress = new Uri(baseUrl);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var envioJson = JsonConvert.SerializeObject(curriculo);

                var localPath = string.Format("{0}/IntegracaoCurriculo/ImportarRespostasSecoes", uri.LocalPath);
                // Limita o tempo de vida da conexão no keep-alive pool
                ServicePointManager.FindServicePoint(new Uri(string.Format("{0}{1}", baseUrl, localPath)))
                    .ConnectionLeaseTimeout = Convert.ToInt32(TimeSpan.FromMinutes(1).TotalMilliseconds);

                HttpResponseMessage response = await httpClient.PostAsync(localPath, new StringContent(envioJson, Encoding.UTF8, "application/json")).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                    return true;

                // For 400 the response body is logged when it is not blank; for any other failure
                // only the status code is logged.
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (string.IsNullOrWhiteSpace(responseString) == false)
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

        /// <summary>
        /// Runs every mark step inside one session transaction with a single shared timestamp. A
        /// kind of record is processed only if the DTO has a section with the matching IDSecao
        /// string, so rows whose section carries any other id stay unstamped.
        /// </summary>
        private void MarcarOCurriculoComoEnviado(IntegracaoW3CurriculoEnvioDTO curriculo)
        {
            using (ISession session = SessionFactory.Instancia.ObterSessao())
            {
                try
                {
                    session.Transaction.Begin(IsolationLevel.ReadUncommitted);

                    // Local time, shared by courses, trilhas and hours so that all rows of one
                    // send carry the same EnviadoEm.
                    DateTime dataDeEnvio = DateTime.Now;

                    if (curriculo.Secoes.Any(x => x.IDSecao == "IxvanorCursos"))
                        MarcarOsCursosComoEnviados(session, curriculo, dataDeEnvio);

                    if (curriculo.Secoes.Any(x => x.IDSecao == "IxvanorTrilhas"))
                        MarcarAsTrilhasComoEnviadas(session, curriculo, dataDeEnvio);

                    if (curriculo.Secoes.Any(x => x.IDSecao == "IxvanorHorasInvestidasTreinamentos"))
                        MarcarAsHorasComoEnviadas(session, curriculo, dataDeEnvio);

                    // The commit runs after all three flushes. On any exception the error is
                    // logged and the transaction rolled back, but the exception is not rethrown,
                    // so the sending loop goes on to the next DTO and this DTO's rows keep no
                    // EnviadoEm.
                    session.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    _log.Error(ex.Message, ex);

                    if (session.Transaction != null)
                        session.Transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// Reloads this user's unsent courses through the transaction's session. It stamps each
        /// course whose IdDoCurso, as a string, equals the CodItemExterno of an IxvanorCursosCurso
        /// attribute in the IxvanorCursos section. For example, unsent courses 10 and 12 with a
        /// single attribute "10" stamp only course 10. A course id found in two attributes is
        /// yielded twice and gets the same value twice.
        /// </summary>
        private static void MarcarOsCursosComoEnviados(ISession session, IntegracaoW3CurriculoEnvioDTO curriculo, DateTime dataDeEnvio)
        {
            var repositorio = new RepositorioIntegracaoW3CurriculoCurso(session);
            var cursosNaoEnviados = repositorio.ObterTodosOsItensDoUsuarioQueAindaNaoForamEnviados(curriculo.CodFuncionarioExterno);

            var cursosParaSerMarcados = from cursoNaoEnviado in cursosNaoEnviados
                                        from secao in curriculo.Secoes
                                        from resposta in secao.Respostas
                                        from atributo in resposta.RespostaAtributo
                                        where secao.IDSecao == "IxvanorCursos"
                                        && atributo.IDAtributo == "IxvanorCursosCurso"
                                        && atributo.CodItemExterno == cursoNaoEnviado.IdDoCurso.ToString()
                                        select cursoNaoEnviado;
            foreach (IntegracaoW3CurriculoCurso curso in cursosParaSerMarcados)
            {
                curso.EnviadoEm = dataDeEnvio;
            }

            // Flush writes the pending changes inside the transaction opened by
            // MarcarOCurriculoComoEnviado; the commit happens there.
            session.Flush();
        }

        /// <summary>
        /// A trilha row is stamped only when one single resposta in the IxvanorTrilhas section has
        /// all three attributes: the trilha id, the content code
        /// "&lt;TipoDoConteudo&gt;_&lt;IdDoConteudo&gt;", and the TipoDoConteudo. For example,
        /// trilha 5 with type "X" and content 9 needs "5", "X_9" and "X" within the same resposta;
        /// matches split across respostas do not count.
        /// </summary>
        private static void MarcarAsTrilhasComoEnviadas(ISession session, IntegracaoW3CurriculoEnvioDTO curriculo, DateTime dataDeEnvio)
        {
            var repositorio = new RepositorioIntegracaoW3CurriculoTrilha(session);
            var trilhasNaoEnviadas = repositorio.ObterTodosOsItensDoUsuarioQueAindaNaoForamEnviados(curriculo.CodFuncionarioExterno);

            var trilhasParaSerMarcadas = from trilhaNaoEnviada in trilhasNaoEnviadas
                from secao in curriculo.Secoes
                from resposta in secao.Respostas 
                where 
                    secao.IDSecao == "IxvanorTrilhas"
                    && resposta.RespostaAtributo.Where(atributo => atributo.IDAtributo == "IxvanorTrilhasTrilha" && atributo.CodItemExterno == trilhaNaoEnviada.IdDaTrilha.ToString()).Any()
                    && resposta.RespostaAtributo.Where(atributo => atributo.IDAtributo == "IxvanorTrilhasConteudo" && atributo.CodItemExterno == string.Format("{0}_{1}", trilhaNaoEnviada.TipoDoConteudo, trilhaNaoEnviada.IdDoConteudo)).Any()
                    && resposta.RespostaAtributo.Where(atributo => atributo.IDAtributo == "IxvanorTrilhasTipoConteudo" && atributo.CodItemExterno == trilhaNaoEnviada.TipoDoConteudo).Any()
                select trilhaNaoEnviada;

            foreach (IntegracaoW3CurriculoTrilha trilha in trilhasParaSerMarcadas)
            {
                trilha.EnviadoEm = dataDeEnvio;
            }

            session.Flush();
        }

        /// <summary>
        /// Hours are matched by year. This compares DscResposta, not CodItemExterno, of an
        /// IxvanorHorasAno attribute with Ano.ToString(), so every unsent hours row of that year
        /// for this user is stamped.
        /// </summary>
        private static void MarcarAsHorasComoEnviadas(ISession session, IntegracaoW3CurriculoEnvioDTO curriculo, DateTime dataDeEnvio)
        {
            var repositorio = new RepositorioIntegracaoW3CurriculoHoras(session);
            var horasNaoEnviadas = repositorio.ObterTodosOsItensDoUsuarioQueAindaNaoForamEnviados(curriculo.CodFuncionarioExterno);

            var horasParaSerMarcadas = from horaNaoEnviada in horasNaoEnviadas
                                       from secao in curriculo.Secoes
                                       from resposta in secao.Respostas
                                       from atributo in resposta.RespostaAtributo
                                       where secao.IDSecao == "IxvanorHorasInvestidasTreinamentos"
                                       && atributo.IDAtributo == "IxvanorHorasAno"
                                       && atributo.DscResposta == horaNaoEnviada.Ano.ToString()
                                       select horaNaoEnviada;

            foreach (IntegracaoW3CurriculoHoras hora in horasParaSerMarcadas)
            {
                hora.EnviadoEm = dataDeEnvio;
            }

            session.Flush();
        }
    }
}
