// Stand-in for Microsoft SQL Server (TDS 7.x) that hands the statements to SQLite.
// This file: TDS TYPE_INFO and values. Parameters are decoded into SQLite values (long, double, string, byte[], null);
// result columns and output parameters are encoded from SQLite values according to a SQL Server type.
//   uniqueidentifier -> lowercase 'D' text ("0f8fad5b-d9cb-469f-a165-70867728950e")
//   datetime (all date/time types) -> ISO text "yyyy-MM-dd HH:mm:ss.fff"
//   bit -> 0/1, decimal/numeric/money -> REAL, binary -> BLOB, strings -> TEXT
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace Veldabex.Stubs.SqlServer;

/// <summary>A SQL error to be answered with an ERROR token (SqlException on the client).</summary>
sealed class SqlErrorException(int number, string message, byte severity = 16) : Exception(message)
{
    public int Number => number;
    public byte Severity => severity;
}

/// <summary>TYPE_INFO: the TDS type byte plus length, precision, scale and collation where the type has them.</summary>
sealed record TypeInfo(byte Type, int Length = 0, byte Precision = 0, byte Scale = 0, byte[] Collation = null)
{
    /// <summary>A table-valued parameter's type name and column types (TDS type 0xF3); null for other types.</summary>
    public (string Name, List<TypeInfo> Columns, List<bool> Defaults) Table { get; init; }
    public bool IsPlp => Length == 0xFFFF && Type is T.BigVarBin or T.BigVarChar or T.NVarChar || Type == T.Xml;
}

/// <summary>TDS data type bytes.</summary>
static class T
{
    public const byte Null = 0x1F, Int1 = 0x30, Bit = 0x32, Int2 = 0x34, Int4 = 0x38, DateTim4 = 0x3A, Flt4 = 0x3B, Money = 0x3C,
        DateTime = 0x3D, Flt8 = 0x3E, Money4 = 0x7A, Int8 = 0x7F, Guid = 0x24, IntN = 0x26, Decimal = 0x37, Numeric = 0x3F,
        BitN = 0x68, DecimalN = 0x6A, NumericN = 0x6C, FltN = 0x6D, MoneyN = 0x6E, DateTimN = 0x6F, Date = 0x28, Time = 0x29,
        DateTime2 = 0x2A, DateTimeOffset = 0x2B, Image = 0x22, Text = 0x23, NText = 0x63, BigVarBin = 0xA5, BigVarChar = 0xA7,
        BigBinary = 0xAD, BigChar = 0xAF, NVarChar = 0xE7, NChar = 0xEF, Xml = 0xF1, Variant = 0x62, Tvp = 0xF3;
}

/// <summary>The value of a table-valued parameter: the name of its user-defined table type and its rows.</summary>
sealed record TableValue(string TypeName, List<object[]> Rows);

static class TdsTypes
{
    /// <summary>SQL_Latin1_General_CP1_CI_AS.</summary>
    public static readonly byte[] DefaultCollation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly Encoding Ansi = CodePagesEncodingProvider.Instance.GetEncoding(1252);
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly DateTime Epoch1900 = new(1900, 1, 1);

    // ---------- parameters (client -> server) ----------

    public static TypeInfo ReadTypeInfo(TdsReader r)
    {
        byte t = r.Byte();
        switch (t)
        {
            case T.Null: return new TypeInfo(t);
            case T.Int1: case T.Bit: return new TypeInfo(t, 1);
            case T.Int2: return new TypeInfo(t, 2);
            case T.Int4: case T.DateTim4: case T.Flt4: case T.Money4: return new TypeInfo(t, 4);
            case T.Int8: case T.DateTime: case T.Flt8: case T.Money: return new TypeInfo(t, 8);
            case T.Guid: case T.IntN: case T.BitN: case T.FltN: case T.MoneyN: case T.DateTimN: return new TypeInfo(t, r.Byte());
            case T.Decimal: case T.Numeric: case T.DecimalN: case T.NumericN: return new TypeInfo(t, r.Byte(), r.Byte(), r.Byte());
            case T.Date: return new TypeInfo(t, 3);
            case T.Time: case T.DateTime2: case T.DateTimeOffset: return new TypeInfo(t, 0, 0, r.Byte());
            case T.BigVarBin: case T.BigBinary: return new TypeInfo(t, r.UShort());
            case T.BigVarChar: case T.BigChar: case T.NVarChar: case T.NChar: return new TypeInfo(t, r.UShort(), 0, 0, r.Bytes(5));
            case T.Image: return new TypeInfo(t, r.Int());
            case T.Text: case T.NText: return new TypeInfo(t, r.Int(), 0, 0, r.Bytes(5));
            case T.Xml:
                // The schema collection named by a typed xml parameter is read and dropped here,
                // so the value is never checked against it, unlike SQL Server, which validates
                // typed xml against its schema collection.
                if (r.Byte() != 0) { r.BVarChar(); r.BVarChar(); r.UsVarChar(); }
                return new TypeInfo(t, 0xFFFF);
            case T.Tvp:
                r.BVarChar(); r.BVarChar(); // database, schema
                string typeName = r.BVarChar();
                var columns = new List<TypeInfo>();
                var defaults = new List<bool>();
                int count = r.UShort();
                for (int i = 0; count != 0xFFFF && i < count; i++)
                {
                    r.UInt(); // user type
                    int flags = r.UShort();
                    columns.Add(ReadTypeInfo(r));
                    defaults.Add((flags & 0x200) != 0); // fDefault: the column is sent without values
                    r.BVarChar(); // column name (SqlClient sends none)
                }
                for (byte token; (token = r.Byte()) != 0;) // TVP_ORDER_UNIQUE, TVP_COLUMN_ORDERING
                {
                    int n = r.UShort();
                    r.Bytes(token == 0x10 ? n * 3 : n * 2);
                }
                return new TypeInfo(t) { Table = (typeName, columns, defaults) };
            // Any type without a case here, sql_variant (0x62) among them, ends the request with
            // error 8009 in this stub, whereas SQL Server accepts sql_variant parameters.
            default: throw new SqlErrorException(8009, $"The TDS type 0x{t:X2} is not supported by the SQL Server stand-in.");
        }
    }

    /// <summary>Reads a parameter value and converts it to what is bound to SQLite.</summary>
    public static object ReadValue(TdsReader r, TypeInfo ti)
    {
        switch (ti.Type)
        {
            case T.Null: return null;
            case T.Tvp:
                var rows = new List<object[]>();
                while (r.Byte() == 0x01) // TVP_ROW_TOKEN; TVP_END_TOKEN ends the rows
                    rows.Add(ti.Table.Columns.Select((c, i) => ti.Table.Defaults[i] ? null : ReadValue(r, c)).ToArray());
                return new TableValue(ti.Table.Name, rows);
            case T.Int1: case T.Bit: case T.Int2: case T.Int4: case T.Int8: case T.DateTim4: case T.Flt4: case T.Flt8:
            case T.Money: case T.Money4: case T.DateTime:
                return Decode(ti, r.Bytes(ti.Length));
            case T.BigVarBin: case T.BigBinary: case T.BigVarChar: case T.BigChar: case T.NVarChar: case T.NChar: case T.Xml:
                if (ti.IsPlp) { var plp = r.Plp(); return plp == null ? null : Decode(ti, plp); }
                int n = r.UShort();
                return n == 0xFFFF ? null : Decode(ti, r.Bytes(n));
            case T.Image: case T.Text: case T.NText:
                int len = r.Int();
                return len < 0 ? null : Decode(ti, r.Bytes(len));
            default:
                int b = r.Byte();
                return b == 0 ? null : Decode(ti, r.Bytes(b));
        }
    }

    static object Decode(TypeInfo ti, byte[] v)
    {
        switch (ti.Type)
        {
            case T.Int1: case T.Bit: case T.BitN when v.Length == 1: case T.IntN when v.Length == 1: return (long)v[0];
            case T.Int2: case T.IntN when v.Length == 2: return (long)BinaryPrimitives.ReadInt16LittleEndian(v);
            case T.Int4: case T.IntN when v.Length == 4: return (long)BinaryPrimitives.ReadInt32LittleEndian(v);
            case T.Int8: case T.IntN: return BinaryPrimitives.ReadInt64LittleEndian(v);
            case T.Flt4: case T.FltN when v.Length == 4: return (double)BinaryPrimitives.ReadSingleLittleEndian(v);
            case T.Flt8: case T.FltN: return BinaryPrimitives.ReadDoubleLittleEndian(v);
            case T.Money4: case T.MoneyN when v.Length == 4: return BinaryPrimitives.ReadInt32LittleEndian(v) / 10000.0;
            case T.Money: case T.MoneyN:
                return (((long)BinaryPrimitives.ReadInt32LittleEndian(v) << 32) | BinaryPrimitives.ReadUInt32LittleEndian(v.AsSpan(4))) / 10000.0;
            case T.Decimal: case T.Numeric: case T.DecimalN: case T.NumericN:
                var magnitude = new BigInteger(v.AsSpan(1), isUnsigned: true);
                return (v[0] == 0 ? -1 : 1) * (double)magnitude / Math.Pow(10, ti.Scale);
            case T.Guid: return new Guid(v).ToString("D");
            case T.DateTim4: case T.DateTimN when v.Length == 4:
                return Epoch1900.AddDays(BinaryPrimitives.ReadUInt16LittleEndian(v)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(v.AsSpan(2))).ToString(DateTimeFormat, Inv);
            case T.DateTime: case T.DateTimN:
                var ticks = (long)Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(v.AsSpan(4)) * (TimeSpan.TicksPerSecond / 300.0));
                return Epoch1900.AddDays(BinaryPrimitives.ReadInt32LittleEndian(v)).AddTicks(ticks).ToString(DateTimeFormat, Inv);
            case T.Date: return DateOf(v, 0).ToString(DateTimeFormat, Inv);
            case T.Time: return TimeOf(v, 0, v.Length, ti.Scale).ToString(@"hh\:mm\:ss\.fff", Inv);
            case T.DateTime2: return (DateOf(v, v.Length - 3) + TimeOf(v, 0, v.Length - 3, ti.Scale)).ToString(DateTimeFormat, Inv);
            case T.DateTimeOffset:
                var utc = DateOf(v, v.Length - 5) + TimeOf(v, 0, v.Length - 5, ti.Scale);
                var offset = TimeSpan.FromMinutes(BinaryPrimitives.ReadInt16LittleEndian(v.AsSpan(v.Length - 2)));
                return new DateTimeOffset(utc + offset, offset).ToString(DateTimeFormat + " zzz", Inv);
            case T.BigVarBin: case T.BigBinary: case T.Image: return v;
            case T.BigVarChar: case T.BigChar: case T.Text: return Ansi.GetString(v);
            default: return Encoding.Unicode.GetString(v);
        }
    }

    static DateTime DateOf(byte[] v, int at) => DateTime.MinValue.AddDays(v[at] | v[at + 1] << 8 | v[at + 2] << 16);

    static TimeSpan TimeOf(byte[] v, int at, int length, byte scale)
    {
        ulong units = 0;
        for (int i = length - 1; i >= 0; i--) units = units << 8 | v[at + i];
        return TimeSpan.FromTicks((long)units * (long)Math.Pow(10, 7 - scale));
    }

    // ---------- columns and output parameters (server -> client) ----------

    static readonly Regex DeclPattern = new(@"^\s*([a-z_ ]+?)\s*(?:\(\s*(max|-1|\d+)\s*(?:,\s*(\d+)\s*)?\))?\s*$", RegexOptions.IgnoreCase);

    /// <summary>The TDS type of a result column: from its declared (SQL Server) type, else inferred from its values.</summary>
    public static TypeInfo ForColumn(string declType, List<object[]> rows, int col)
    {
        var m = DeclPattern.Match((declType ?? "").Replace("[", "").Replace("]", ""));
        string name = m.Success ? m.Groups[1].Value.ToLowerInvariant() : "";
        string arg1 = m.Groups[2].Value.ToLowerInvariant();
        int n = arg1 is "" or "max" ? -1 : int.Parse(arg1); // nvarchar(max) is declared nvarchar(-1) in SQLite
        int Longest() => rows.Select(r => r[col] switch { string s => s.Length, byte[] b => b.Length, null => 0, var o => Text(o).Length }).DefaultIfEmpty(0).Max();
        int Sized(int unit) => n <= 0 || (long)n * unit > 8000 || Longest() > n ? 0xFFFF : n * unit;
        switch (name)
        {
            case "int": case "integer": return new TypeInfo(T.IntN, 4);
            case "bigint": return new TypeInfo(T.IntN, 8);
            case "smallint": return new TypeInfo(T.IntN, 2);
            case "tinyint": return new TypeInfo(T.IntN, 1);
            case "bit": case "boolean": return new TypeInfo(T.BitN, 1);
            case "float": case "double": case "double precision": return new TypeInfo(T.FltN, 8);
            case "real": return new TypeInfo(T.FltN, 4);
            case "decimal": case "numeric":
                byte p = (byte)(n > 0 ? Math.Min(n, 38) : 18), s = (byte)(m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0);
                return new TypeInfo(T.DecimalN, DecimalLength(p), p, s);
            // A money column goes out as decimal(19,4) (DECIMALN) in this stub, and smallmoney on
            // the next line as decimal(10,4); SQL Server sends both as MONEYN, with lengths 8 and
            // 4.
            case "money": return new TypeInfo(T.DecimalN, DecimalLength(19), 19, 4);
            case "smallmoney": return new TypeInfo(T.DecimalN, DecimalLength(10), 10, 4);
            case "uniqueidentifier": return new TypeInfo(T.Guid, 16);
            // smalldatetime is sent as an 8-byte DATETIMN here, so its seconds reach the client;
            // SQL Server sends smalldatetime as a 4-byte DATETIMN rounded to the minute.
            case "datetime": case "smalldatetime": return new TypeInfo(T.DateTimN, 8);
            case "date": return new TypeInfo(T.Date, 3);
            // A declared scale such as time(3) is ignored and scale 7 is always sent, where SQL
            // Server sends the column's declared scale.
            case "time": return new TypeInfo(T.Time, 0, 0, 7);
            case "datetime2": return new TypeInfo(T.DateTime2, 0, 0, 7);
            case "datetimeoffset": return new TypeInfo(T.DateTimeOffset, 0, 0, 7);
            // text and ntext columns come back as nvarchar(max), and xml as nvarchar(max) too,
            // whereas SQL Server sends them as TEXT, NTEXT and XML; sysname without a length also
            // becomes nvarchar(max), where SQL Server sends nvarchar(128).
            case "nvarchar": case "nchar": case "ntext": case "text": case "xml": case "sysname":
                return new TypeInfo(T.NVarChar, name is "ntext" or "text" or "xml" ? 0xFFFF : Sized(2), 0, 0, DefaultCollation);
            case "varchar": case "char": return new TypeInfo(T.BigVarChar, Sized(1), 0, 0, DefaultCollation);
            case "varbinary": case "binary": return new TypeInfo(T.BigVarBin, Sized(1));
            // image, rowversion and timestamp columns go out as varbinary(max) in this stub; SQL
            // Server sends image as IMAGE and rowversion as an 8-byte BIGBINARY.
            case "image": case "blob": case "rowversion": case "timestamp": return new TypeInfo(T.BigVarBin, 0xFFFF);
        }
        // no (known) declared type: infer from the SQLite values
        bool text = false, real = false, integer = false, blob = false, wide = false;
        foreach (var row in rows)
            switch (row[col])
            {
                case string: text = true; break;
                case double: real = true; break;
                case byte[]: blob = true; break;
                case long l: integer = true; wide |= l is < int.MinValue or > int.MaxValue; break;
            }
        if (blob && !text && !real && !integer) return new TypeInfo(T.BigVarBin, 0xFFFF);
        if (text || blob || !(real || integer)) return new TypeInfo(T.NVarChar, Longest() > 4000 ? 0xFFFF : 8000, 0, 0, DefaultCollation);
        if (real) return new TypeInfo(T.FltN, 8);
        return new TypeInfo(T.IntN, wide ? 8 : 4);
    }

    static int DecimalLength(byte precision) => precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17;

    /// <summary>The type an output parameter is returned in: the parameter's own type, in its nullable variable-length form.</summary>
    public static TypeInfo ForOutput(TypeInfo p) => p.Type switch
    {
        T.Int1 or T.Int2 or T.Int4 or T.Int8 => new TypeInfo(T.IntN, p.Length),
        T.Bit => new TypeInfo(T.BitN, 1),
        T.Flt4 or T.Flt8 => new TypeInfo(T.FltN, p.Length),
        T.Money or T.Money4 => new TypeInfo(T.MoneyN, p.Length),
        T.DateTime or T.DateTim4 => new TypeInfo(T.DateTimN, p.Length),
        T.Decimal or T.Numeric or T.NumericN => p with { Type = T.DecimalN },
        T.NChar or T.NText or T.Xml or T.Null => new TypeInfo(T.NVarChar, p.Type == T.NChar ? p.Length : 0xFFFF, 0, 0, p.Collation ?? DefaultCollation),
        T.BigChar or T.Text => new TypeInfo(T.BigVarChar, p.Type == T.BigChar ? p.Length : 0xFFFF, 0, 0, p.Collation),
        T.BigBinary or T.Image => new TypeInfo(T.BigVarBin, p.Type == T.BigBinary ? p.Length : 0xFFFF),
        T.Time or T.DateTime2 or T.DateTimeOffset => p with { Length = 0 },
        _ => p,
    };

    public static void WriteTypeInfo(TdsWriter w, TypeInfo ti)
    {
        w.Byte(ti.Type);
        switch (ti.Type)
        {
            case T.IntN: case T.BitN: case T.FltN: case T.MoneyN: case T.DateTimN: case T.Guid: w.Byte(ti.Length); break;
            case T.DecimalN: w.Byte(ti.Length).Byte(ti.Precision).Byte(ti.Scale); break;
            case T.Time: case T.DateTime2: case T.DateTimeOffset: w.Byte(ti.Scale); break;
            case T.BigVarBin: w.UShort(ti.Length); break;
            case T.NVarChar: case T.BigVarChar: w.UShort(ti.Length).Bytes(ti.Collation ?? DefaultCollation); break;
        }
    }

    /// <summary>Writes a SQLite value (long, double, string, byte[], null) as a value of the given TDS type.</summary>
    public static void WriteValue(TdsWriter w, TypeInfo ti, object v)
    {
        if (ti.Type is T.NVarChar or T.BigVarChar or T.BigVarBin)
        {
            byte[] bytes = v == null ? null
                : ti.Type == T.NVarChar ? Encoding.Unicode.GetBytes(Text(v))
                : ti.Type == T.BigVarChar ? Ansi.GetBytes(Text(v))
                : v as byte[] ?? Encoding.UTF8.GetBytes(Text(v));
            if (!ti.IsPlp) { if (bytes == null) w.UShort(0xFFFF); else w.UShort(bytes.Length).Bytes(bytes); }
            else if (bytes == null) w.Long(-1);
            else { w.Long(bytes.Length); if (bytes.Length > 0) w.Int(bytes.Length).Bytes(bytes); w.Int(0); }
            return;
        }
        if (v == null) { w.Byte(0); return; }
        try
        {
            switch (ti.Type)
            {
                case T.IntN:
                    long l = Integer(v);
                    if (ti.Length == 1 && l is < 0 or > 255 || ti.Length == 2 && l is < short.MinValue or > short.MaxValue
                        || ti.Length == 4 && l is < int.MinValue or > int.MaxValue)
                        throw new SqlErrorException(8115, $"Arithmetic overflow error converting expression to data type {(ti.Length == 1 ? "tinyint" : ti.Length == 2 ? "smallint" : "int")}.");
                    w.Byte(ti.Length);
                    if (ti.Length == 1) w.Byte((byte)l); else if (ti.Length == 2) w.UShort((ushort)l); else if (ti.Length == 4) w.Int((int)l); else w.Long(l);
                    break;
                case T.BitN: w.Byte(1).Byte(Integer(v) != 0 ? 1 : 0); break;
                case T.FltN:
                    double d = v is string fs ? double.Parse(fs, Inv) : Convert.ToDouble(v, Inv);
                    if (ti.Length == 4) w.Byte(4).Int(BitConverter.SingleToInt32Bits((float)d)); else w.Byte(8).Long(BitConverter.DoubleToInt64Bits(d));
                    break;
                case T.MoneyN:
                    long money = (long)Math.Round(Number(v) * 10000m);
                    if (ti.Length == 4) w.Byte(4).Int((int)money); else w.Byte(8).Int((int)(money >> 32)).Int((int)money);
                    break;
                case T.DecimalN:
                    var dec = Math.Round(Number(v), Math.Min((int)ti.Scale, 28), MidpointRounding.AwayFromZero);
                    int[] bits = decimal.GetBits(dec);
                    var unscaled = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                    unscaled *= BigInteger.Pow(10, ti.Scale - ((bits[3] >> 16) & 0xFF));
                    var mag = new byte[ti.Length - 1];
                    if (unscaled >= BigInteger.Pow(10, ti.Precision) || !unscaled.TryWriteBytes(mag, out _, isUnsigned: true))
                        throw new SqlErrorException(8115, $"Arithmetic overflow error converting {Text(v)} to data type numeric({ti.Precision},{ti.Scale}).");
                    w.Byte(ti.Length).Byte(dec < 0 ? 0 : 1).Bytes(mag);
                    break;
                case T.Guid:
                    w.Byte(16).Bytes(v is byte[] { Length: 16 } g ? g : Guid.Parse(Text(v)).ToByteArray());
                    break;
                case T.DateTimN:
                    var dt = Date(v);
                    if (ti.Length == 4) { w.Byte(4).UShort((dt.Date - Epoch1900).Days).UShort((int)dt.TimeOfDay.TotalMinutes); break; }
                    long t300 = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    int days = (dt.Date - Epoch1900).Days;
                    if (t300 >= 300L * 86400) { days++; t300 = 0; }
                    w.Byte(8).Int(days).Int((int)t300);
                    break;
                case T.Date: w.Byte(3); WriteDate(w, Date(v)); break;
                case T.Time:
                    var ts = v is string ts1 && TimeSpan.TryParse(ts1, Inv, out var parsed) ? parsed : Date(v).TimeOfDay;
                    w.Byte(TimeLength(ti.Scale)); WriteTime(w, ts, ti.Scale); break;
                case T.DateTime2:
                    var dt2 = Date(v);
                    w.Byte(TimeLength(ti.Scale) + 3); WriteTime(w, dt2.TimeOfDay, ti.Scale); WriteDate(w, dt2); break;
                case T.DateTimeOffset:
                    var dto = DateTimeOffset.Parse(Text(v), Inv);
                    w.Byte(TimeLength(ti.Scale) + 5); WriteTime(w, dto.UtcDateTime.TimeOfDay, ti.Scale); WriteDate(w, dto.UtcDateTime);
                    w.UShort((short)dto.Offset.TotalMinutes);
                    break;
                default: throw new SqlErrorException(8009, $"Cannot return TDS type 0x{ti.Type:X2}.");
            }
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
        {
            throw new SqlErrorException(245, $"Conversion failed when converting the value '{Text(v)}' to TDS type 0x{ti.Type:X2}.");
        }
    }

    static int TimeLength(byte scale) => scale <= 2 ? 3 : scale <= 4 ? 4 : 5;

    static void WriteTime(TdsWriter w, TimeSpan t, byte scale)
    {
        long units = t.Ticks / (long)Math.Pow(10, 7 - scale);
        for (int i = 0; i < TimeLength(scale); i++) w.Byte((int)(units >> (8 * i)));
    }

    static void WriteDate(TdsWriter w, DateTime d)
    {
        int days = (d.Date - DateTime.MinValue).Days;
        w.Byte(days).Byte(days >> 8).Byte(days >> 16);
    }

    public static string Text(object v) => v switch
    {
        string s => s,
        double d => d.ToString("R", Inv),
        byte[] b => Encoding.UTF8.GetString(b),
        _ => Convert.ToString(v, Inv),
    };

    static long Integer(object v) => v switch
    {
        long l => l,
        double d => (long)Math.Truncate(d),
        string s when long.TryParse(s, NumberStyles.Integer, Inv, out var l) => l,
        string s when s.Equals("true", StringComparison.OrdinalIgnoreCase) => 1,
        string s when s.Equals("false", StringComparison.OrdinalIgnoreCase) => 0,
        string s => (long)Math.Truncate(decimal.Parse(s, NumberStyles.Float, Inv)),
        _ => throw new InvalidCastException(),
    };

    static decimal Number(object v) => v switch
    {
        long l => l,
        double d => (decimal)d,
        string s => decimal.Parse(s, NumberStyles.Float, Inv),
        _ => throw new InvalidCastException(),
    };

    /// <summary>Dates are stored as ISO text; a REAL is taken as a julian day number, an INTEGER as unix seconds.</summary>
    static DateTime Date(object v) => v switch
    {
        string s => DateTime.Parse(s, Inv, DateTimeStyles.AllowWhiteSpaces),
        double jd => DateTime.FromOADate(jd - 2415018.5),
        long unix => DateTimeOffset.FromUnixTimeSeconds(unix).UtcDateTime,
        _ => throw new InvalidCastException(),
    };
}
