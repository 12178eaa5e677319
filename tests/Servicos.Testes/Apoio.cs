/*
 * Shared setup and helpers for the integration tests. xUnit builds one instance per test, so the
 * constructor runs before each test. Every test therefore starts with the session factory
 * initialized and Configuracao emptied and reloaded. Each database helper opens its own connection
 * from the Default connection string and runs one Dapper command. The HTTP helpers re-read the
 * whole request log and let a test slice it from a starting count. Parallel runs are disabled
 * because all tests share the database and the log.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Threading;
using br.ixvanor.produto.servicos;
using br.ixvanor.produto.servicos.Persistencia;
using br.ixvanor.produto.servicos.Windsor;
using Dapper;
using Newtonsoft.Json.Linq;
using Quartz;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Servicos.Testes
{
    /// <summary>
    /// Base of the tests: the session factory and the settings cache as the service starts them,
    /// data written through the SQL Server stand-in, and the record of the HTTP stand-in.
    /// </summary>
    public abstract class Teste
    {
        protected Teste()
        {
            SessionFactory.Inicializar();
            Configurar();
        }

        /// <summary>
        /// Starts the named scheduler so that triggers scheduled by the jobs under test actually
        /// fire; callers ignore the return value.
        /// </summary>
        protected static IScheduler SchedulerIniciado()
        {
            var scheduler = ContainerBootstrapper.Instance.Container.Resolve<IScheduler>(Constantes.SchedulerDeEncerramentoAutomaticoDosEventos);
            scheduler.Start().Wait();
            return scheduler;
        }

        /// <summary>
        /// Leaves only the given rows of module ServicoAgendador in Configuracao and reloads the cache.
        /// </summary>
        protected static void Configurar(params (string Chave, string Valor)[] chaves)
        {
            // Deletes the rows of every module, so a test needing another module's row must insert
            // it afterwards and reload the cache itself.
            Executar("DELETE FROM Configuracao");
            foreach (var (chave, valor) in chaves)
                Executar("INSERT INTO Configuracao (Modulo, Chave, Valor) VALUES ('ServicoAgendador', @chave, @valor)", new { chave, valor });
            GerenciadorChaves.ObtenhaInstancia().CarregueValores();
        }

        protected static SqlConnection Conexao() => new SqlConnection(ConfigurationManager.ConnectionStrings["Default"].ConnectionString);

        protected static void Executar(string sql, object parametros = null)
        {
            using (var conexao = Conexao())
                conexao.Execute(sql, parametros);
        }

        protected static int Inserir(string sql, object parametros)
        {
            using (var conexao = Conexao())
                return conexao.ExecuteScalar<int>(sql + "; SELECT CAST(SCOPE_IDENTITY() AS INT)", parametros);
        }

        protected static T Valor<T>(string sql, object parametros = null)
        {
            using (var conexao = Conexao())
                return conexao.ExecuteScalar<T>(sql, parametros);
        }

        protected static List<T> Consultar<T>(string sql, object parametros = null)
        {
            using (var conexao = Conexao())
                return conexao.Query<T>(sql, parametros).ToList();
        }

        protected static void Limpar(params string[] tabelas)
        {
            foreach (var tabela in tabelas)
                Executar($"DELETE FROM {tabela}");
        }

        /// <summary>
        /// COALESCE makes an empty log give 0, so ChamadasDeProcedureDesde(0) returns every call.
        /// </summary>
        protected static int UltimaChamadaDeProcedure() => Valor<int>("SELECT COALESCE(MAX(Id), 0) FROM ChamadaDeProcedure");

        protected static List<string> ChamadasDeProcedureDesde(int id)
            => Consultar<string>("SELECT Nome + ':' + COALESCE(Parametros, '') FROM ChamadaDeProcedure WHERE Id > @id ORDER BY Id", new { id });

        protected static JArray Registro()
        {
            using (var cliente = new HttpClient())
                return JArray.Parse(cliente.GetStringAsync("http://127.0.0.1:18080/registro").Result);
        }

        /// <summary>
        /// Works as a marker only while the log just grows, since Requisicoes skips this many
        /// entries.
        /// </summary>
        protected static int InicioDoRegistro() => Registro().Count;

        /// <summary>
        /// The requests received since <paramref name="inicio"/> whose path ends with <paramref name="caminho"/>.
        /// </summary>
        protected static List<JToken> Requisicoes(int inicio, string caminho)
            => Registro().Skip(inicio).Where(x => ((string)x["Caminho"]).EndsWith(caminho)).ToList();

        protected static JToken Corpo(JToken requisicao) => JToken.Parse((string)requisicao["Corpo"]);

        /// <summary>
        /// Splits on &amp; and =; values are unescaped but keys are not, and a repeated key makes
        /// ToDictionary throw.
        /// </summary>
        protected static Dictionary<string, string> Consulta(JToken requisicao)
            => ((string)requisicao["Consulta"]).Split('&').Select(x => x.Split('=')).ToDictionary(x => x[0], x => Uri.UnescapeDataString(x[1]));

        /// <summary>
        /// Polls every 250 ms and fails the test once the deadline passes; with 30 seconds that is
        /// about 120 checks.
        /// </summary>
        protected static void Esperar(Func<bool> condicao, int segundos = 30)
        {
            var limite = DateTime.UtcNow.AddSeconds(segundos);
            while (!condicao())
            {
                Assert.True(DateTime.UtcNow < limite, "A condição esperada não ocorreu a tempo.");
                Thread.Sleep(250);
            }
        }
    }
}
