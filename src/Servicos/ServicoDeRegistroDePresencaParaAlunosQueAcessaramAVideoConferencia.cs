/*
 * Builds a RegistrarPresencasDTO holding an agenda id and its students, serializes it as JSON with
 * enums written as names, and posts it to LMS/Api/ListaDePresenca/RegistrarPresencas. The first
 * overload derives the students itself: it loads the live event, gives up if the event is missing
 * or has not yet ended in UTC, and collects the agenda's students who accessed the video
 * conference but have no recorded attendance. It also gives up when there are none. The second
 * overload takes the agenda id and students from the caller and performs none of these checks.
 * Both block on the HTTP call and throw on a non-success status.
 */
using System.Configuration;
using System.Linq;
using br.ixvanor.produto.servicos.DTO;
using br.ixvanor.produto.servicos.Persistencia;
using br.ixvanor.produto.servicos.Persistencia.Repositorios;
using System.Collections.Generic;
using System;
using br.ixvanor.produto.servicos.Entidades;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace br.ixvanor.produto.servicos.Servicos
{
    public class ServicoDeRegistroDePresencaParaAlunosQueAcessaramAVideoConferencia
    {
        private readonly string _urlDoLms = ConfigurationManager.AppSettings["UrlDoLMS"];

        public void RegistrarPresencaParaTodosOsAlunosQueAcessaramAVideoConferencia(int idDoEvento)
        {
            var registrarPresencasDTO = new RegistrarPresencasDTO();
            string json;

            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                var repositorioEventoAoVivo = new RepositorioEventoAoVivo(session);
                var eventoAoVivo = repositorioEventoAoVivo.ObterPeloId(idDoEvento);

                // Returns silently in both cases. For example, an event whose FimRealUtc is 10:00
                // UTC is ignored by a call made at 09:59 UTC.
                if (eventoAoVivo == null || eventoAoVivo.FimRealUtc > DateTime.UtcNow)
                    return;

                var repositorioAlunoAgenda = new RepositorioAlunoAgenda(session);
                var alunosAgenda = repositorioAlunoAgenda.ObterTodosEmQueOAlunoAcessouAVideoConferenciaEAindaNaoFoiRegistradaAPresenca(eventoAoVivo.IdDaAgenda);

                if (!alunosAgenda.Any())
                    return;

                // The projection reads x.Aluno inside the session block, so a lazily mapped
                // association can still load; moving it after the using could fail with a
                // lazy-initialization error.
                registrarPresencasDTO.IdDaAgenda = eventoAoVivo.IdDaAgenda;
                registrarPresencasDTO.Alunos = alunosAgenda
                    .Select(x => new RegistrarPresencasAlunoDTO
                    {
                        IdDoAluno = x.Aluno.Id,
                        IdDoUsuario = x.Aluno.IdDoUsuario
                    })
                    .ToList();
            }

            // Serialization happens after the session is closed, because the DTO holds only plain
            // ids.
            json = JsonConvert.SerializeObject(registrarPresencasDTO, Formatting.None,
                                                new JsonSerializerSettings()
                                                {
                                                    Converters = new List<JsonConverter> { new StringEnumConverter() }
                                                });

            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(_urlDoLms);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // Blocks on .Result; a non-2xx status makes EnsureSuccessStatusCode throw
                // HttpRequestException.
                var response = httpClient.PostAsync("LMS/Api/ListaDePresenca/RegistrarPresencas", new StringContent(json, Encoding.UTF8, "application/json")).Result;
                response.EnsureSuccessStatusCode();
            }
        }
        
        /// <summary>
        /// Posts exactly what it is given, even an empty list. A null alunosAgendas throws in
        /// Select, and a null Aluno on any item throws NullReferenceException.
        /// </summary>
        public void RegistrarPresencaParaTodosOsAlunosQueAcessaramAVideoConferencia(int idDaAgenda, IEnumerable<AlunoAgenda> alunosAgendas)
        {
            var registrarPresencasDTO = new RegistrarPresencasDTO()
            {
                IdDaAgenda = idDaAgenda,
                Alunos = alunosAgendas.Select(x => new RegistrarPresencasAlunoDTO() { IdDoAluno = x.Aluno.Id, IdDoUsuario = x.Aluno.IdDoUsuario }).ToList()
            };

            string json = JsonConvert.SerializeObject(registrarPresencasDTO, Formatting.None,
                                                new JsonSerializerSettings()
                                                {
                                                    Converters = new List<JsonConverter> { new StringEnumConverter() }
                                                });

            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(_urlDoLms);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var response = httpClient.PostAsync("LMS/Api/ListaDePresenca/RegistrarPresencas", new StringContent(json, Encoding.UTF8, "application/json")).Result;
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
