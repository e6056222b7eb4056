// Stand-in for Microsoft SQL Server (TDS 7.x) that hands the statements to SQLite.
// This file: one client connection. PRELOGIN (no encryption), LOGIN7 (any user/password), SQL batches, RPC
// (stored procedures and sp_executesql, output parameters, return status), transaction manager requests
// (begin/commit/rollback/save), the reset-connection flag and attention. Failed statements are answered with
// an ERROR token and a DONE carrying the error flag; the connection stays usable.
using System.Buffers.Binary;
using System.Globalization;
using System.Net.Sockets;
using System.Text;

namespace Veldabex.Stubs.SqlServer;

sealed record RpcParam(string Name, bool IsOutput, TypeInfo Type, object Value);

sealed class Session(TcpClient client, Database database, int spid, Action<string> log)
{
    const string ServerName = "VELDABEX-STANDIN";
    const uint Tds74 = 0x74000004;
    static long lastDescriptor;

    TdsChannel channel;
    SqlSession sql;
    uint tdsVersion = Tds74;
    long txDescriptor; // 0: no transaction open
    string txName = "";

    public void Run()
    {
        try
        {
            using (client)
            using (sql = database.Open())
            {
                channel = new TdsChannel(client.GetStream(), spid);
                while (channel.Read() is { } message) Handle(message);
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine($"spid {spid}: connection ended by an error of the stand-in: {e}"); }
        log($"spid {spid}: closed");
    }

    void Handle(TdsMessage message)
    {
        var w = new TdsWriter();
        switch (message.Type)
        {
            case PacketType.PreLogin: channel.Write(PacketType.Reply, PreLoginResponse()); return;
            case PacketType.Login7: Login(message.Data, w); return;
        }
        if ((message.Status & (PacketType.StatusResetConnection | PacketType.StatusResetSkipTran)) != 0)
            Reset(w, (message.Status & PacketType.StatusResetSkipTran) != 0);
        switch (message.Type)
        {
            case PacketType.SqlBatch: Batch(message.Data, w); break;
            case PacketType.Rpc: Rpc(message.Data, w); break;
            case PacketType.TransactionManager: TransactionRequest(message.Data, w); break;
            case PacketType.Attention: w.Done(TdsWriter.TokenDone, TdsWriter.DoneAttention, 0, 0); break;
            default:
                w.Error(50000, 1, 16, $"TDS message type {message.Type} is not supported by the SQL Server stand-in.", ServerName, "", 1);
                w.Done(TdsWriter.TokenDone, TdsWriter.DoneError, 0, 0);
                break;
        }
        channel.Write(PacketType.Reply, w.ToArray());
    }

    // ---------- connection ----------

    static byte[] PreLoginResponse()
    {
        // options: VERSION, ENCRYPTION (= ENCRYPT_NOT_SUP), INSTOPT (OK), MARS (off), terminator; then their data
        var w = new TdsWriter();
        // ENCRYPTION is always answered as not supported (2), so no TLS handshake follows; SQL
        // Server can negotiate encryption and, when the client or the server requires it, encrypts
        // the login or the whole connection.
        byte[][] data = [[15, 0, 0x07, 0xD0, 0, 0], [2], [0], [0]];
        byte[] tokens = [0, 1, 2, 4];
        int offset = tokens.Length * 5 + 1;
        for (int i = 0; i < tokens.Length; i++)
        {
            w.Byte(tokens[i]).Byte(offset >> 8).Byte(offset).Byte(0).Byte(data[i].Length);
            offset += data[i].Length;
        }
        w.Byte(0xFF);
        foreach (var d in data) w.Bytes(d);
        return w.ToArray();
    }

    /// <summary>
    /// Any user name and password are accepted and the password field is never read; SQL Server
    /// authenticates the login and refuses a bad one with error 18456. The database name is taken
    /// as sent, with no check that it exists.
    /// </summary>
    void Login(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data, 4);
        uint requested = r.UInt();
        int packetSize = r.Int();
        string Field(int at)
        {
            int offset = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(at)), chars = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(at + 2));
            return chars == 0 || offset + chars * 2 > data.Length ? "" : Encoding.Unicode.GetString(data, offset, chars * 2);
        }
        string user = Field(40), app = Field(48), databaseName = Field(68);
        // An empty database name falls back to this fixed name, where SQL Server uses the login's
        // default database.
        if (databaseName == "") databaseName = "veldabex";
        tdsVersion = Math.Min(requested, Tds74);
        packetSize = packetSize <= 0 ? 4096 : Math.Clamp(packetSize, 512, 32767);
        log($"spid {spid}: login user '{user}' app '{app}' database '{databaseName}' TDS 0x{requested:X8} packet size {packetSize}");

        w.EnvChange(1, databaseName, "master");
        w.EnvChangeBinary(7, TdsTypes.DefaultCollation, null);
        w.EnvChange(2, "us_english", "");
        w.LoginAck(tdsVersion, "Microsoft SQL Server");
        w.EnvChange(4, packetSize.ToString(), channel.PacketSize.ToString());
        w.Done(TdsWriter.TokenDone, 0, 0, 0);
        channel.Write(PacketType.Reply, w.ToArray());
        channel.PacketSize = packetSize;
    }

    /// <summary>
    /// Only the open transaction (unless it is kept) and NOCOUNT are reset here; SQL Server's
    /// connection reset also drops temporary tables and restores the other SET options and session
    /// state.
    /// </summary>
    void Reset(TdsWriter w, bool keepTransaction)
    {
        log($"spid {spid}: reset connection{(keepTransaction ? " (keeping the transaction)" : "")}");
        if (!keepTransaction)
        {
            if (sql.InTransaction) sql.Exec("ROLLBACK");
            txDescriptor = 0;
        }
        sql.NoCount = false;
        w.EnvChangeBinary(18, null, null);
    }

    // ---------- requests ----------

    TdsReader Body(byte[] data)
    {
        var r = new TdsReader(data);
        if (tdsVersion >= 0x72000000) r.SkipAllHeaders();
        return r;
    }

    void Batch(byte[] data, TdsWriter w)
    {
        var r = Body(data);
        string text = r.Unicode((data.Length - r.Position) / 2);
        log($"spid {spid}: batch: {Show(text)}");
        var scope = new Scope { NoCount = sql.NoCount };
        try
        {
            sql.Execute(text, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), scope, s => WriteResult(w, s, TdsWriter.TokenDone));
            SyncTransaction(w, false);
            w.Done(TdsWriter.TokenDone, 0, 0, 0);
        }
        catch (Exception e)
        {
            WriteError(w, e, "");
            w.Done(TdsWriter.TokenDone, TdsWriter.DoneError, 0, 0);
        }
        sql.NoCount = scope.NoCount;
    }

    void Rpc(byte[] data, TdsWriter w)
    {
        var r = Body(data);
        while (!r.AtEnd)
        {
            string name = "";
            try
            {
                int nameLength = r.UShort();
                // Of the well-known ProcIDs only 10 is resolved, to sp_executesql; the others
                // (sp_prepare, sp_execute, sp_prepexec and the cursor procedures) stay as "#id",
                // where SQL Server runs them as its system procedures.
                name = nameLength == 0xFFFF ? (r.UShort() is var id && id == 10 ? "sp_executesql" : $"#{id}") : r.Unicode(nameLength);
                r.UShort(); // option flags
                var ps = new List<RpcParam>();
                while (!r.AtEnd && r.Data[r.Position] is not (0x80 or 0xFF or 0xFE))
                {
                    string pname = r.BVarChar();
                    byte status = r.Byte();
                    var type = TdsTypes.ReadTypeInfo(r);
                    ps.Add(new RpcParam(pname, (status & 1) != 0, type, TdsTypes.ReadValue(r, type)));
                }
                if (!r.AtEnd) r.Byte(); // batch separator between RPCs
                Call(name, ps, w, r.AtEnd ? 0 : TdsWriter.DoneMore);
            }
            catch (Exception e)
            {
                WriteError(w, e, name);
                w.Done(TdsWriter.TokenDoneProc, TdsWriter.DoneError, 0, 0);
                return; // the rest of the request can't be parsed reliably
            }
        }
    }

    void Call(string name, List<RpcParam> ps, TdsWriter w, int more)
    {
        bool executeSql = name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase);
        int first = executeSql ? Math.Min(2, ps.Count) : 0;
        log($"spid {spid}: rpc {name}({string.Join(", ", ps.Select(p => $"{p.Name}={Show(p.Value)}{(p.IsOutput ? " OUTPUT" : "")}"))})");
        var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        for (int i = first; i < ps.Count; i++) vars[ParamName(ps[i].Name, i)] = ps[i].Value;
        try
        {
            string text = executeSql ? ps.Count > 0 ? ps[0].Value as string ?? "" : "" : database.Procedure(name);
            sql.Execute(text, vars, new Scope { NoCount = sql.NoCount }, s => WriteResult(w, s, TdsWriter.TokenDoneInProc));
        }
        catch (Exception e)
        {
            WriteError(w, e, executeSql ? "" : name);
            w.Done(TdsWriter.TokenDoneProc, TdsWriter.DoneError | more, 0, 0);
            return;
        }
        SyncTransaction(w, false);
        int error = 0;
        vars.TryGetValue("@RETURN_VALUE", out var rv); // the return status: what the procedure assigned to @RETURN_VALUE, else 0
        try { w.ReturnStatus(rv == null ? 0 : Convert.ToInt32(rv is string text ? double.Parse(text, CultureInfo.InvariantCulture) : rv)); }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
        {
            WriteError(w, new SqlErrorException(245, $"The return value '{Show(rv)}' is not an integer."), name);
            error = TdsWriter.DoneError;
        }
        for (int i = first; i < ps.Count; i++)
        {
            if (!ps[i].IsOutput) continue;
            var type = TdsTypes.ForOutput(ps[i].Type);
            var value = new TdsWriter(); // encode first: a conversion error must not leave half a token
            try { TdsTypes.WriteValue(value, type, vars[ParamName(ps[i].Name, i)]); }
            catch (SqlErrorException e) { WriteError(w, e, name); error = TdsWriter.DoneError; continue; }
            w.Byte(0xAC).UShort(i).BVarChar(ParamName(ps[i].Name, i)).Byte(1).Int(0).UShort(1); // RETURNVALUE: ordinal, name, status (output), user type, flags
            TdsTypes.WriteTypeInfo(w, type);
            w.Bytes(value.ToArray());
        }
        w.Done(TdsWriter.TokenDoneProc, more | error, 0, 0);
    }

    static string Show(object value) => value == null ? "NULL" : TdsTypes.Text(value) is var t && t.Length > 200 ? t[..200] + "..." : t;

    static string ParamName(string name, int ordinal) => name == "" ? $"@p{ordinal}" : name.StartsWith('@') ? name : "@" + name;

    void TransactionRequest(byte[] data, TdsWriter w)
    {
        var r = Body(data);
        int request = r.UShort();
        try
        {
            switch (request)
            {
                case 5: // TM_BEGIN_XACT
                    r.Byte(); // isolation level: SQLite transactions are serializable
                    Begin(TmName(r, 0), w);
                    break;
                case 7: // TM_COMMIT_XACT
                case 8: // TM_ROLLBACK_XACT
                    string name = TmName(r, 1);
                    int flags = r.AtEnd ? 0 : r.Byte();
                    log($"spid {spid}: {(request == 7 ? "commit" : "rollback")} transaction {name}");
                    if (request == 8 && name != "" && name != txName) sql.Exec($"ROLLBACK TO \"{name.Replace("\"", "\"\"")}\"");
                    else if (request == 7) sql.Exec("COMMIT");
                    else if (sql.InTransaction) sql.Exec("ROLLBACK");
                    SyncTransaction(w, request == 8);
                    if ((flags & 1) != 0) { r.Byte(); Begin(r.AtEnd ? "" : TmName(r, 0), w); }
                    break;
                case 9: // TM_SAVE_XACT
                    sql.Exec($"SAVEPOINT \"{TmName(r, 0).Replace("\"", "\"\"")}\"");
                    break;
                default: // TM_GET_DTC_ADDRESS, TM_PROPAGATE_XACT, TM_PROMOTE_XACT
                    throw new SqlErrorException(8501, $"Distributed transactions (transaction manager request {request}) are not supported by the SQL Server stand-in.");
            }
            w.Done(TdsWriter.TokenDone, 0, 0, 0);
        }
        catch (Exception e)
        {
            WriteError(w, e, "");
            w.Done(TdsWriter.TokenDone, TdsWriter.DoneError, 0, 0);
        }
    }

    /// <summary>A transaction or savepoint name: SqlClient sends its length in bytes, MS-TDS says in characters.</summary>
    static string TmName(TdsReader r, int trailing)
    {
        int length = r.Byte(), left = r.Data.Length - r.Position;
        int bytes = left == 2 * length + trailing && left != length + trailing ? 2 * length : length;
        return r.Unicode(bytes / 2);
    }

    void Begin(string name, TdsWriter w)
    {
        log($"spid {spid}: begin transaction {name}");
        sql.Exec("BEGIN");
        txName = name;
        SyncTransaction(w, false);
    }

    /// <summary>Tells the client (ENVCHANGE) when SQLite's transaction state differs from what the client was told.</summary>
    void SyncTransaction(TdsWriter w, bool failed)
    {
        bool open = sql.InTransaction;
        if (open && txDescriptor == 0)
        {
            txDescriptor = Interlocked.Increment(ref lastDescriptor);
            w.EnvChangeBinary(8, BitConverter.GetBytes(txDescriptor), null);
        }
        else if (!open && txDescriptor != 0)
        {
            w.EnvChangeBinary((byte)(failed ? 10 : 9), null, BitConverter.GetBytes(txDescriptor));
            txDescriptor = 0;
            txName = "";
        }
    }

    // ---------- results ----------

    void WriteResult(TdsWriter w, StatementResult s, byte doneToken)
    {
        if (s.IsQuery)
        {
            var types = s.Names.Select((_, i) => TdsTypes.ForColumn(s.DeclTypes[i], s.Rows, i)).ToArray();
            var rs = new TdsWriter(); // built aside: a conversion error must not leave half a result set
            rs.Byte(0x81).UShort(types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                // Every column is described as nullable and updatable whatever its source, where
                // SQL Server reports each column's real nullability and updatability.
                rs.Int(0).UShort(0x0001 | 0x0008); // user type; flags: nullable, updatable
                TdsTypes.WriteTypeInfo(rs, types[i]);
                // SQLite names a column without alias after its expression text (an inlined function's whole SELECT):
                // longer than an identifier may be (128), it is sent unnamed, as SQL Server sends such a column
                rs.BVarChar(s.Names[i].Length > 128 ? "" : s.Names[i]);
            }
            foreach (var row in s.Rows)
            {
                rs.Byte(0xD1);
                for (int i = 0; i < types.Length; i++) TdsTypes.WriteValue(rs, types[i], row[i]);
            }
            w.Bytes(rs.ToArray());
        }
        SyncTransaction(w, false);
        int status = TdsWriter.DoneMore | (s.Count.HasValue ? TdsWriter.DoneCount : 0) | (txDescriptor != 0 ? TdsWriter.DoneInTxn : 0);
        // Any statement with a row count is reported as INSERT, where SQL Server reports the
        // actual command, for example UPDATE (0xC5) or DELETE (0xC4).
        w.Done(doneToken, status, s.IsQuery ? TdsWriter.CmdSelect : s.Count.HasValue ? TdsWriter.CmdInsert : TdsWriter.CmdOther, s.Count ?? 0);
    }

    void WriteError(TdsWriter w, Exception e, string proc)
    {
        var error = e as SqlErrorException ?? new SqlErrorException(50000, $"SQL Server stand-in: {e.GetType().Name}: {e.Message}");
        if (e is not SqlErrorException) log($"spid {spid}: {e}");
        log($"spid {spid}: error {error.Number}: {error.Message}");
        // State and line number are always 1, where SQL Server reports the error's own state and
        // the line of the failing statement within the batch or procedure.
        w.Error(error.Number, 1, error.Severity, error.Message, ServerName, proc, 1);
        SyncTransaction(w, true);
    }
}
