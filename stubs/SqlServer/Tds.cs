// Part of the SQL Server stand-in: reading RPC parameters and writing TDS tokens.
using System.Numerics;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

public class Leitor
{
    private readonly byte[] _dados;

    public Leitor(byte[] dados)
    {
        _dados = dados;
    }

    public int Posicao { get; private set; }

    public int Tamanho => _dados.Length;

    public byte Byte() => _dados[Posicao++];

    public ushort UShort() => (ushort)(Byte() | (Byte() << 8));

    public int Int() => BitConverter.ToInt32(Bytes(4));

    public byte[] Bytes(int n)
    {
        var bytes = _dados.AsSpan(Posicao, n).ToArray();
        Posicao += n;
        return bytes;
    }

    public string Texto(int caracteres) => Encoding.Unicode.GetString(Bytes(caracteres * 2));

    public void PularCabecalhos() => Posicao += BitConverter.ToInt32(_dados, Posicao);

    /// <summary>
    /// Reads one RPC parameter value (TYPE_INFO, then the value) as a typed PostgreSQL parameter.
    /// </summary>
    public NpgsqlParameter Parametro()
    {
        var tipo = Byte();
        switch (tipo)
        {
            case 0x26:
            {
                var maximo = Byte();
                var n = Byte();
                var valor = n == 0 ? null : (object)(n switch { 1 => Byte(), 2 => (short)UShort(), 4 => Int(), _ => BitConverter.ToInt64(Bytes(8)) });
                return (n == 0 ? maximo : n) switch
                {
                    8 => Parametro(NpgsqlDbType.Bigint, valor),
                    4 => Parametro(NpgsqlDbType.Integer, valor),
                    _ => Parametro(NpgsqlDbType.Smallint, valor == null ? null : Convert.ToInt16(valor)),
                };
            }
            case 0x68:
            {
                Byte();
                return Parametro(NpgsqlDbType.Boolean, Byte() == 0 ? null : Byte() != 0);
            }
            case 0x6A:
            case 0x6C:
            {
                Byte();
                Byte();
                var escala = Byte();
                var n = Byte();
                if (n == 0)
                    return Parametro(NpgsqlDbType.Numeric, null);
                var positivo = Byte() == 1;
                var mantissa = new BigInteger(Bytes(n - 1), isUnsigned: true);
                var valor = (decimal)mantissa / (decimal)BigInteger.Pow(10, escala);
                return Parametro(NpgsqlDbType.Numeric, positivo ? valor : -valor);
            }
            case 0x6D:
            {
                Byte();
                var n = Byte();
                return n == 0 ? Parametro(NpgsqlDbType.Double, null)
                    : Parametro(NpgsqlDbType.Double, n == 4 ? BitConverter.ToSingle(Bytes(4)) : BitConverter.ToDouble(Bytes(8)));
            }
            case 0x6F:
            {
                Byte();
                var n = Byte();
                if (n == 0)
                    return Parametro(NpgsqlDbType.Timestamp, null);
                if (n == 4)
                    return Parametro(NpgsqlDbType.Timestamp, new DateTime(1900, 1, 1).AddDays(UShort()).AddMinutes(UShort()));
                var dias = Int();
                var tiques = (uint)Int();
                return Parametro(NpgsqlDbType.Timestamp, new DateTime(1900, 1, 1).AddDays(dias).AddTicks((long)Math.Round(tiques * (10_000_000m / 300m))));
            }
            case 0x28:
            {
                var n = Byte();
                return Parametro(NpgsqlDbType.Date, n == 0 ? null : Data(Bytes(3)));
            }
            case 0x2A:
            {
                var escala = Byte();
                var n = Byte();
                if (n == 0)
                    return Parametro(NpgsqlDbType.Timestamp, null);
                var hora = Hora(Bytes(n - 3), escala);
                return Parametro(NpgsqlDbType.Timestamp, Data(Bytes(3)).Add(hora));
            }
            case 0x24:
            {
                Byte();
                var n = Byte();
                return Parametro(NpgsqlDbType.Uuid, n == 0 ? null : new Guid(Bytes(16)));
            }
            case 0xE7:
            case 0xEF:
            case 0xA7:
            case 0xAF:
            {
                var maximo = UShort();
                Bytes(5);
                var bytes = maximo == 0xFFFF ? Plp() : Curto();
                var codificacao = tipo >= 0xE7 ? Encoding.Unicode : Encoding.Latin1;
                return Parametro(NpgsqlDbType.Text, bytes == null ? null : codificacao.GetString(bytes));
            }
            case 0x63:
            case 0x23:
            {
                Int();
                Bytes(5);
                var n = Int();
                var codificacao = tipo == 0x63 ? Encoding.Unicode : Encoding.Latin1;
                return Parametro(NpgsqlDbType.Text, n == -1 ? null : codificacao.GetString(Bytes(n)));
            }
            case 0xA5:
            case 0xAD:
            {
                var maximo = UShort();
                return Parametro(NpgsqlDbType.Bytea, maximo == 0xFFFF ? Plp() : Curto());
            }
            default:
                throw new InvalidOperationException($"Tipo TDS {tipo:X2} não suportado em parâmetro.");
        }
    }

    private static NpgsqlParameter Parametro(NpgsqlDbType tipo, object valor)
        => new NpgsqlParameter { NpgsqlDbType = tipo, Value = valor ?? DBNull.Value };

    private byte[] Curto()
    {
        var n = UShort();
        return n == 0xFFFF ? null : Bytes(n);
    }

    private byte[] Plp()
    {
        var total = BitConverter.ToUInt64(Bytes(8));
        if (total == ulong.MaxValue)
            return null;
        var dados = new MemoryStream();
        for (var n = Int(); n != 0; n = Int())
            dados.Write(Bytes(n));
        return dados.ToArray();
    }

    private static DateTime Data(byte[] b) => new DateTime(1, 1, 1).AddDays(b[0] | (b[1] << 8) | (b[2] << 16));

    private static TimeSpan Hora(byte[] b, int escala)
    {
        long valor = 0;
        for (var i = b.Length - 1; i >= 0; i--)
            valor = (valor << 8) | b[i];
        for (var i = escala; i < 7; i++)
            valor *= 10;
        return TimeSpan.FromTicks(valor);
    }
}

public class Escritor
{
    private readonly MemoryStream _dados = new MemoryStream();

    public byte[] ToArray() => _dados.ToArray();

    public void Byte(byte b) => _dados.WriteByte(b);

    public void Bytes(byte[] b) => _dados.Write(b);

    public void UShort(int v) => Bytes(BitConverter.GetBytes((ushort)v));

    public void UShortBE(int v)
    {
        Byte((byte)(v >> 8));
        Byte((byte)v);
    }

    public void Int(int v) => Bytes(BitConverter.GetBytes(v));

    public void Long(long v) => Bytes(BitConverter.GetBytes(v));

    private void TextoB(string texto)
    {
        Byte((byte)texto.Length);
        Bytes(Encoding.Unicode.GetBytes(texto));
    }

    public void Done(byte token, ushort status, ushort comando, long linhas)
    {
        Byte(token);
        UShort(status);
        UShort(comando);
        Long(linhas);
    }

    public void EnvChange(byte tipo, byte[] novo, byte[] antigo)
    {
        Byte(0xE3);
        UShort(1 + novo.Length + antigo.Length);
        Byte(tipo);
        Bytes(novo);
        Bytes(antigo);
    }

    public void Erro(string mensagem)
    {
        var texto = Encoding.Unicode.GetBytes(mensagem);
        Byte(0xAA);
        UShort(4 + 1 + 1 + 2 + texto.Length + 1 + 1 + 4);
        Int(50000);
        Byte(1);
        Byte(16);
        UShort(mensagem.Length);
        Bytes(texto);
        Byte(0);
        Byte(0);
        Int(1);
    }

    /// <summary>
    /// COLMETADATA and one ROW per line. Text goes as nvarchar(max), dates as datetime2(7), and a
    /// decimal column takes the largest scale of its values.
    /// </summary>
    public void ResultSet(NpgsqlDataReader reader, List<object[]> linhas)
    {
        var tipos = new Type[reader.FieldCount];
        var escalas = new byte[reader.FieldCount];
        Byte(0x81);
        UShort(reader.FieldCount);
        for (var i = 0; i < reader.FieldCount; i++)
        {
            tipos[i] = reader.GetFieldType(i);
            Int(0);
            // Every column is declared nullable with user type 0, whatever the PostgreSQL column
            // allows.
            UShort(0x0001);
            if (tipos[i] == typeof(int) || tipos[i] == typeof(short) || tipos[i] == typeof(long))
            {
                Byte(0x26);
                // A smallint column is declared as a 4-byte int, and its values are written as
                // int.
                Byte((byte)(tipos[i] == typeof(long) ? 8 : 4));
            }
            else if (tipos[i] == typeof(bool))
            {
                Byte(0x68);
                Byte(1);
            }
            else if (tipos[i] == typeof(decimal))
            {
                escalas[i] = (byte)linhas.Select(x => x[i] is decimal d ? d.Scale : 0).DefaultIfEmpty(0).Max();
                // Precision is always 38, where SQL Server reports the column's declared precision
                // and scale.
                Bytes(new byte[] { 0x6A, 17, 38, escalas[i] });
            }
            else if (tipos[i] == typeof(double) || tipos[i] == typeof(float))
            {
                Byte(0x6D);
                Byte(8);
            }
            else if (tipos[i] == typeof(DateTime))
            {
                Byte(0x2A);
                Byte(7);
            }
            else if (tipos[i] == typeof(Guid))
            {
                Byte(0x24);
                Byte(16);
            }
            else
            {
                // Any type not matched above, including numeric kinds not listed, is sent as
                // nvarchar(max) text.
                tipos[i] = typeof(string);
                Byte(0xE7);
                UShort(0xFFFF);
                Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
            }
            TextoB(reader.GetName(i));
        }

        foreach (var linha in linhas)
        {
            Byte(0xD1);
            for (var i = 0; i < linha.Length; i++)
                Valor(tipos[i], escalas[i], linha[i]);
        }
    }

    private void Valor(Type tipo, byte escala, object valor)
    {
        var nulo = valor is DBNull;
        if (tipo == typeof(string))
        {
            if (nulo)
            {
                Long(-1);
                return;
            }
            var bytes = Encoding.Unicode.GetBytes(Convert.ToString(valor, System.Globalization.CultureInfo.InvariantCulture));
            Long(bytes.Length);
            if (bytes.Length > 0)
            {
                Int(bytes.Length);
                Bytes(bytes);
            }
            Int(0);
        }
        else if (nulo)
        {
            Byte(0);
        }
        else if (tipo == typeof(long))
        {
            Byte(8);
            Long((long)valor);
        }
        else if (tipo == typeof(int) || tipo == typeof(short))
        {
            Byte(4);
            Int(Convert.ToInt32(valor));
        }
        else if (tipo == typeof(bool))
        {
            Byte(1);
            Byte((byte)((bool)valor ? 1 : 0));
        }
        else if (tipo == typeof(decimal))
        {
            var d = (decimal)valor;
            var mantissa = new BigInteger(decimal.Round(Math.Abs(d), escala) * (decimal)Math.Pow(10, escala));
            Byte(17);
            Byte((byte)(d < 0 ? 0 : 1));
            var bytes = new byte[16];
            mantissa.TryWriteBytes(bytes, out _, isUnsigned: true);
            Bytes(bytes);
        }
        else if (tipo == typeof(double) || tipo == typeof(float))
        {
            Byte(8);
            Bytes(BitConverter.GetBytes(Convert.ToDouble(valor)));
        }
        else if (tipo == typeof(DateTime))
        {
            var data = (DateTime)valor;
            Byte(8);
            var tiques = data.TimeOfDay.Ticks;
            for (var i = 0; i < 5; i++)
                Byte((byte)(tiques >> (8 * i)));
            var dias = (int)(data.Date - new DateTime(1, 1, 1)).TotalDays;
            Bytes(new[] { (byte)dias, (byte)(dias >> 8), (byte)(dias >> 16) });
        }
        else if (tipo == typeof(Guid))
        {
            Byte(16);
            Bytes(((Guid)valor).ToByteArray());
        }
    }
}
