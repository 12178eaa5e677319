// Part of the SQL Server stand-in: one TDS connection, served by one PostgreSQL connection.
// It speaks what the SqlClient of the service sends: pre-login without encryption, login, SQL
// batches, RPC (sp_executesql and procedures by name), transaction manager requests and
// attention; results go back as TDS tokens, and a PostgreSQL error as a TDS error.
using System.Data;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

public class Conexao
{
    private const int TamanhoDoPacote = 4096;
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    private static int _proximaTransacao;

    private readonly TcpClient _cliente;
    private readonly NetworkStream _rede;
    private readonly string _postgres;
    private NpgsqlConnection _banco;
    private NpgsqlTransaction _transacao;
    private long _idDaTransacao;

    public Conexao(TcpClient cliente, string postgres)
    {
        _cliente = cliente;
        _rede = cliente.GetStream();
        _postgres = postgres;
    }

    public void Atender()
    {
        try
        {
            while (true)
            {
                var (tipo, status, corpo) = LerMensagem();
                if (corpo == null)
                    return;
                // A reset-connection flag only rolls back an open transaction here, whereas SQL
                // Server also resets the rest of the session state, such as temporary tables and
                // SET options.
                if ((status & 0x18) != 0 && _transacao != null)
                    Desfazer();

                var resposta = new Escritor();
                switch (tipo)
                {
                    case 0x12: ResponderPreLogin(resposta); break;
                    case 0x10: ResponderLogin(resposta); break;
                    case 0x01: ExecutarLote(resposta, corpo); break;
                    case 0x03: ExecutarRpc(resposta, new Leitor(corpo)); break;
                    case 0x0E: ExecutarTransacao(resposta, new Leitor(corpo)); break;
                    // Attention is acknowledged with DONE status 0x20, but nothing is cancelled,
                    // because each request has already run to its end before the next message is
                    // read.
                    case 0x06: resposta.Done(0xFD, 0x20, 0, 0); break;
                    default: throw new InvalidOperationException($"Pacote TDS {tipo:X2} não suportado.");
                }
                Enviar(resposta.ToArray());
            }
        }
        catch (Exception ex) when (ex is IOException || ex is SocketException)
        {
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Conexão encerrada: {ex}");
        }
        finally
        {
            _banco?.Dispose();
            _cliente.Dispose();
        }
    }

    private (byte Tipo, byte Status, byte[] Corpo) LerMensagem()
    {
        var corpo = new MemoryStream();
        byte tipo = 0, status = 0, primeiroStatus = 0;
        var primeiro = true;
        var cabecalho = new byte[8];
        do
        {
            if (!LerExatamente(cabecalho))
                return (0, 0, null);
            tipo = cabecalho[0];
            status = cabecalho[1];
            if (primeiro)
                primeiroStatus = status;
            primeiro = false;
            var dados = new byte[((cabecalho[2] << 8) | cabecalho[3]) - 8];
            if (!LerExatamente(dados))
                return (0, 0, null);
            corpo.Write(dados);
        } while ((status & 0x01) == 0);
        return (tipo, primeiroStatus, corpo.ToArray());
    }

    private bool LerExatamente(byte[] buffer)
    {
        var lidos = 0;
        while (lidos < buffer.Length)
        {
            var n = _rede.Read(buffer, lidos, buffer.Length - lidos);
            if (n == 0)
                return false;
            lidos += n;
        }
        return true;
    }

    private void Enviar(byte[] dados)
    {
        byte numero = 1;
        var posicao = 0;
        do
        {
            var tamanho = Math.Min(TamanhoDoPacote - 8, dados.Length - posicao);
            var ultimo = posicao + tamanho >= dados.Length;
            var pacote = new byte[tamanho + 8];
            pacote[0] = 0x04;
            pacote[1] = (byte)(ultimo ? 0x01 : 0x00);
            pacote[2] = (byte)((tamanho + 8) >> 8);
            pacote[3] = (byte)(tamanho + 8);
            // The SPID field holds the same fixed value on every connection, unlike SQL Server,
            // which gives each session its own.
            pacote[5] = 0x33;
            pacote[6] = numero++;
            Array.Copy(dados, posicao, pacote, 8, tamanho);
            _rede.Write(pacote);
            posicao += tamanho;
        } while (posicao < dados.Length);
    }

    private static void ResponderPreLogin(Escritor r)
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, then the terminator.
        var opcoes = new (byte Token, byte[] Dados)[]
        {
            (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }),
            (1, new byte[] { 2 }),
            (2, new byte[] { 0 }),
            (3, Array.Empty<byte>()),
            (4, new byte[] { 0 }),
        };
        var deslocamento = opcoes.Length * 5 + 1;
        foreach (var (token, dados) in opcoes)
        {
            r.Byte(token);
            r.UShortBE(deslocamento);
            r.UShortBE(dados.Length);
            deslocamento += dados.Length;
        }
        r.Byte(0xFF);
        foreach (var (_, dados) in opcoes)
            r.Bytes(dados);
    }

    /// <summary>
    /// Opens the PostgreSQL connection without checking the login's user, password or database,
    /// which SQL Server would validate. The reply always names the fixed database and packet size
    /// given here, whatever the client asked for.
    /// </summary>
    private void ResponderLogin(Escritor r)
    {
        _banco = new NpgsqlConnection(_postgres);
        _banco.Open();

        r.EnvChange(1, TextoB("Lms"), TextoB("master"));
        r.EnvChange(7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
        var programa = Encoding.Unicode.GetBytes("Microsoft SQL Server");
        r.Byte(0xAD);
        r.UShort(1 + 4 + 1 + programa.Length + 4);
        r.Byte(1);
        r.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        r.Byte((byte)(programa.Length / 2));
        r.Bytes(programa);
        r.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        r.EnvChange(4, TextoB(TamanhoDoPacote.ToString()), TextoB(TamanhoDoPacote.ToString()));
        r.Done(0xFD, 0, 0, 0);
    }

    private static byte[] TextoB(string texto)
    {
        return new[] { (byte)texto.Length }.Concat(Encoding.Unicode.GetBytes(texto)).ToArray();
    }

    private void ExecutarLote(Escritor r, byte[] corpo)
    {
        var leitor = new Leitor(corpo);
        leitor.PularCabecalhos();
        var sql = Encoding.Unicode.GetString(corpo, leitor.Posicao, corpo.Length - leitor.Posicao);
        Executar(r, sql, new Dictionary<string, NpgsqlParameter>(StringComparer.OrdinalIgnoreCase), 0xFD);
    }

    /// <summary>
    /// One RPC request may carry several calls, separated by a batch flag (0xFF or 0x80).
    /// </summary>
    private void ExecutarRpc(Escritor r, Leitor leitor)
    {
        leitor.PularCabecalhos();
        while (leitor.Posicao < leitor.Tamanho)
        {
            var tamanhoDoNome = leitor.UShort();
            var procedure = tamanhoDoNome == 0xFFFF ? (leitor.UShort() == 10 ? "sp_executesql" : "?") : leitor.Texto(tamanhoDoNome);
            leitor.UShort();

            var parametros = new List<(string Nome, NpgsqlParameter Valor)>();
            while (leitor.Posicao < leitor.Tamanho)
            {
                var tamanho = leitor.Byte();
                if (tamanho == 0xFF || tamanho == 0x80)
                    break;
                var nome = leitor.Texto(tamanho);
                leitor.Byte();
                parametros.Add((nome, leitor.Parametro()));
            }

            if (string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                var sql = (string)parametros[0].Valor.Value;
                var valores = parametros.Skip(2).ToDictionary(x => x.Nome, x => x.Valor, StringComparer.OrdinalIgnoreCase);
                Executar(r, sql, valores, 0xFF);
            }
            else
            {
                var argumentos = string.Join(", ", parametros.Select(x => $"{x.Nome.TrimStart('@')} => {x.Nome}"));
                var valores = parametros.ToDictionary(x => x.Nome, x => x.Valor, StringComparer.OrdinalIgnoreCase);
                Executar(r, $"CALL {procedure}({argumentos})", valores, 0xFF);
            }

            // The return status is always 0, where SQL Server sends the procedure's RETURN value.
            r.Byte(0x79);
            r.Int(0);
            r.Done(0xFE, (ushort)(leitor.Posicao < leitor.Tamanho ? 0x01 : 0x00), 0, 0);
        }
    }

    private void ExecutarTransacao(Escritor r, Leitor leitor)
    {
        leitor.PularCabecalhos();
        var pedido = leitor.UShort();
        try
        {
            // Only begin (5), commit (7) and rollback (8) do anything. Any other transaction
            // manager request, such as a savepoint, gets a plain DONE and nothing is done.
            if (pedido == 5)
            {
                // Isolation codes other than 1, 3 and 4, snapshot among them, fall back to
                // ReadCommitted.
                var nivel = leitor.Byte() switch
                {
                    1 => IsolationLevel.ReadUncommitted,
                    3 => IsolationLevel.RepeatableRead,
                    4 => IsolationLevel.Serializable,
                    _ => IsolationLevel.ReadCommitted,
                };
                Console.WriteLine($"BEGIN ({nivel})");
                _transacao = _banco.BeginTransaction(nivel);
                _idDaTransacao = Interlocked.Increment(ref _proximaTransacao);
                r.EnvChange(8, new byte[] { 8 }.Concat(BitConverter.GetBytes(_idDaTransacao)).ToArray(), new byte[] { 0 });
            }
            else if (pedido == 7 || pedido == 8)
            {
                Console.WriteLine(pedido == 7 ? "COMMIT" : "ROLLBACK");
                var transacao = _transacao;
                _transacao = null;
                if (pedido == 7)
                    transacao?.Commit();
                else
                    transacao?.Rollback();
                transacao?.Dispose();
                r.EnvChange((byte)(pedido == 7 ? 9 : 10), new byte[] { 0 }, new byte[] { 8 }.Concat(BitConverter.GetBytes(_idDaTransacao)).ToArray());
            }
            r.Done(0xFD, 0, 0, 0);
        }
        catch (PostgresException ex)
        {
            r.Erro(ex.MessageText);
            r.Done(0xFD, 0x02, 0, 0);
        }
    }

    private void Desfazer()
    {
        Console.WriteLine("ROLLBACK (conexão reiniciada)");
        _transacao.Rollback();
        _transacao.Dispose();
        _transacao = null;
    }

    /// <summary>
    /// Runs each statement of the batch and writes its result set or its row count; the first
    /// PostgreSQL error ends the batch as a TDS error.
    /// </summary>
    private void Executar(Escritor r, string tsql, Dictionary<string, NpgsqlParameter> valores, byte tokenDoFim)
    {
        try
        {
            foreach (var instrucao in Traducao.Traduzir(tsql))
            {
                using var comando = new NpgsqlCommand(instrucao.Sql, _banco, _transacao);
                foreach (var nome in instrucao.Parametros)
                {
                    var valor = valores[nome];
                    // SQL Server takes a NULL of any type, so a NULL goes untyped and PostgreSQL infers it.
                    comando.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = valor.Value is DBNull ? NpgsqlDbType.Unknown : valor.NpgsqlDbType, Value = valor.Value });
                }
                Console.WriteLine(instrucao.Sql + (instrucao.Parametros.Count == 0 ? "" :
                    "  -- " + string.Join(", ", instrucao.Parametros.Select((x, i) => $"${i + 1} {x} = {valores[x].Value}"))));

                using var reader = comando.ExecuteReader();
                if (reader.FieldCount > 0)
                {
                    var linhas = new List<object[]>();
                    while (reader.Read())
                    {
                        var linha = new object[reader.FieldCount];
                        reader.GetValues(linha);
                        linhas.Add(linha);
                    }
                    r.ResultSet(reader, linhas);
                    r.Done(tokenDoFim, 0x11, 0xC1, linhas.Count);
                }
                else
                {
                    reader.Close();
                    var afetadas = reader.RecordsAffected;
                    r.Done(tokenDoFim, (ushort)(afetadas >= 0 ? 0x11 : 0x01), 0, Math.Max(afetadas, 0));
                }
            }
            if (tokenDoFim == 0xFD)
                r.Done(0xFD, 0, 0, 0);
        }
        catch (Exception ex) when (ex is PostgresException || ex is NpgsqlException || ex is KeyNotFoundException)
        {
            Console.WriteLine($"ERRO: {ex.Message}");
            r.Erro(ex is PostgresException pg ? pg.MessageText : ex.Message);
            r.Done(tokenDoFim, 0x02, 0, 0);
        }
    }
}
