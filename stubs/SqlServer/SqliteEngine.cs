// Stand-in for Microsoft SQL Server (TDS 7.x) that hands the statements to SQLite.
// This file: the SQLite side. The database is built from db/schema.sql at start; stored procedures are the files
// db/procedures/<name>.sql. Statements run one by one as SQLite prepares them, with the parameters bound by name.
//
// Conventions for statements (in batches, sp_executesql and procedure files):
//   * A SELECT whose columns are all named "@something" is an assignment, not a result set: its last row sets the
//     variables/parameters of those names, which later statements see and which are returned as output parameters.
//     "@RETURN_VALUE" sets a procedure's return status (default 0). E.g. SELECT last_insert_rowid() AS [@newId];
//   * T-SQL SET statements run up to ';' or the end of the line: SET NOCOUNT ON|OFF and SET FMTONLY ON|OFF are honoured,
//     SET @x = <expr> is SELECT <expr> AS [@x], any other SET (ANSI_NULLS, ARITHABORT, ...) is ignored.
//   * Functions added to SQLite: newid(), getdate(), getutcdate(), scope_identity(), len(); @@TRANCOUNT, @@IDENTITY,
//     @@ROWCOUNT and @@VERSION are rewritten to SQLite expressions.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace Veldabex.Stubs.SqlServer;

/// <summary>What one statement produced: a result set (Names set) or a row count (Count null when not counted).</summary>
sealed record StatementResult(string[] Names, string[] DeclTypes, List<object[]> Rows, long? Count)
{
    public bool IsQuery => Names != null;
}

/// <summary>Options that SET changes while a batch or procedure runs.</summary>
sealed class Scope
{
    public bool NoCount, FmtOnly;
}

/// <summary>The database shared by all connections: a SQLite file built from db/ at start.</summary>
sealed class Database
{
    readonly string connectionString;
    readonly Dictionary<string, string> procedures = new(StringComparer.OrdinalIgnoreCase);

    public Database(string dbDir, string dataFile, IEnumerable<string> initFiles)
    {
        foreach (var suffix in new[] { "", "-wal", "-shm", "-journal" }) File.Delete(dataFile + suffix);
        connectionString = new SqliteConnectionStringBuilder { DataSource = dataFile, Pooling = false }.ToString();
        using var conn = new SqliteConnection(connectionString);
        conn.Open();
        Run(conn, "PRAGMA journal_mode=WAL;");
        foreach (var file in new[] { Path.Combine(dbDir, "schema.sql") }.Concat(initFiles))
        {
            try { Run(conn, SqlSession.DdlTypeNames(File.ReadAllText(file))); }
            catch (SqliteException e) { throw new InvalidOperationException($"{file}: {e.Message}", e); }
        }
        var procDir = Path.Combine(dbDir, "procedures");
        if (Directory.Exists(procDir))
            foreach (var file in Directory.GetFiles(procDir, "*.sql"))
                procedures[Path.GetFileNameWithoutExtension(file)] = File.ReadAllText(file);
    }

    public int ProcedureCount => procedures.Count;

    static void Run(SqliteConnection conn, string sql)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    /// <summary>The SQL of a stored procedure; "dbo.sp_X", "[dbo].[sp_X]" and "sp_X" all name db/procedures/sp_X.sql.</summary>
    public string Procedure(string name)
    {
        var key = name.Split('.')[^1].Trim().Trim('[', ']', '"').Split(';')[0];
        return procedures.TryGetValue(key, out var sql) ? sql
            : throw new SqlErrorException(2812, $"Could not find stored procedure '{name}'.");
    }

    public SqlSession Open() => new(connectionString);
}

/// <summary>One SQLite connection, used by one TDS connection.</summary>
sealed class SqlSession : IDisposable
{
    readonly SqliteConnection conn;
    readonly sqlite3 db;
    public bool NoCount; // SET NOCOUNT of the connection (batch level)

    public SqlSession(string connectionString)
    {
        conn = new SqliteConnection(connectionString);
        conn.Open();
        db = conn.Handle;
        raw.sqlite3_busy_timeout(db, 10000);
        Exec("PRAGMA foreign_keys=ON;");
        conn.CreateFunction("newid", () => Guid.NewGuid().ToString("D"));
        conn.CreateFunction("getdate", () => DateTime.Now.ToString(TdsTypes.DateTimeFormat));
        conn.CreateFunction("getutcdate", () => DateTime.UtcNow.ToString(TdsTypes.DateTimeFormat));
        conn.CreateFunction("scope_identity", () => raw.sqlite3_last_insert_rowid(db));
        conn.CreateFunction("trancount", () => raw.sqlite3_get_autocommit(db) == 0 ? 1L : 0L);
        conn.CreateFunction("len", (string s) => s == null ? (long?)null : s.TrimEnd(' ').Length, isDeterministic: true);
    }

    public void Dispose() => conn.Dispose();

    public bool InTransaction => raw.sqlite3_get_autocommit(db) == 0;

    /// <summary>Runs SQL that returns nothing (transaction control).</summary>
    public void Exec(string sql)
    {
        if (raw.sqlite3_exec(db, sql) != raw.SQLITE_OK) throw Error();
    }

    static readonly Regex Trivia = new(@"\A(?:\s+|;|--[^\n]*(?:\n|\z)|/\*.*?\*/)*", RegexOptions.Singleline);
    static readonly Regex SetStatement = new(@"\ASET\s+([^;\r\n]*)", RegexOptions.IgnoreCase);
    static readonly Regex SetVariable = new(@"\A(@\w+)\s*=\s*(.+)\z", RegexOptions.Singleline);
    static readonly Regex SetOption = new(@"\A(NOCOUNT|FMTONLY)\s+(ON|OFF)\s*\z", RegexOptions.IgnoreCase);
    static readonly Regex TrailingSet = new(@"\s(SET\s+\w+\s+(ON|OFF)\s*;?\s*)\z", RegexOptions.IgnoreCase);
    static readonly Regex Dml = new(@"\A(INSERT|UPDATE|DELETE|REPLACE|WITH)\b", RegexOptions.IgnoreCase);
    static readonly Regex Ddl = new(@"\A(CREATE|ALTER)\b", RegexOptions.IgnoreCase);
    static readonly Regex Global = new(@"@@(TRANCOUNT|IDENTITY|ROWCOUNT|VERSION)\b", RegexOptions.IgnoreCase);
    static readonly Regex MaxLength = new(@"\(\s*max\s*\)", RegexOptions.IgnoreCase);

    // T-SQL that the SCORM run-time (src/Scorm/ScormData.cs, ScormValue.cs) sends in its own statements:
    //   "CREATE TABLE [dbo].[tblSCORMSessions] (...) ON [PRIMARY]": the filegroup clause is dropped;
    //   "delete tblScormSessions where SessionID=@SessionID": DELETE without FROM becomes DELETE FROM.
    static readonly Regex OnFileGroup = new(@"\)\s*ON\s+\[PRIMARY\]", RegexOptions.IgnoreCase);
    static readonly Regex DeleteWithoutFrom = new(@"\ADELETE\s+(?!FROM\b)(?=[\w\[])", RegexOptions.IgnoreCase);

    /// <summary>The statement at the start of <paramref name="sql"/> in the form SQLite takes, for the T-SQL forms the SCORM run-time sends.</summary>
    static string ScormStatements(string sql)
    {
        if (Ddl.IsMatch(sql)) sql = OnFileGroup.Replace(sql, ")", 1);
        return DeleteWithoutFrom.Replace(sql, "DELETE FROM ", 1);
    }

    /// <summary>SQLite takes no "(max)" in a type name: nvarchar(max) and varbinary(max) are declared as nvarchar(-1), varbinary(-1).</summary>
    public static string DdlTypeNames(string sql) => MaxLength.Replace(sql, "(-1)");

    /// <summary>Runs the statements of <paramref name="sql"/> one by one; <paramref name="vars"/> holds the parameters
    /// (names with '@', case-insensitive) and receives assignments; each statement's result goes to <paramref name="onResult"/>.</summary>
    public void Execute(string sql, Dictionary<string, object> vars, Scope scope, Action<StatementResult> onResult)
    {
        // SqlClient appends " SET FMTONLY OFF;" to a statement without a ';' (CommandBehavior.SchemaOnly)
        string rest = TrailingSet.Match(sql) is { Success: true } trailer ? sql[..trailer.Index] + ";" + trailer.Groups[1].Value : sql;
        while ((rest = rest[Trivia.Match(rest).Length..]).Length > 0)
        {
            var set = SetStatement.Match(rest);
            if (set.Success)
            {
                rest = rest[set.Length..];
                string body = set.Groups[1].Value.Trim();
                if (SetVariable.Match(body) is { Success: true } v)
                    Execute($"SELECT {v.Groups[2].Value} AS [{v.Groups[1].Value}]", vars, scope, onResult);
                else if (SetOption.Match(body) is { Success: true } o)
                {
                    bool on = o.Groups[2].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
                    if (o.Groups[1].Value.Equals("NOCOUNT", StringComparison.OrdinalIgnoreCase)) scope.NoCount = on; else scope.FmtOnly = on;
                }
                continue;
            }
            if (Ddl.IsMatch(rest)) rest = DdlTypeNames(rest);
            rest = ScormStatements(rest);
            if (rest.Contains("@@")) rest = Global.Replace(rest, m => m.Groups[1].Value.ToUpperInvariant() switch
            {
                "TRANCOUNT" => "trancount()",
                "IDENTITY" => "last_insert_rowid()",
                "ROWCOUNT" => "changes()",
                _ => "('Microsoft SQL Server stand-in on SQLite ' || sqlite_version())",
            });
            if (raw.sqlite3_prepare_v2(db, rest, out var stmt, out var tail) != raw.SQLITE_OK) { stmt?.Dispose(); throw Error(); }
            using (stmt)
            {
                bool isDml = Dml.IsMatch(rest);
                rest = tail ?? "";
                if (stmt.IsInvalid) continue;
                Run(stmt, isDml, vars, scope, onResult);
            }
        }
    }

    void Run(sqlite3_stmt stmt, bool isDml, Dictionary<string, object> vars, Scope scope, Action<StatementResult> onResult)
    {
        for (int i = 1, n = raw.sqlite3_bind_parameter_count(stmt); i <= n; i++)
        {
            var name = raw.sqlite3_bind_parameter_name(stmt, i).utf8_to_string();
            object value = null;
            if (name != null) vars.TryGetValue("@" + name[1..], out value);
            int rc = value switch
            {
                long l => raw.sqlite3_bind_int64(stmt, i, l),
                double d => raw.sqlite3_bind_double(stmt, i, d),
                string s => raw.sqlite3_bind_text(stmt, i, s),
                byte[] b => raw.sqlite3_bind_blob(stmt, i, b),
                _ => raw.sqlite3_bind_null(stmt, i),
            };
            if (rc != raw.SQLITE_OK) throw Error();
        }
        int cols = raw.sqlite3_column_count(stmt);
        if (scope.FmtOnly && cols == 0) return;
        var rows = new List<object[]>();
        if (!scope.FmtOnly)
        {
            int rc;
            while ((rc = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
            {
                var row = new object[cols];
                for (int c = 0; c < cols; c++)
                    row[c] = raw.sqlite3_column_type(stmt, c) switch
                    {
                        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(stmt, c),
                        raw.SQLITE_FLOAT => raw.sqlite3_column_double(stmt, c),
                        raw.SQLITE_TEXT => raw.sqlite3_column_text(stmt, c).utf8_to_string(),
                        raw.SQLITE_BLOB => raw.sqlite3_column_blob(stmt, c).ToArray(),
                        _ => null,
                    };
                rows.Add(row);
            }
            if (rc != raw.SQLITE_DONE) throw Error();
        }
        if (cols == 0)
        {
            bool counted = isDml && raw.sqlite3_stmt_readonly(stmt) == 0 && !scope.NoCount;
            onResult(new StatementResult(null, null, null, counted ? raw.sqlite3_changes(db) : null));
            return;
        }
        var names = Enumerable.Range(0, cols).Select(c => raw.sqlite3_column_name(stmt, c).utf8_to_string() ?? "").ToArray();
        if (names.All(n => n.StartsWith('@')))
        {
            if (rows.Count > 0)
                for (int c = 0; c < cols; c++) vars[names[c]] = rows[^1][c];
            return;
        }
        var declTypes = Enumerable.Range(0, cols).Select(c => raw.sqlite3_column_decltype(stmt, c).utf8_to_string()).ToArray();
        onResult(new StatementResult(names, declTypes, rows, scope.NoCount ? null : rows.Count));
    }

    /// <summary>The current SQLite error as a SQL Server error, with the number SQL Server would use where there is one.</summary>
    SqlErrorException Error()
    {
        int code = raw.sqlite3_extended_errcode(db);
        string message = raw.sqlite3_errmsg(db).utf8_to_string();
        int number = code switch
        {
            1555 => 2627, // SQLITE_CONSTRAINT_PRIMARYKEY: Violation of PRIMARY KEY constraint
            2067 => 2601, // SQLITE_CONSTRAINT_UNIQUE: Cannot insert duplicate key row
            1299 => 515,  // SQLITE_CONSTRAINT_NOTNULL: Cannot insert the value NULL
            787 or 275 => 547, // FOREIGN KEY / CHECK constraint conflict
            5 or 6 or 261 or 262 or 517 => 1222, // BUSY / LOCKED: lock request time out
            _ when message.StartsWith("no such table") => 208,
            _ when message.StartsWith("no such column") => 207,
            _ when message.StartsWith("no such function") => 195,
            _ when message.Contains("syntax error") || message.StartsWith("incomplete input") => 102,
            _ => 50000,
        };
        return new SqlErrorException(number, message);
    }
}
