// Stand-in for the HTTP hosts that the service calls and that cannot be had here: the W3 HR
// system (curriculum and lists API, PDI v2 API), the LMS web API, the YouTube Data API (live
// broadcasts) and Azure Media Services (channels and programs). One plain server bound to
// 127.0.0.1, answering the paths the service calls from the state it holds and the request it
// gets. Logins and tokens are checked against configuracao.json, which also gives the port and
// the broadcasts and programs with their states.
//
// Every request is printed and recorded; GET /registro returns the record as JSON.
// Usage: dotnet Http.dll configuracao.json
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace HttpStandIn;

public static class Program
{
    private static readonly object Trava = new object();
    private static readonly List<JsonObject> Registro = new List<JsonObject>();
    private static readonly HashSet<string> Sessoes = new HashSet<string>();
    /// <summary>
    /// One set serves both hosts, so a token issued by the W3 PDI token path also passes the Azure
    /// API check, and the reverse. The real services issue separate tokens.
    /// </summary>
    private static readonly HashSet<string> Tokens = new HashSet<string>();
    private static JsonObject _configuracao;
    private static Dictionary<string, string> _broadcasts;
    private static List<(string Id, string Nome, List<Programa> Programas)> _canais;

    private class Programa
    {
        public string Id;
        public string Nome;
        public string Estado;
    }

    private record Resposta(int Status, string Corpo, string Cookie = null);

    public static async Task Main(string[] args)
    {
        _configuracao = JsonNode.Parse(File.ReadAllText(args[0])).AsObject();
        _broadcasts = _configuracao["Broadcasts"].AsObject().ToDictionary(x => x.Key, x => (string)x.Value);
        _canais = _configuracao["Canais"].AsArray().Select(c => (
            $"nb:chid:UUID:{Guid.NewGuid()}",
            (string)c["Nome"],
            c["Programas"].AsArray().Select(p => new Programa { Id = $"nb:pgid:UUID:{Guid.NewGuid()}", Nome = (string)p["Nome"], Estado = (string)p["Estado"] }).ToList())).ToList();

        var ouvinte = new HttpListener();
        ouvinte.Prefixes.Add($"http://127.0.0.1:{(int)_configuracao["Porta"]}/");
        ouvinte.Start();
        Console.WriteLine($"HTTP stand-in escutando em 127.0.0.1:{(int)_configuracao["Porta"]}");
        while (true)
        {
            var contexto = await ouvinte.GetContextAsync();
            _ = Task.Run(() => Atender(contexto));
        }
    }

    private static void Atender(HttpListenerContext contexto)
    {
        var pedido = contexto.Request;
        var corpo = new StreamReader(pedido.InputStream, Encoding.UTF8).ReadToEnd();
        var caminho = pedido.Url.AbsolutePath;
        Resposta resposta;
        lock (Trava)
        {
            if (caminho == "/registro")
            {
                resposta = new Resposta(200, new JsonArray(Registro.Select(x => (JsonNode)x.DeepClone()).ToArray()).ToJsonString());
            }
            else
            {
                try
                {
                    resposta = Responder(pedido, caminho, corpo);
                }
                catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException || ex is FormatException)
                {
                    resposta = new Resposta(400, Mensagem($"Corpo inválido: {ex.Message}"));
                }
                Registro.Add(new JsonObject
                {
                    ["Metodo"] = pedido.HttpMethod,
                    ["Caminho"] = caminho,
                    ["Consulta"] = pedido.Url.Query.TrimStart('?'),
                    ["Corpo"] = corpo,
                    ["Status"] = resposta.Status
                });
                Console.WriteLine($"{pedido.HttpMethod} {pedido.Url.PathAndQuery} {corpo} -> {resposta.Status} {resposta.Corpo}");
            }
        }

        var saida = contexto.Response;
        saida.StatusCode = resposta.Status;
        saida.ContentType = "application/json; charset=utf-8";
        if (resposta.Cookie != null)
            saida.AppendHeader("Set-Cookie", resposta.Cookie + "; Path=/");
        var bytes = Encoding.UTF8.GetBytes(resposta.Corpo ?? "");
        saida.ContentLength64 = bytes.Length;
        saida.OutputStream.Write(bytes);
        saida.Close();
    }

    private static Resposta Responder(HttpListenerRequest pedido, string caminho, string corpo)
    {
        var consulta = pedido.QueryString;
        var metodo = pedido.HttpMethod;

        // W3: curriculum and lists API, with a session cookie.
        if (caminho.StartsWith("/w3.curriculo/api/"))
        {
            var recurso = caminho.Substring("/w3.curriculo/api/".Length);
            if (metodo == "POST" && recurso == "Autenticacao/Autenticar")
            {
                if (consulta["userName"] != (string)_configuracao["UsuarioDaW3"] || consulta["password"] != (string)_configuracao["SenhaDaW3"])
                    return new Resposta(401, Mensagem("Usuário ou senha inválidos."));
                var sessao = Guid.NewGuid().ToString("N");
                Sessoes.Add(sessao);
                return new Resposta(200, "true", $"W3Sessao={sessao}");
            }
            var cookie = pedido.Cookies["W3Sessao"];
            if (cookie == null || !Sessoes.Contains(cookie.Value))
                return new Resposta(401, Mensagem("Sessão não autenticada."));
            if (metodo == "POST" && recurso == "IntegracaoLista/Post")
            {
                var lista = JsonNode.Parse(corpo);
                var itens = lista?["Itens"]?.AsArray();
                if (consulta["excluirItensNaoInformados"] == null || consulta["reordenarListaAlfabeticamente"] == null
                    || string.IsNullOrEmpty((string)lista?["CodListaExterno"]) || itens == null
                    || itens.Any(x => string.IsNullOrEmpty((string)x?["CodItemExterno"]) || string.IsNullOrEmpty((string)x?["NomItemPTBR"])))
                    return new Resposta(400, Mensagem("A lista precisa de CodListaExterno e de itens com CodItemExterno e NomItemPTBR."));
                return new Resposta(200, "true");
            }
            if (metodo == "DELETE" && recurso == "IntegracaoLista/Delete")
            {
                if (string.IsNullOrEmpty(consulta["codListaExterno"]) || string.IsNullOrEmpty(consulta["codItemExterno"]) || consulta["reordenarListaAlfabeticamente"] == null)
                    return new Resposta(400, Mensagem("Informe codListaExterno, codItemExterno e reordenarListaAlfabeticamente."));
                return new Resposta(200, "true");
            }
            if (metodo == "POST" && recurso == "IntegracaoCurriculo/ImportarRespostasSecoes")
            {
                var curriculo = JsonNode.Parse(corpo);
                var secoes = curriculo?["Secoes"]?.AsArray();
                if (string.IsNullOrEmpty((string)curriculo?["CodFuncionarioExterno"]) || secoes == null || secoes.Any(x => string.IsNullOrEmpty((string)x?["IDSecao"]) || x["Respostas"] == null))
                    return new Resposta(400, Mensagem("O currículo precisa de CodFuncionarioExterno e de seções com IDSecao e Respostas."));
                return new Resposta(200, "true");
            }
        }

        // W3: PDI v2 API, with a bearer token.
        if (caminho.StartsWith("/w3.pdi/api/"))
        {
            var recurso = caminho.Substring("/w3.pdi/api/".Length);
            if (metodo == "POST" && recurso == "token")
            {
                var formulario = HttpUtility.ParseQueryString(corpo);
                if (formulario["grant_type"] != "client_credentials" || formulario["client_id"] != (string)_configuracao["UsuarioDaW3"] || formulario["client_secret"] != (string)_configuracao["SenhaDaW3"])
                    return new Resposta(401, "");
                var token = Guid.NewGuid().ToString("N");
                Tokens.Add(token);
                return new Resposta(200, new JsonObject { ["access_token"] = token, ["token_type"] = "bearer" }.ToJsonString(), $"W3Pdi={token}");
            }
            if (!TokenValido(pedido))
                return new Resposta(401, Mensagem("Token inválido."));
            if (metodo == "POST" && recurso == "v2/AcervoPDI/ImportacaoAcervoPdi")
                return Validar(corpo, "AcervoPDI", "CodTreinamentoExterno", "NomCategoriaAcaoPTBR", "NomAcaoPTBR", "NomItemPTBR");
            if (metodo == "POST" && recurso == "v2/ConclusaoAcoes/ConcluirAcoes")
                return Validar(corpo, "AcoesConcluidas", "CodTreinamentoExterno", "CodFuncionario", "DatConclusao");
        }

        // LMS web API.
        if (metodo == "POST" && caminho == "/ImportacaoEmMassa/IniciarIntegracao")
        {
            return string.IsNullOrEmpty(HttpUtility.ParseQueryString(corpo)["idImportacao"])
                ? new Resposta(400, Mensagem("Informe idImportacao.")) : new Resposta(200, "true");
        }
        if (metodo == "POST" && caminho == "/LMS/Api/ListaDePresenca/RegistrarPresencas")
        {
            var presencas = JsonNode.Parse(corpo);
            if (presencas?["IdDaAgenda"] == null || presencas["Alunos"] is not JsonArray alunos || alunos.Any(x => x?["IdDoAluno"] == null || x["IdDoUsuario"] == null))
                return new Resposta(400, Mensagem("Informe IdDaAgenda e os Alunos com IdDoAluno e IdDoUsuario."));
            return new Resposta(200, "true");
        }
        if (metodo == "POST" && caminho == "/LMS/Api/TrilhaIndividual/Copia")
        {
            var formulario = HttpUtility.ParseQueryString(corpo);
            return string.IsNullOrEmpty(formulario["idTrilha"]) || string.IsNullOrEmpty(formulario["idUsuario"])
                ? new Resposta(400, Mensagem("Informe idTrilha e idUsuario.")) : new Resposta(200, "true");
        }

        // YouTube Data API: live broadcasts.
        if (metodo == "GET" && caminho == "/youtube/v3/liveBroadcasts")
        {
            // No Authorization is checked on the YouTube paths, where the YouTube Data API answers
            // 401 to a request without credentials.
            var id = consulta["id"] ?? "";
            var itens = new JsonArray();
            if (_broadcasts.TryGetValue(id, out var estado))
                itens.Add(Broadcast(id, estado));
            return new Resposta(200, new JsonObject { ["kind"] = "youtube#liveBroadcastListResponse", ["items"] = itens }.ToJsonString());
        }
        if (metodo == "POST" && caminho == "/youtube/v3/liveBroadcasts/transition")
        {
            var id = consulta["id"] ?? "";
            if (!_broadcasts.TryGetValue(id, out var estado))
                return new Resposta(404, Mensagem("liveBroadcastNotFound"));
            // Only a move to complete from live or testing is accepted. The YouTube Data API also
            // takes broadcastStatus live and testing, which this stub answers with 403
            // invalidTransition.
            if (consulta["broadcastStatus"] != "complete" || (estado != "live" && estado != "testing"))
                return new Resposta(403, Mensagem("invalidTransition"));
            _broadcasts[id] = "complete";
            return new Resposta(200, Broadcast(id, "complete").ToJsonString());
        }

        // Azure Media Services: channels and programs, with a bearer token.
        if (metodo == "POST" && caminho == "/azure/oauth2/token")
        {
            var formulario = HttpUtility.ParseQueryString(corpo);
            if (formulario["grant_type"] != "client_credentials" || formulario["client_id"] != (string)_configuracao["ClientIdDoAzure"] || formulario["client_secret"] != (string)_configuracao["ClientSecretDoAzure"])
                return new Resposta(401, Mensagem("invalid_client"));
            var token = Guid.NewGuid().ToString("N");
            Tokens.Add(token);
            // Only access_token and token_type are returned, without the expires_in of the
            // Microsoft identity platform. Tokens are never removed from the set, so here they
            // never expire.
            return new Resposta(200, new JsonObject { ["access_token"] = token, ["token_type"] = "Bearer" }.ToJsonString());
        }
        if (caminho.StartsWith("/azure/api/"))
        {
            if (!TokenValido(pedido))
                return new Resposta(401, Mensagem("Token inválido."));
            var recurso = Uri.UnescapeDataString(caminho.Substring("/azure/api/".Length));
            if (metodo == "GET" && recurso == "Channels")
                return Valores(_canais.Select(c => new JsonObject { ["Id"] = c.Id, ["Name"] = c.Nome, ["State"] = "Running" }));
            var canal = _canais.FirstOrDefault(c => recurso == $"Channels('{c.Id}')/Programs");
            if (metodo == "GET" && canal.Id != null)
                return Valores(canal.Programas.Select(p => new JsonObject { ["Id"] = p.Id, ["Name"] = p.Nome, ["State"] = p.Estado }));
            var programa = _canais.SelectMany(c => c.Programas).FirstOrDefault(p => recurso == $"Programs('{p.Id}')/Stop");
            if (metodo == "POST" && programa != null)
            {
                if (programa.Estado != "Running")
                    return new Resposta(409, Mensagem($"O programa está {programa.Estado}."));
                programa.Estado = "Stopped";
                // The state jumps straight to Stopped, whereas Media Services treats Stop as a
                // long-running operation and moves the program through Stopping first.
                return new Resposta(202, "");
            }
        }

        return new Resposta(404, Mensagem($"{metodo} {caminho} não existe."));
    }

    private static bool TokenValido(HttpListenerRequest pedido)
    {
        var autorizacao = pedido.Headers["Authorization"] ?? "";
        return autorizacao.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && Tokens.Contains(autorizacao.Substring(7).Trim());
    }

    /// <summary>
    /// The W3 PDI answer: 400 with DcsMensagemValidacao and one ObjetoRetorno entry, with its
    /// DscMensagemValidacao, for each item that lacks a required field.
    /// </summary>
    private static Resposta Validar(string corpo, string colecao, params string[] obrigatorios)
    {
        var envio = JsonNode.Parse(corpo);
        var itens = envio?[colecao] as JsonArray;
        if (itens == null)
            return new Resposta(400, new JsonObject { ["DcsMensagemValidacao"] = $"Informe {colecao}.", ["ObjetoRetorno"] = new JsonArray() }.ToJsonString());
        var comErro = new JsonArray();
        foreach (var item in itens)
        {
            var faltando = obrigatorios.Where(x => string.IsNullOrWhiteSpace(item?[x]?.ToString())).ToList();
            if (faltando.Any())
            {
                var retorno = item.DeepClone().AsObject();
                retorno["DscMensagemValidacao"] = $"Campos obrigatórios: {string.Join(", ", faltando)}.";
                comErro.Add(retorno);
            }
        }
        if (comErro.Count > 0)
            return new Resposta(400, new JsonObject { ["DcsMensagemValidacao"] = "Há itens inválidos.", ["ObjetoRetorno"] = comErro }.ToJsonString());
        return new Resposta(200, new JsonObject { ["DcsMensagemValidacao"] = "", ["ObjetoRetorno"] = new JsonArray() }.ToJsonString());
    }

    private static JsonObject Broadcast(string id, string estado)
        => new JsonObject { ["kind"] = "youtube#liveBroadcast", ["id"] = id, ["status"] = new JsonObject { ["lifeCycleStatus"] = estado } };

    private static Resposta Valores(IEnumerable<JsonObject> valores)
        => new Resposta(200, new JsonObject { ["value"] = new JsonArray(valores.ToArray<JsonNode>()) }.ToJsonString());

    private static string Mensagem(string mensagem) => new JsonObject { ["Message"] = mensagem }.ToJsonString();
}
