// Stand-in for Microsoft SQL Server (TDS 7.x) that hands the statements to SQLite.
// This file: packet framing (TdsChannel), reading a message body (TdsReader) and building a reply (TdsWriter).
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;

namespace Veldabex.Stubs.SqlServer;

/// <summary>TDS packet header types and status bits.</summary>
static class PacketType
{
    public const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;
    public const byte StatusEom = 0x01, StatusResetConnection = 0x08, StatusResetSkipTran = 0x10;
}

/// <summary>One request as the client sent it: packets joined until end-of-message.</summary>
sealed record TdsMessage(byte Type, byte Status, byte[] Data);

/// <summary>Reads whole messages from and writes whole replies to the socket, split into packets.</summary>
sealed class TdsChannel(NetworkStream stream, int spid)
{
    public int PacketSize { get; set; } = 4096;

    public TdsMessage Read()
    {
        var header = new byte[8];
        using var body = new MemoryStream();
        byte type = 0, status = 0;
        bool first = true;
        while (true)
        {
            if (!ReadExactly(header)) return null;
            int length = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            var data = new byte[Math.Max(0, length - 8)];
            if (!ReadExactly(data)) return null;
            if (first) { type = header[0]; status = header[1]; first = false; }
            body.Write(data);
            if ((header[1] & PacketType.StatusEom) != 0) return new TdsMessage(type, status, body.ToArray());
        }
    }

    /// <summary>
    /// The whole reply is built first and only then split into packets, so nothing reaches the
    /// client until the request has finished; SQL Server streams result packets while the request
    /// is still running.
    /// </summary>
    public void Write(byte type, byte[] payload)
    {
        int chunk = PacketSize - 8, offset = 0;
        byte packetId = 1;
        do
        {
            int n = Math.Min(chunk, payload.Length - offset);
            var packet = new byte[n + 8];
            packet[0] = type;
            packet[1] = offset + n >= payload.Length ? PacketType.StatusEom : (byte)0;
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)(n + 8));
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(4), (ushort)spid);
            packet[6] = packetId++;
            Buffer.BlockCopy(payload, offset, packet, 8, n);
            stream.Write(packet);
            offset += n;
        } while (offset < payload.Length);
        stream.Flush();
    }

    bool ReadExactly(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = stream.Read(buffer, read, buffer.Length - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }
}

/// <summary>Little-endian reader over a message body.</summary>
sealed class TdsReader(byte[] data, int position = 0)
{
    public int Position { get; set; } = position;
    public byte[] Data => data;
    public bool AtEnd => Position >= data.Length;

    public byte Byte() => data[Position++];
    public ushort UShort() { var v = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(Position)); Position += 2; return v; }
    public short Short() => (short)UShort();
    public uint UInt() { var v = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(Position)); Position += 4; return v; }
    public int Int() => (int)UInt();
    public ulong ULong() { var v = BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(Position)); Position += 8; return v; }
    public byte[] Bytes(int n) { var v = data.AsSpan(Position, n).ToArray(); Position += n; return v; }
    public string Unicode(int chars) { var s = Encoding.Unicode.GetString(data, Position, chars * 2); Position += chars * 2; return s; }
    public string BVarChar() => Unicode(Byte());
    public string UsVarChar() => Unicode(UShort());

    /// <summary>Skips ALL_HEADERS (TDS 7.2+), which starts SQL batch, RPC and transaction manager requests.</summary>
    public void SkipAllHeaders()
    {
        int total = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(Position));
        if (total >= 4 && Position + total <= data.Length) Position += total;
    }

    /// <summary>Reads a PLP (partially length-prefixed) value; null for PLP NULL.</summary>
    public byte[] Plp()
    {
        ulong total = ULong();
        if (total == ulong.MaxValue) return null;
        using var ms = new MemoryStream();
        for (uint chunk; (chunk = UInt()) != 0;) ms.Write(Bytes((int)chunk));
        return ms.ToArray();
    }
}

/// <summary>Builds a reply body: little-endian primitives and the tokens the stand-in sends.</summary>
sealed class TdsWriter
{
    readonly MemoryStream ms = new();

    public byte[] ToArray() => ms.ToArray();

    public TdsWriter Byte(int v) { ms.WriteByte((byte)v); return this; }
    public TdsWriter UShort(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); return this; }
    public TdsWriter Int(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); ms.Write(b); return this; }
    public TdsWriter Long(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); ms.Write(b); return this; }
    public TdsWriter Bytes(ReadOnlySpan<byte> v) { ms.Write(v); return this; }
    public TdsWriter BVarChar(string s) { s ??= ""; Byte(s.Length); return Bytes(Encoding.Unicode.GetBytes(s)); }
    public TdsWriter UsVarChar(string s) { s ??= ""; UShort(s.Length); return Bytes(Encoding.Unicode.GetBytes(s)); }
    public TdsWriter BVarByte(byte[] b) { Byte(b?.Length ?? 0); return b == null ? this : Bytes(b); }

    /// <summary>Writes a token whose body is prefixed by its USHORT length.</summary>
    TdsWriter Sized(byte token, Action<TdsWriter> body)
    {
        var inner = new TdsWriter();
        body(inner);
        var bytes = inner.ToArray();
        return Byte(token).UShort(bytes.Length).Bytes(bytes);
    }

    public const int DoneMore = 0x01, DoneError = 0x02, DoneInTxn = 0x04, DoneCount = 0x10, DoneAttention = 0x20;
    public const byte TokenDone = 0xFD, TokenDoneProc = 0xFE, TokenDoneInProc = 0xFF;
    public const int CmdSelect = 0xC1, CmdInsert = 0xC3, CmdOther = 0x00;

    public TdsWriter Done(byte token, int status, int curCmd, long count) => Byte(token).UShort(status).UShort(curCmd).Long(count);

    public TdsWriter EnvChange(byte type, string newValue, string oldValue) =>
        Sized(0xE3, w => w.Byte(type).BVarChar(newValue).BVarChar(oldValue));

    public TdsWriter EnvChangeBinary(byte type, byte[] newValue, byte[] oldValue) =>
        Sized(0xE3, w => w.Byte(type).BVarByte(newValue).BVarByte(oldValue));

    public TdsWriter LoginAck(uint tdsVersion, string progName) => Sized(0xAD, w =>
    {
        w.Byte(1); // SQL_TSQL
        Span<byte> v = stackalloc byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(v, tdsVersion);
        w.Bytes(v).BVarChar(progName).Byte(15).Byte(0).Byte(0x07).Byte(0xD0); // claims 15.0.2000
    });

    public TdsWriter Error(int number, byte state, byte severity, string message, string server, string proc, int line) =>
        Sized(0xAA, w => w.Int(number).Byte(state).Byte(severity).UsVarChar(message).BVarChar(server).BVarChar(proc).Int(line));

    public TdsWriter ReturnStatus(int value) => Byte(0x79).Int(value);
}
