/*
 * Each call first gets a new bearer token through the client-credentials grant. It then walks the
 * REST API in order: it lists the channels, lists the programs of the matching channel, and posts
 * Stop to the matching program. If the channel or program is missing, or the program is in any
 * state other than "Running", the call ends quietly. Any non-success HTTP status at any step
 * throws HttpRequestException from EnsureSuccessStatusCode.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using br.ixvanor.produto.servicos.Entidades;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace br.ixvanor.produto.servicos.Servicos
{
    /// <summary>
    /// Stops a program on Azure Media Services through its REST API. The channel and the program
    /// are found by name, and the program is stopped only when its state there is "Running".
    /// </summary>
    public class ServicoDeEncerramentoDeProgramaNoAzure
    {
        private readonly string _urlDaApi = ConfigurationManager.AppSettings["UrlDaApiDoAzureMediaServices"];
        private readonly ILog _log = LogManager.GetLogger(typeof(ServicoDeEncerramentoDeProgramaNoAzure));

        public void PararProgramaCasoEstejaRodando(string nomeDoCanal, string nomeDoPrograma)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(_urlDaApi);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Every request in this call carries this API version header and the bearer token,
                // since they are set once on the shared client.
                httpClient.DefaultRequestHeaders.Add("x-ms-version", "2.19");
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ObterToken());

                var canal = ObterPeloNome(httpClient, "Channels", nomeDoCanal);
                // The program list is read from the path built with the channel's Id. When no
                // channel is found, that second request is skipped and programa stays null.
                var programa = canal == null ? null : ObterPeloNome(httpClient, $"Channels('{canal["Id"]}')/Programs", nomeDoPrograma);

                if (programa == null || (string)programa["State"] != "Running")
                    return;

                _log.Info($"Parando o programa {nomeDoPrograma} do canal {nomeDoCanal} no Azure.");
                var response = httpClient.PostAsync($"Programs('{programa["Id"]}')/Stop", new StringContent(string.Empty)).Result;
                response.EnsureSuccessStatusCode();
            }
        }

        private static JToken ObterPeloNome(HttpClient httpClient, string caminho, string nome)
        {
            var response = httpClient.GetAsync(caminho).Result;
            response.EnsureSuccessStatusCode();

            var itens = JObject.Parse(response.Content.ReadAsStringAsync().Result)["value"];
            // Keeps the first element of the OData "value" array whose Name equals nome exactly,
            // using ordinal case-sensitive string equality. When nothing matches, it returns null.
            return itens.FirstOrDefault(x => (string)x["Name"] == nome);
        }

        private static string ObterToken()
        {
            using (var httpClient = new HttpClient())
            {
                var dados = new Dictionary<string, string>
                {
                    { "grant_type", "client_credentials" },
                    { "client_id", ConfigurationManager.AppSettings["ClientIdDoAzureMediaServices"] },
                    { "client_secret", ConfigurationManager.AppSettings["ClientSecretDoAzureMediaServices"] },
                    { "resource", "https://rest.media.azure.net" }
                };

                var response = httpClient.PostAsync(ConfigurationManager.AppSettings["UrlDoTokenDoAzureMediaServices"], new FormUrlEncodedContent(dados)).Result;
                response.EnsureSuccessStatusCode();

                // Only access_token is read from the reply. A token is requested again on every
                // stop and is never cached.
                return JsonConvert.DeserializeObject<tokenAcesso>(response.Content.ReadAsStringAsync().Result).access_token;
            }
        }
    }
}
