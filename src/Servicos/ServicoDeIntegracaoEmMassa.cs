/*
 * Asks the repository, in a short-lived NHibernate session, for a pending bulk import id. If one
 * exists, it posts that id as the form field idImportacao to ImportacaoEmMassa/IniciarIntegracao
 * relative to the UrlDoLMS setting. The session is closed before the HTTP call, and the call
 * blocks until the response arrives.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using br.ixvanor.produto.servicos.Persistencia;
using br.ixvanor.produto.servicos.Persistencia.Repositorios;

namespace br.ixvanor.produto.servicos.Servicos
{
    public class ServicoDeIntegracaoEmMassa
    {
        private readonly string _urlDoLms = ConfigurationManager.AppSettings["UrlDoLMS"];
        public void IniciarIntegracao()
        {
            int idImportacao;

            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                var repositorioIntegracaoEmMassa = new RepositorioIntegracaoEmMassa(session);
                idImportacao = repositorioIntegracaoEmMassa.ExisteIntegracaoPendente();
            }

            // An id of zero or less means nothing is pending, so no request is sent.
            if (idImportacao > 0)
            {
                using (var httpClient = new HttpClient())
                {
                    // A relative path replaces the last segment of a base Uri that lacks a
                    // trailing slash, so UrlDoLMS must end with "/" for the path to be appended.
                    httpClient.BaseAddress = new Uri(_urlDoLms);
                    httpClient.DefaultRequestHeaders.Accept.Clear();

                    var dict = new Dictionary<string, string>();
                    dict.Add("idImportacao", Convert.ToString(idImportacao));
                    var req = new FormUrlEncodedContent(dict);

                    var response = httpClient.PostAsync("ImportacaoEmMassa/IniciarIntegracao", req).Result;
                    // A non-2xx response throws HttpRequestException to the caller.
                    response.EnsureSuccessStatusCode();
                }
            }
        }
    }
}
