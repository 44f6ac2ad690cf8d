// Stand-in for SQL Server: the part of the TDS protocol (7.4) that System.Data.SqlClient uses:
// packets, the values of RPC parameters, and the tokens of the answers.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

static class Tds
{
    public const byte Batch = 1, Rpc = 3, Reply = 4, Attention = 6, TransactionManager = 14, Login7 = 16, Prelogin = 18;
    public const byte StatusEom = 0x01, StatusResetConnection = 0x08;
    public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
    public const byte TokenDone = 0xFD, TokenDoneProc = 0xFE, TokenDoneInProc = 0xFF;
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime Epoch = new(1900, 1, 1);

    /// <summary>Reads one message (all its packets); null when the client has gone.</summary>
    public static (byte type, byte status, byte[] data)? ReadMessage(NetworkStream stream)
    {
        var data = new MemoryStream();
        var header = new byte[8];
        byte type = 0, status = 0;
        bool first = true;
        while (true)
        {
            if (!ReadExactly(stream, header)) return null;
            if (first) { type = header[0]; status = header[1]; first = false; }
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            if (!ReadExactly(stream, body)) return null;
            data.Write(body);
            if ((header[1] & StatusEom) != 0) return (type, status, data.ToArray());
        }
    }

    static bool ReadExactly(NetworkStream stream, byte[] buffer)
    {
        try { stream.ReadExactly(buffer); return true; }
        catch (EndOfStreamException) { return false; }
        catch (IOException) { return false; }
    }

    /// <summary>Sends a reply, split into packets of the negotiated size.</summary>
    public static void Send(NetworkStream stream, byte[] data, int packetSize)
    {
        int chunk = packetSize - 8, offset = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(chunk, data.Length - offset);
            var packet = new byte[n + 8];
            packet[0] = Reply;
            packet[1] = offset + n == data.Length ? StatusEom : (byte)0;
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            // Bytes 4 and 5 of the header stay zero in this stub, where SQL Server puts the
            // session id.
            packet[6] = id++;
            Array.Copy(data, offset, packet, 8, n);
            stream.Write(packet);
            offset += n;
        } while (offset < data.Length);
    }

    /// <summary>
    /// Only the total length of ALL_HEADERS is read, to jump past them; the transaction descriptor
    /// inside is ignored, whereas SQL Server uses it.
    /// </summary>
    public static int SkipAllHeaders(byte[] data) => BinaryPrimitives.ReadInt32LittleEndian(data);

    public static string ReadUnicode(byte[] data, ref int pos, int chars)
    {
        string s = Encoding.Unicode.GetString(data, pos, chars * 2);
        pos += chars * 2;
        return s;
    }

    /// <summary>Reads TYPE_INFO and the value of one RPC parameter.</summary>
    public static object ReadValue(byte[] d, ref int pos)
    {
        byte type = d[pos++];
        switch (type)
        {
            case 0x1F: // NULLTYPE
                return null;
            case 0x26: case 0x6D: case 0x68: case 0x6F: case 0x6E: case 0x24: // INTN FLTN BITN DATETIMN MONEYN GUID
            {
                pos++;
                int len = d[pos++];
                var v = d.AsSpan(pos, len);
                pos += len;
                if (len == 0) return null;
                return type switch
                {
                    0x26 => len switch { 1 => (object)(int)v[0], 2 => (int)BinaryPrimitives.ReadInt16LittleEndian(v), 4 => BinaryPrimitives.ReadInt32LittleEndian(v), _ => BinaryPrimitives.ReadInt64LittleEndian(v) },
                    0x6D => len == 4 ? (double)BinaryPrimitives.ReadSingleLittleEndian(v) : BinaryPrimitives.ReadDoubleLittleEndian(v),
                    0x68 => v[0] != 0,
                    0x6F => len == 4
                        ? Epoch.AddDays(BinaryPrimitives.ReadUInt16LittleEndian(v)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(v[2..]))
                        : Epoch.AddDays(BinaryPrimitives.ReadInt32LittleEndian(v)).AddMilliseconds(Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(v[4..]) * 10 / 3.0)),
                    0x6E => len == 4 ? BinaryPrimitives.ReadInt32LittleEndian(v) / 10000m
                        : (((long)BinaryPrimitives.ReadInt32LittleEndian(v) << 32) | BinaryPrimitives.ReadUInt32LittleEndian(v[4..])) / 10000m,
                    _ => new Guid(v)
                };
            }
            case 0x6A: case 0x6C: // DECIMALN NUMERICN
            {
                pos += 2;
                int scale = d[pos++], len = d[pos++];
                if (len == 0) return null;
                var magnitude = new BigInteger(d.AsSpan(pos + 1, len - 1), isUnsigned: true);
                decimal value = (decimal)magnitude / (decimal)BigInteger.Pow(10, scale);
                value = d[pos] == 1 ? value : -value;
                pos += len;
                return value;
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // NVARCHAR NCHAR VARCHAR CHAR VARBINARY BINARY
            {
                int max = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(pos));
                pos += 2;
                // The collation is skipped, and char and varchar are decoded as Latin1 whatever
                // the collation says, unlike SQL Server, which uses the collation's code page.
                if (type != 0xA5 && type != 0xAD) pos += 5;
                byte[] bytes = max == 0xFFFF ? ReadPlp(d, ref pos) : ReadShortBytes(d, ref pos);
                if (bytes == null) return null;
                return type switch
                {
                    0xE7 or 0xEF => Encoding.Unicode.GetString(bytes),
                    0xA7 or 0xAF => Encoding.Latin1.GetString(bytes),
                    _ => bytes
                };
            }
            // Types not listed above, such as datetime2, date, time or xml, throw here, while SQL
            // Server accepts them as parameters.
            default:
                throw new NotSupportedException($"TDS type 0x{type:X2} is not served by this stand-in");
        }
    }

    static byte[] ReadShortBytes(byte[] d, ref int pos)
    {
        int len = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(pos));
        pos += 2;
        if (len == 0xFFFF) return null;
        var bytes = d.AsSpan(pos, len).ToArray();
        pos += len;
        return bytes;
    }

    static byte[] ReadPlp(byte[] d, ref int pos)
    {
        ulong total = BinaryPrimitives.ReadUInt64LittleEndian(d.AsSpan(pos));
        pos += 8;
        if (total == ulong.MaxValue) return null;
        var bytes = new MemoryStream();
        while (true)
        {
            int chunk = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(pos));
            pos += 4;
            if (chunk == 0) return bytes.ToArray();
            bytes.Write(d, pos, chunk);
            pos += chunk;
        }
    }
}

/// <summary>The tokens of one reply, written into a buffer.</summary>
class TdsWriter
{
    readonly MemoryStream ms = new();

    public byte[] ToArray() => ms.ToArray();
    public void Byte(byte b) => ms.WriteByte(b);
    public void Bytes(ReadOnlySpan<byte> b) => ms.Write(b);
    public void UShort(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); }
    public void Int(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); ms.Write(b); }
    public void Long(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); ms.Write(b); }
    public void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    /// <summary>A token whose body starts with its USHORT length.</summary>
    public void Token(byte token, Action<TdsWriter> body)
    {
        var inner = new TdsWriter();
        body(inner);
        var bytes = inner.ToArray();
        Byte(token);
        UShort(bytes.Length);
        Bytes(bytes);
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue) => Token(0xE3, w =>
    {
        w.Byte(type);
        w.Byte((byte)newValue.Length); w.Bytes(newValue);
        w.Byte((byte)oldValue.Length); w.Bytes(oldValue);
    });

    public void EnvChange(byte type, string newValue, string oldValue) => Token(0xE3, w =>
    {
        w.Byte(type);
        w.BVarChar(newValue);
        w.BVarChar(oldValue);
    });

    public void Done(byte token, ushort status, ushort command, long count)
    {
        Byte(token);
        UShort(status);
        UShort(command);
        Long(count);
    }

    public void Error(string message, int number = 50000) => Token(0xAA, w =>
    {
        w.Int(number);
        w.Byte(1);
        w.Byte(16);
        w.UsVarChar(message.Length > 4000 ? message[..4000] : message);
        w.BVarChar("standin");
        w.BVarChar("");
        w.Int(1);
    });

    public void ReturnStatus(int value)
    {
        Byte(0x79);
        Int(value);
    }
}
