/*
 * Creates individual tracks for users assigned to a track who do not yet have one.
 * CopiaTrilhaIndiv reads those (track, user) pairs in a short-lived session and then posts each
 * pair as a form request to LMS/Api/TrilhaIndividual/Copia. CopiaTrilhaIndivViaProcedure delegates
 * the whole job to a repository method within one session.
 */
using br.ixvanor.produto.servicos.Entidades;
using br.ixvanor.produto.servicos.Persistencia;
using br.ixvanor.produto.servicos.Persistencia.Repositorios;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;

namespace br.ixvanor.produto.servicos.Servicos
{
    public class ServicoDeTrilhaIndividualCopia
    {
        private readonly string _urlDoLms = ConfigurationManager.AppSettings["UrlDoLMS"];
        public void CopiaTrilhaIndiv()
        {
            // The empty list is replaced by the repository's result before it is read.
            List<UsuariosTrilha> usuariosTrilha = new List<UsuariosTrilha>();

            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                var repositorioTrilhaIndividual = new RepositorioTrilhaIndividual(session);
                usuariosTrilha = repositorioTrilhaIndividual.ObterUsuarioTrilhaSemTrilhaIndiv();
            }

            // One request goes out per pair, each with its own HttpClient. The first failing
            // response throws and skips the remaining users, while earlier copies stay in place.
            foreach (var user in usuariosTrilha)
            {
                var dict = new Dictionary<string, string>();
                dict.Add("idTrilha", Convert.ToString(user.IdTrilha));
                dict.Add("idUsuario", Convert.ToString(user.IdUsuario));
                var req = new FormUrlEncodedContent(dict);

                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(_urlDoLms);
                    httpClient.DefaultRequestHeaders.Accept.Clear();

                    var response = httpClient.PostAsync("LMS/Api/TrilhaIndividual/Copia", req).Result;
                    response.EnsureSuccessStatusCode();
                }
            }
        }
        public void CopiaTrilhaIndivViaProcedure()
        {
            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                var repositorioTrilhaIndividual = new RepositorioTrilhaIndividual(session);
                repositorioTrilhaIndividual.ClonarUsuarioTrilhaViaProcedure();
            }
        }
    }
}
