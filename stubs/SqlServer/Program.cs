// Stand-in for SQL Server (the LMS database), which no registry here serves. A plain TDS front
// end bound to 127.0.0.1 that hands every statement to PostgreSQL through Npgsql, with the
// request's values passed as PostgreSQL parameters. It prints each statement it runs.
//
// Usage: dotnet SqlServer.dll --porta 14330 --postgres "Host=...;Database=...;Username=..."
//        [--sql file.sql | --pgsql file.sql ...]
// At start it recreates the PostgreSQL schema "public", creates the small functions that stand
// for GETDATE(), SCOPE_IDENTITY(), text "+" and T-SQL's text = int comparison, and the empty
// catalog of user types that SqlClient's GetSchema reads, then runs the files in order: --sql ones are T-SQL and translated, --pgsql ones run as they are.
using System.Net;
using System.Net.Sockets;
using Npgsql;

namespace SqlServerStandIn;

public static class Program
{
    private const string FuncoesDeApoio = @"
CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS 'SELECT localtimestamp';
CREATE FUNCTION scope_identity() RETURNS bigint LANGUAGE sql AS 'SELECT lastval()';
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
CREATE FUNCTION texto_igual_inteiro(text, integer) RETURNS boolean LANGUAGE sql AS 'SELECT $1::integer = $2';
CREATE OPERATOR = (LEFTARG = text, RIGHTARG = integer, FUNCTION = texto_igual_inteiro);
DROP SCHEMA IF EXISTS sys CASCADE; CREATE SCHEMA sys;
CREATE TABLE sys.assemblies (assembly_id int, name text);
CREATE TABLE sys.assembly_types (assembly_id int, assembly_class text, is_nullable boolean, is_fixed_length boolean, max_length smallint);
CREATE TABLE sys.types (name text, is_nullable boolean, max_length smallint, is_table_type int);
CREATE FUNCTION assemblyproperty(text, text) RETURNS text LANGUAGE sql AS 'SELECT NULL::text';";

    public static async Task Main(string[] args)
    {
        var porta = 14330;
        var postgres = "";
        var arquivos = new List<(string Arquivo, bool EhTSql)>();
        for (var i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--porta": porta = int.Parse(args[i + 1]); break;
                case "--postgres": postgres = args[i + 1]; break;
                case "--sql": arquivos.Add((args[i + 1], true)); break;
                case "--pgsql": arquivos.Add((args[i + 1], false)); break;
            }
        }

        await using (var conexao = new NpgsqlConnection(postgres))
        {
            await conexao.OpenAsync();
            Executar(conexao, "DROP SCHEMA IF EXISTS public CASCADE; CREATE SCHEMA public;" + FuncoesDeApoio);
            foreach (var (arquivo, ehTSql) in arquivos)
            {
                var texto = File.ReadAllText(arquivo);
                foreach (var lote in ehTSql ? Traducao.LotesDoArquivo(texto) : new[] { texto })
                    Executar(conexao, lote);
            }
        }

        var ouvinte = new TcpListener(IPAddress.Loopback, porta);
        ouvinte.Start();
        Console.WriteLine($"SQL Server stand-in escutando em 127.0.0.1:{porta}");
        while (true)
        {
            var cliente = await ouvinte.AcceptTcpClientAsync();
            _ = Task.Run(() => new Conexao(cliente, postgres).Atender());
        }
    }

    private static void Executar(NpgsqlConnection conexao, string sql)
    {
        Console.WriteLine(sql.Trim());
        using var comando = new NpgsqlCommand(sql, conexao);
        comando.ExecuteNonQuery();
    }
}
