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
//   * DECLARE @x <type> [= <expr>] declares a variable (NULL, or the value of <expr>).
//   * A batch that is only a procedure's name ("sp_X", "dbo.sp_X") calls that procedure, as EXEC sp_X would.
//   * DELETE alias FROM table alias JOIN ... WHERE ... deletes the rows of the table that the joins and conditions select.
//   * IF <condition> BEGIN ... END [ELSE BEGIN ... END] and EXEC sp_X <arguments> (the T-SQL of the status deletion's entry
//     actions): the branch the condition chooses runs; the procedure runs with its parameters in the order its first line names them.
//   * EXEC (@x) runs the SQL text held in the variable @x (dynamic SQL a procedure builds, e.g. from table names it is
//     given or rule queries stored in a table), translated as the callers' SQL is, with the same variables.
//   * Functions added to SQLite (also for schema and seed scripts): newid(), getdate(), getutcdate(), scope_identity(),
//     len(), dateadd(), datediff(), and like() that reads LIKE patterns as SQL Server does ([_], [a-z], [^a]);
//     @@TRANCOUNT, @@IDENTITY, @@ROWCOUNT and @@VERSION are rewritten to SQLite expressions.
//   * T-SQL the callers send is translated before SQLite sees it (outside string literals): the schema prefixes dbo. and
//     [dbo]., N'...' strings, ISNULL(a, b), SELECT [DISTINCT] TOP n / TOP (n) (a LIMIT at the end of that SELECT),
//     DATEADD/DATEDIFF(part, ...) and CONVERT(type, ...) (the date part and the type become a string argument);
//     ISNUMERIC(x), CONVERT(INT | NVARCHAR(n) | DATETIME, x[, style]) and FORMAT(date, N'yyyy-MM-dd...') are functions.
//   * Table-valued parameters: the rows of a parameter @x of the user-defined table type typeX go into a temp table with
//     the columns of the table typeX that db/schema.sql declares; a statement reads them as FROM @x / JOIN @x (a parameter
//     the call leaves out reads as no rows). One sent without its type name (a DataTable in a plain SqlParameter) has the
//     type the procedure's header comment names after it ("@x typeIntList"), as SQL Server takes it from the declaration.
//   * Functions: db/procedures/fn_X.sql, first line "-- fn_X(@a, @b): ..." naming the parameters in call order, then one
//     SELECT. fn_X(args) in a statement is replaced by that SELECT in parentheses, with the arguments for the
//     parameters: a scalar subquery in an expression, the function's rows after FROM. Called as a procedure, a function
//     returns its first value as the return status.
//   * A computed result column has no declared type; CAST(expr AS type) AS name gives the column name that type,
//     GETDATE() and GETUTCDATE() are datetime.
using System.Globalization;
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
        SqlSession.AddFunctions(conn); // a seed gets the functions of statements sent over TDS (a column's DEFAULT (getdate()))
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

    static readonly Regex FunctionHeader = new(@"\A\s*--\s*\w+\s*\(([^)]*)\)");
    static readonly Regex ParameterName = new(@"@\w+");
    static readonly Regex LeadingComments = new(@"\A(?:\s+|--[^\n]*(?:\n|\z))*");

    /// <summary>The parameter names (in call order) and the SELECT of the function fn_X, or null if there is none.</summary>
    public (string[] Parameters, string Select)? Function(string name)
    {
        if (!procedures.TryGetValue(name, out var sql) || !name.StartsWith("fn_", StringComparison.OrdinalIgnoreCase)) return null;
        var header = FunctionHeader.Match(sql);
        var parameters = header.Success ? ParameterName.Matches(header.Groups[1].Value).Select(m => m.Value).ToArray() : [];
        return (parameters, sql[LeadingComments.Match(sql).Length..].Trim().TrimEnd(';'));
    }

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
        if (Function(key) is { } function) return $"SELECT ({function.Select}) AS [@RETURN_VALUE];";
        return procedures.TryGetValue(key, out var sql) ? sql
            : throw new SqlErrorException(2812, $"Could not find stored procedure '{name}'.");
    }

    public SqlSession Open() => new(connectionString, this);
}

/// <summary>One SQLite connection, used by one TDS connection.</summary>
sealed class SqlSession : IDisposable
{
    readonly SqliteConnection conn;
    readonly sqlite3 db;
    readonly Database database;
    readonly HashSet<string> tables = new(StringComparer.OrdinalIgnoreCase); // the temp tables of table-valued parameters
    public bool NoCount; // SET NOCOUNT of the connection (batch level)

    public SqlSession(string connectionString, Database database)
    {
        this.database = database;
        conn = new SqliteConnection(connectionString);
        conn.Open();
        db = conn.Handle;
        // A lock held by another connection makes a statement fail after 10 s, as error 1222 (see
        // Error). SQL Server by default waits with no time limit.
        raw.sqlite3_busy_timeout(db, 10000);
        Exec("PRAGMA foreign_keys=ON;");
        AddFunctions(conn);
    }

    /// <summary>Adds the T-SQL functions that statements call (see the top of this file) to a SQLite connection.</summary>
    public static void AddFunctions(SqliteConnection conn)
    {
        var db = conn.Handle;
        // Gives lower-case GUID text, where SQL Server shows a uniqueidentifier in upper case.
        conn.CreateFunction("newid", () => Guid.NewGuid().ToString("D"));
        conn.CreateFunction("getdate", () => DateTime.Now.ToString(TdsTypes.DateTimeFormat));
        conn.CreateFunction("getutcdate", () => DateTime.UtcNow.ToString(TdsTypes.DateTimeFormat));
        // Gives the connection's last inserted rowid, including inserts made by triggers, and 0
        // when nothing was inserted. SQL Server's SCOPE_IDENTITY keeps to the current scope and
        // gives NULL in that case.
        conn.CreateFunction("scope_identity", () => raw.sqlite3_last_insert_rowid(db));
        // Gives only 0 or 1, where SQL Server's @@TRANCOUNT counts nested BEGIN TRANSACTIONs.
        conn.CreateFunction("trancount", () => raw.sqlite3_get_autocommit(db) == 0 ? 1L : 0L);
        conn.CreateFunction("len", (string s) => s == null ? (long?)null : s.TrimEnd(' ').Length, isDeterministic: true);
        conn.CreateFunction("dateadd", (string part, long? n, string date) =>
            n == null || ParseDate(date) is not { } d ? null : DateAdd(part, n.Value, d).ToString(TdsTypes.DateTimeFormat), isDeterministic: true);
        // DATEDIFF counts the boundaries of the date part crossed between the two dates, as SQL Server does
        conn.CreateFunction("datediff", (string part, string from, string to) => ParseDate(from) is not { } a || ParseDate(to) is not { } b ? (long?)null
            : DatePart(part) switch
            {
                "year" => b.Year - a.Year,
                "quarter" => (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3,
                "month" => (b.Year - a.Year) * 12 + b.Month - a.Month,
                "week" => (long)((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7), // weeks start on Sunday
                "hour" => (long)(Truncate(b, TimeSpan.TicksPerHour) - Truncate(a, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour,
                "minute" => (long)(Truncate(b, TimeSpan.TicksPerMinute) - Truncate(a, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute,
                "second" => (long)(Truncate(b, TimeSpan.TicksPerSecond) - Truncate(a, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond,
                "millisecond" => (long)(b - a).TotalMilliseconds,
                _ => (long)(b.Date - a.Date).TotalDays,
            }, isDeterministic: true);
        // LIKE as SQL Server reads it: % and _, and the bracket classes [abc], [a-z], [^a] (the library escapes _ as [_])
        conn.CreateFunction("like", (string pattern, string value) => pattern == null || value == null ? (bool?)null
            : Regex.IsMatch(value, LikeRegex(pattern), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant), isDeterministic: true);
        // what the target group rules' conditions on custom attributes send (UserCondition.FieldTypeCastQuery)
        conn.CreateFunction("isnumeric", (object value) => value is long or double
            || value is string s && double.TryParse(s.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _) ? 1L : 0L, isDeterministic: true);
        conn.CreateFunction("convert", (string type, object value) => ConvertTo(type, value, null), isDeterministic: true);
        conn.CreateFunction("convert", (string type, object value, long? style) => ConvertTo(type, value, style), isDeterministic: true);
        conn.CreateFunction("format", (string date, string format) => ParseDate(date)?.ToString(format, CultureInfo.InvariantCulture), isDeterministic: true);
    }

    // the date styles of CONVERT(DATETIME, text, style) (dd.mm.yyyy, ...; other styles and none: ISO and invariant text)
    static readonly Dictionary<long, string> DateStyles = new()
    {
        [101] = "M/d/yyyy", [103] = "d/M/yyyy", [104] = "d.M.yyyy", [105] = "d-M-yyyy", [110] = "M-d-yyyy", [111] = "yyyy/M/d", [112] = "yyyyMMdd",
    };

    /// <summary>CONVERT(type, value[, style]) to an integer, a text (of the length given) or a date; as SQL Server, text
    /// that is no such value is an error, and an empty text is 0 or 1900-01-01.</summary>
    static object ConvertTo(string type, object value, long? style)
    {
        string text = Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim();
        var name = Regex.Match(type, @"^(\w+)(?:\((\d+)\))?");
        switch (name.Groups[1].Value.ToLowerInvariant())
        {
            case "int" or "bigint" or "smallint" or "tinyint" when value != null:
                if (value is double d) return (long)Math.Truncate(d);
                if (text.Length == 0) return 0L;
                // No range check: a number too big for the type named is returned as it is, where
                // SQL Server raises an overflow error.
                return long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long n) ? n
                    : throw new SqlErrorException(245, $"Conversion failed when converting the nvarchar value '{text}' to data type {type}.");
            case "datetime" or "date" or "smalldatetime" or "datetime2" when value != null:
                DateTime? date = text.Length == 0 ? new DateTime(1900, 1, 1) : style is { } st && DateStyles.TryGetValue(st, out var format)
                    ? DateTime.TryParseExact(text, new[] { format, format + " H:m", format + " H:m:s" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var exact) ? exact : null
                    : ParseDate(text);
                return date?.ToString(TdsTypes.DateTimeFormat)
                    ?? throw new SqlErrorException(241, "Conversion failed when converting date and/or time from character string.");
            case "nvarchar" or "varchar" or "nchar" or "char":
                // Without a length the text is kept whole. SQL Server's CONVERT to nvarchar or
                // varchar without a length cuts it to 30 characters.
                return name.Groups[2].Success && text?.Length > int.Parse(name.Groups[2].Value) ? text[..int.Parse(name.Groups[2].Value)] : text;
            default:
                return value;
        }
    }

    /// <summary>The regular expression of a T-SQL LIKE pattern.</summary>
    static string LikeRegex(string pattern)
    {
        var regex = new System.Text.StringBuilder("^");
        for (int i = 0; i < pattern.Length; i++)
        {
            int end = pattern[i] == '[' ? pattern.IndexOf(']', i + 2) : -1;
            if (end > 0)
            {
                string body = pattern[(i + 1)..end];
                bool negated = body[0] == '^' && body.Length > 1; // [^a] excludes a; [^] is the ^ itself
                regex.Append(negated ? "[^" : "[").Append(Regex.Replace(negated ? body[1..] : body, @"[\\\[\]^]", @"\$0")).Append(']');
                i = end;
            }
            else regex.Append(pattern[i] switch { '%' => ".*", '_' => ".", var c => Regex.Escape(c.ToString()) });
        }
        return regex.Append('$').ToString();
    }

    /// <summary>
    /// DatePart reads an unknown date part name as day, where SQL Server rejects it with an error.
    /// </summary>
    static DateTime DateAdd(string part, long n, DateTime d) => DatePart(part) switch
    {
        "year" => d.AddYears((int)n),
        "quarter" => d.AddMonths(3 * (int)n),
        "month" => d.AddMonths((int)n),
        "week" => d.AddDays(7 * n),
        "hour" => d.AddHours(n),
        "minute" => d.AddMinutes(n),
        "second" => d.AddSeconds(n),
        "millisecond" => d.AddMilliseconds(n),
        _ => d.AddDays(n),
    };

    static long Truncate(DateTime d, long unit) => d.Ticks - d.Ticks % unit;

    static DateTime? ParseDate(string text) =>
        DateTime.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d) ? d : null;

    /// <summary>The date part of DATEADD/DATEDIFF by its name or abbreviation.</summary>
    static string DatePart(string part) => part?.ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => "year",
        "quarter" or "qq" or "q" => "quarter",
        "month" or "mm" or "m" => "month",
        "week" or "wk" or "ww" => "week",
        "hour" or "hh" => "hour",
        "minute" or "mi" or "n" => "minute",
        "second" or "ss" or "s" => "second",
        "millisecond" or "ms" => "millisecond",
        _ => "day", // day, dd, d, dayofyear, dy, y, weekday, dw
    };

    public void Dispose() => conn.Dispose();

    public bool InTransaction => raw.sqlite3_get_autocommit(db) == 0;

    /// <summary>Runs SQL that returns nothing (transaction control).</summary>
    public void Exec(string sql)
    {
        if (raw.sqlite3_exec(db, sql) != raw.SQLITE_OK) throw Error();
    }

    static readonly Regex Trivia = new(@"\A(?:\s+|;|--[^\n]*(?:\n|\z)|/\*.*?\*/)*", RegexOptions.Singleline);
    static readonly Regex ExecVariable = new(@"\AEXEC(?:UTE)?\s*\(\s*(@\w+)\s*\)", RegexOptions.IgnoreCase);
    static readonly Regex SetStatement = new(@"\ASET\s+([^;\r\n]*)", RegexOptions.IgnoreCase);
    static readonly Regex SetVariable = new(@"\A(@\w+)\s*=\s*(.+)\z", RegexOptions.Singleline);
    static readonly Regex SetOption = new(@"\A(NOCOUNT|FMTONLY)\s+(ON|OFF)\s*\z", RegexOptions.IgnoreCase);
    static readonly Regex TrailingSet = new(@"\s(SET\s+\w+\s+(ON|OFF)\s*;?\s*)\z", RegexOptions.IgnoreCase);
    // DECLARE @x <type> [= <expr>] (one variable, up to ';' or the end of the line), as BOTraining.Comparers.cs sends before
    // SET @x = ... and an UPDATE: the variable starts as NULL, or as <expr> (then it is SELECT <expr> AS [@x]).
    static readonly Regex DeclareStatement = new(@"\ADECLARE\s+(@\w+)\s+(?:AS\s+)?\w+(?:\s*\([^)]*\))?(?:\s*=\s*([^;\r\n]+))?[^\S\r\n]*;?", RegexOptions.IgnoreCase);
    static readonly Regex Dml = new(@"\A(INSERT|UPDATE|DELETE|REPLACE|WITH)\b", RegexOptions.IgnoreCase);
    static readonly Regex Ddl = new(@"\A(CREATE|ALTER)\b", RegexOptions.IgnoreCase);
    static readonly Regex Global = new(@"@@(TRANCOUNT|IDENTITY|ROWCOUNT|VERSION)\b", RegexOptions.IgnoreCase);
    static readonly Regex MaxLength = new(@"\(\s*max\s*\)", RegexOptions.IgnoreCase);

    // T-SQL that the SCORM run-time (src/Scorm/ScormData.cs, ScormValue.cs) sends in its own statements:
    //   "CREATE TABLE [dbo].[tblSCORMSessions] (...) ON [PRIMARY]": the filegroup clause is dropped;
    //   "delete tblScormSessions where SessionID=@SessionID": DELETE without FROM becomes DELETE FROM.
    static readonly Regex OnFileGroup = new(@"\)\s*ON\s+\[PRIMARY\]", RegexOptions.IgnoreCase);
    static readonly Regex DeleteWithoutFrom = new(@"\ADELETE\s+(?!FROM\b)(?=[\w\[])", RegexOptions.IgnoreCase);
    // "DELETE alias FROM table alias INNER JOIN ... WHERE ..." (the status deletion's theme actions): the rows of the
    // table that the joins and conditions select, up to ';' or the end of the text
    static readonly Regex DeleteJoin = new(@"\ADELETE\s+(\w+)\s+FROM\s+(\w+)\s+(?:AS\s+)?\1\b([^;]*)", RegexOptions.IgnoreCase);

    /// <summary>The statement at the start of <paramref name="sql"/> in the form SQLite takes, for the T-SQL forms the SCORM
    /// run-time and the status deletion send.</summary>
    static string ScormStatements(string sql)
    {
        if (Ddl.IsMatch(sql)) sql = OnFileGroup.Replace(sql, ")", 1);
        if (DeleteJoin.Match(sql) is { Success: true } join)
            return $"DELETE FROM {join.Groups[2].Value} WHERE rowid IN (SELECT {join.Groups[1].Value}.rowid FROM {join.Groups[2].Value} {join.Groups[1].Value}{join.Groups[3].Value})" + sql[join.Length..];
        return DeleteWithoutFrom.Replace(sql, "DELETE FROM ", 1);
    }

    /// <summary>SQLite takes no "(max)" in a type name: nvarchar(max) and varbinary(max) are declared as nvarchar(-1), varbinary(-1).</summary>
    public static string DdlTypeNames(string sql) => MaxLength.Replace(sql, "(-1)");

    // a batch that is only the name of a procedure calls it, as a first statement may without EXEC
    // (DbAccess.GetDataSetRows("sp_X") sends the name as SQL text)
    static readonly Regex BareProcedureCall = new(@"\A\s*((?:\[?dbo\]?\.)?\[?sp_\w+\]?)\s*;?\s*\z", RegexOptions.IgnoreCase);

    /// <summary>Runs the statements of <paramref name="sql"/> one by one; <paramref name="vars"/> holds the parameters
    /// (names with '@', case-insensitive) and receives assignments; each statement's result goes to <paramref name="onResult"/>.</summary>
    public void Execute(string sql, Dictionary<string, object> vars, Scope scope, Action<StatementResult> onResult)
    {
        try
        {
            foreach (var (name, table) in vars.Where(v => v.Value is TableValue).Select(v => (v.Key, (TableValue)v.Value)).ToList())
            {
                FillTable(name, table, sql);
                vars[name] = null;
            }
            Run(Translate(BareProcedureCall.Replace(sql, "EXEC $1")), vars, scope, onResult);
        }
        finally
        {
            foreach (var table in tables) Exec($"DROP TABLE IF EXISTS temp.\"{table}\";");
            tables.Clear();
        }
    }

    /// <summary>Puts the rows of a table-valued parameter into the temp table "@name", with the columns its type declares.
    /// A parameter sent without its type name (SQL Server takes it from the procedure's declaration) takes the type the
    /// procedure's header comment names after it ("-- sp_X @a, @name typeIntList, ...").</summary>
    void FillTable(string name, TableValue value, string sql)
    {
        string type = value.TypeName.Split('.')[^1].Trim('[', ']');
        string header = string.Join("\n", sql.Split('\n').TakeWhile(line => line.TrimStart().StartsWith("--")));
        if (type.Length == 0 && Regex.Match(header, Regex.Escape(name) + @"\s+(type\w+)\b", RegexOptions.IgnoreCase) is { Success: true } declared)
            type = declared.Groups[1].Value;
        var columns = new List<(string Name, string Type)>();
        using (var info = conn.CreateCommand())
        {
            info.CommandText = "SELECT name, type FROM pragma_table_info($type) ORDER BY cid";
            info.Parameters.AddWithValue("$type", type);
            using var reader = info.ExecuteReader();
            while (reader.Read()) columns.Add((reader.GetString(0), reader.GetString(1)));
        }
        if (columns.Count == 0) throw new SqlErrorException(2715, $"Column, parameter, or variable {name}: Cannot find data type {value.TypeName}.");
        string table = name.Replace("\"", "");
        tables.Add(table);
        // NOCASE folds only ASCII letters, so non-ASCII text compares case-sensitively here,
        // unlike SQL Server's case-insensitive collations.
        Exec($"DROP TABLE IF EXISTS temp.\"{table}\"; CREATE TEMP TABLE \"{table}\" ({string.Join(", ", columns.Select(c => $"\"{c.Name}\" {c.Type} COLLATE NOCASE"))});");
        using var insert = conn.CreateCommand();
        insert.CommandText = $"INSERT INTO temp.\"{table}\" VALUES ({string.Join(", ", columns.Select((c, i) => "$p" + i))})";
        foreach (var row in value.Rows)
        {
            insert.Parameters.Clear();
            for (int i = 0; i < columns.Count; i++) insert.Parameters.AddWithValue("$p" + i, i < row.Length && row[i] != null ? row[i] : DBNull.Value);
            insert.ExecuteNonQuery();
        }
    }

    static readonly Regex LiteralOrComment = new(@"--[^\n]*|N?'(?:[^']|'')*'", RegexOptions.IgnoreCase);
    static readonly Regex Masked = new(@"\u0001(\d+)\u0001");
    static readonly Regex SchemaPrefix = new(@"(?<![\w\]])\[?dbo\]?\.", RegexOptions.IgnoreCase);
    static readonly Regex IsNull = new(@"\bISNULL\s*\(", RegexOptions.IgnoreCase);
    // SQLite converts to a type it does not know as to a number (a GUID would become 0, a date its year): such a cast
    // keeps the text (TEXT affinity), and the type after TEXT still names the column's type
    static readonly Regex TextCast = new(@"\bAS\s+(uniqueidentifier|datetime2?|smalldatetime|datetimeoffset|date|time)\s*\)", RegexOptions.IgnoreCase);
    static readonly Regex DateFunction = new(@"\b(DATEADD|DATEDIFF)\s*\(\s*(\w+)\s*,", RegexOptions.IgnoreCase);
    static readonly Regex ConvertFunction = new(@"\bCONVERT\s*\(\s*(\w+(?:\s*\(\s*\d+\s*\))?)\s*,", RegexOptions.IgnoreCase);
    static readonly Regex Top = new(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*(?:\(\s*(\d+|@\w+)\s*\)|(\d+|@\w+))", RegexOptions.IgnoreCase);
    static readonly Regex FunctionCall = new(@"\[?\b(fn_\w+)\]?\s*\(", RegexOptions.IgnoreCase);
    static readonly Regex TableParameter = new(@"\b(FROM|JOIN)\s+(@\w+)", RegexOptions.IgnoreCase);

    /// <summary>Translates the T-SQL that callers send into SQLite (see the top of this file); string literals stay as they are.</summary>
    string Translate(string sql)
    {
        var literals = new List<string>();
        // line comments go first, so that an apostrophe in a comment starts no literal
        string text = LiteralOrComment.Replace(sql, m =>
        {
            if (m.Value.StartsWith("--")) return "";
            literals.Add(m.Value.TrimStart('N', 'n'));
            return $"\u0001{literals.Count - 1}\u0001";
        });
        text = SchemaPrefix.Replace(text, "");
        text = IsNull.Replace(text, "ifnull(");
        text = DateFunction.Replace(text, m => $"{m.Groups[1].Value.ToLowerInvariant()}('{m.Groups[2].Value}',");
        text = ConvertFunction.Replace(text, m => $"convert('{m.Groups[1].Value}',");
        for (int depth = 0; depth < 20 && InlineFunction(ref text); depth++) { }
        text = TextCast.Replace(text, "AS TEXT $1)"); // in the functions' SELECTs too
        for (Match top; (top = Top.Match(text)).Success;)
        {
            int end = EndOfSelect(text, top.Index + top.Length);
            string limit = top.Groups[2].Success ? top.Groups[2].Value : top.Groups[3].Value;
            text = text[..top.Index] + "SELECT" + top.Groups[1].Value + text[(top.Index + top.Length)..end] + " LIMIT " + limit + text[end..];
        }
        // a table-valued parameter the call leaves out is an empty table (SQL Server's default for it): read as no rows
        // with the columns of the table types (id, key, value, text)
        text = TableParameter.Replace(text, m => tables.Contains(m.Groups[2].Value) ? $"{m.Groups[1].Value} temp.\"{m.Groups[2].Value}\""
            : $"{m.Groups[1].Value} (SELECT NULL AS id, NULL AS \"key\", NULL AS \"value\", NULL AS text WHERE 0)");
        return Masked.Replace(text, m => literals[int.Parse(m.Groups[1].Value)]);
    }

    /// <summary>Where the SELECT that starts before <paramref name="from"/> ends: at the ')' that closes its parentheses,
    /// a ';' or the end of the text.</summary>
    static int EndOfSelect(string text, int from)
    {
        int depth = 0;
        for (int i = from; i < text.Length; i++)
        {
            if (text[i] == '(') depth++;
            else if (text[i] == ')' && --depth < 0) return i;
            else if (text[i] == ';' && depth == 0) return i;
        }
        return text.TrimEnd().Length;
    }

    /// <summary>Replaces the first call of a function of db/procedures by its SELECT; false when there is none.</summary>
    bool InlineFunction(ref string text)
    {
        foreach (Match call in FunctionCall.Matches(text))
        {
            if (database.Function(call.Groups[1].Value) is not { } function) continue;
            var args = new List<string>();
            int depth = 0, start = call.Index + call.Length, i = start;
            for (; i < text.Length; i++)
            {
                if (text[i] == '(') depth++;
                else if (text[i] == ')' && depth-- == 0) break;
                else if (text[i] == ',' && depth == 0) { args.Add(text[start..i]); start = i + 1; }
            }
            if (i >= text.Length) return false;
            if (text[start..i].Trim().Length > 0 || args.Count > 0) args.Add(text[start..i]);
            string select = ParameterName.Replace(function.Select, m =>
                Array.FindIndex(function.Parameters, p => p.Equals(m.Value, StringComparison.OrdinalIgnoreCase)) is var n and >= 0
                    ? n < args.Count ? (BareParameter.IsMatch(args[n]) ? args[n].Trim() : $"({args[n].Trim()})") : "NULL" : m.Value);
            text = text[..call.Index] + "(" + select + ")" + text[(i + 1)..];
            return true;
        }
        return false;
    }

    static readonly Regex ParameterName = new(@"(?<!@)@\w+");
    // an argument that is only a parameter stays bare, so that a table-valued parameter handed on to a function
    // (SELECT * FROM dbo.fn_X(@list, @id)) is read there as a table (FROM @list)
    static readonly Regex BareParameter = new(@"\A\s*@\w+\s*\z");

    // T-SQL that the status deletion sends in its entry actions (src/BizObjects/StatusDeletion/Items/*StatusActions.cs,
    // run by Deletion/Database/DbEntryActionExecutor.cs):
    //   IF <condition> BEGIN <statements> END [ELSE BEGIN <statements> END]: the condition is evaluated as
    //   SELECT CASE WHEN <condition> THEN 1 ELSE 0 END, then the statements of the branch it chooses run;
    //   EXEC sp_X <argument>, ...: the procedure of db/procedures runs, its parameters taken in the order its first line
    //   names them ("-- sp_X @a, @b: ..."; an argument "@p = <value>" names its parameter).
    static readonly Regex IfStatement = new(@"\AIF\s", RegexOptions.IgnoreCase);
    static readonly Regex ElseBegin = new(@"\A\s*ELSE\s+BEGIN\b", RegexOptions.IgnoreCase);
    static readonly Regex BlockWord = new(@"'(?:[^']|'')*'|--[^\n]*|\b(BEGIN|CASE|END)\b", RegexOptions.IgnoreCase);
    static readonly Regex ExecProcedure = new(@"\AEXEC(?:UTE)?\s+(\[?\w+\]?(?:\.\[?\w+\]?)?)[^\S\r\n]*([^;\r\n]*);?", RegexOptions.IgnoreCase);
    static readonly Regex ProcedureHeader = new(@"\A\s*--\s*[\w\.\[\]]+\s+([^:\n]*)");
    static readonly Regex NamedArgument = new(@"\A\s*(@\w+)\s*=\s*(.+)\z", RegexOptions.Singleline);

    /// <summary>Runs an IF or EXEC statement at the start of <paramref name="rest"/> and moves past it; false when it starts with neither.</summary>
    bool StatusDeletionStatement(ref string rest, Dictionary<string, object> vars, Scope scope, Action<StatementResult> onResult)
    {
        if (IfStatement.IsMatch(rest))
        {
            var begin = BlockWord.Match(rest, 2);
            while (begin.Success && !begin.Groups[1].Value.Equals("BEGIN", StringComparison.OrdinalIgnoreCase)) begin = begin.NextMatch();
            if (!begin.Success) throw new SqlErrorException(102, "Incorrect syntax: IF without BEGIN.");
            int thenStart = begin.Index + begin.Length, thenEnd = MatchingEnd(rest, thenStart), after = thenEnd + 3;
            string thenBody = rest[thenStart..thenEnd], elseBody = null;
            if (ElseBegin.Match(rest[after..]) is { Success: true } otherwise)
            {
                int elseStart = after + otherwise.Length, elseEnd = MatchingEnd(rest, elseStart);
                elseBody = rest[elseStart..elseEnd];
                after = elseEnd + 3;
            }
            Run($"SELECT CASE WHEN {rest[2..begin.Index]} THEN 1 ELSE 0 END AS [@__condition]", vars, scope, onResult);
            string chosen = vars["@__condition"] is 1L ? thenBody : elseBody;
            vars.Remove("@__condition");
            rest = rest[after..];
            if (chosen != null) Run(chosen, vars, scope, onResult);
            return true;
        }
        if (ExecProcedure.Match(rest) is { Success: true } exec)
        {
            rest = rest[exec.Length..];
            string text = database.Procedure(exec.Groups[1].Value);
            var parameters = ParameterName.Matches(ProcedureHeader.Match(text).Groups[1].Value).Select(m => m.Value).ToList();
            var arguments = new List<string>();
            int depth = 0, start = 0;
            string list = exec.Groups[2].Value;
            for (int i = 0; i <= list.Length; i++)
            {
                if (i == list.Length || (list[i] == ',' && depth == 0)) { if (list[start..i].Trim().Length > 0) arguments.Add(list[start..i]); start = i + 1; }
                else if (list[i] == '(') depth++;
                else if (list[i] == ')') depth--;
            }
            var names = arguments.Select((a, i) => NamedArgument.Match(a) is { Success: true } named ? named.Groups[1].Value : i < parameters.Count ? parameters[i] : null).ToList();
            var values = arguments.Select(a => NamedArgument.Match(a) is { Success: true } named ? named.Groups[2].Value : a).ToList();
            var inner = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (values.Count > 0)
            {
                Run("SELECT " + string.Join(", ", values.Select((v, i) => $"{v.Trim()} AS [@__argument{i}]")), vars, scope, onResult);
                for (int i = 0; i < values.Count; i++)
                {
                    if (names[i] != null) inner[names[i]] = vars["@__argument" + i];
                    vars.Remove("@__argument" + i);
                }
            }
            Run(Translate(text), inner, scope, onResult);
            return true;
        }
        return false;
    }

    /// <summary>The index of the END that closes the BEGIN before <paramref name="from"/> (BEGIN/CASE ... END nest).</summary>
    static int MatchingEnd(string text, int from)
    {
        int depth = 1;
        for (var word = BlockWord.Match(text, from); word.Success; word = word.NextMatch())
        {
            string keyword = word.Groups[1].Value.ToUpperInvariant();
            if (keyword is "BEGIN" or "CASE") depth++;
            else if (keyword == "END" && --depth == 0) return word.Index;
        }
        throw new SqlErrorException(102, "Incorrect syntax: BEGIN without END.");
    }

    void Run(string sql, Dictionary<string, object> vars, Scope scope, Action<StatementResult> onResult)
    {
        // SqlClient appends " SET FMTONLY OFF;" to a statement without a ';' (CommandBehavior.SchemaOnly)
        string rest = TrailingSet.Match(sql) is { Success: true } trailer ? sql[..trailer.Index] + ";" + trailer.Groups[1].Value : sql;
        while ((rest = rest[Trivia.Match(rest).Length..]).Length > 0)
        {
            // EXEC (@x): dynamic SQL, the text of the variable @x
            if (ExecVariable.Match(rest) is { Success: true } exec)
            {
                rest = rest[exec.Length..];
                if (vars.TryGetValue(exec.Groups[1].Value, out var dynamicSql) && dynamicSql is string text) Run(Translate(text), vars, scope, onResult);
                continue;
            }
            if (StatusDeletionStatement(ref rest, vars, scope, onResult)) continue;
            var set = SetStatement.Match(rest);
            if (set.Success)
            {
                rest = rest[set.Length..];
                string body = set.Groups[1].Value.Trim();
                if (SetVariable.Match(body) is { Success: true } v)
                    Run($"SELECT {v.Groups[2].Value} AS [{v.Groups[1].Value}]", vars, scope, onResult);
                else if (SetOption.Match(body) is { Success: true } o)
                {
                    bool on = o.Groups[2].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
                    if (o.Groups[1].Value.Equals("NOCOUNT", StringComparison.OrdinalIgnoreCase)) scope.NoCount = on; else scope.FmtOnly = on;
                }
                continue;
            }
            var declare = DeclareStatement.Match(rest);
            if (declare.Success)
            {
                rest = rest[declare.Length..];
                vars[declare.Groups[1].Value] = null;
                if (declare.Groups[2].Success)
                    Run($"SELECT {declare.Groups[2].Value.Trim()} AS [{declare.Groups[1].Value}]", vars, scope, onResult);
                continue;
            }
            if (Ddl.IsMatch(rest)) rest = DdlTypeNames(rest);
            rest = ScormStatements(rest);
            // @@ROWCOUNT becomes changes(), which counts only the rows changed by the last INSERT,
            // UPDATE or DELETE. SQL Server's @@ROWCOUNT also counts the rows a SELECT returned.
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
                string statement = rest[..(rest.Length - (tail ?? "").Length)];
                rest = tail ?? "";
                if (stmt.IsInvalid) continue;
                Step(stmt, statement, isDml, vars, scope, onResult);
            }
        }
    }

    void Step(sqlite3_stmt stmt, string statement, bool isDml, Dictionary<string, object> vars, Scope scope, Action<StatementResult> onResult)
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
        var casts = DeclTypesOfCasts(statement);
        var declTypes = Enumerable.Range(0, cols).Select(c => raw.sqlite3_column_decltype(stmt, c).utf8_to_string()
            ?? (casts.TryGetValue(names[c], out var cast) ? cast : null)).ToArray();
        onResult(new StatementResult(names, declTypes, rows, scope.NoCount ? null : rows.Count));
    }

    static readonly Regex CastStart = new(@"\bCAST\s*\(", RegexOptions.IgnoreCase);
    static readonly Regex CastType = new(@"\s+AS\s+([\w\s]+(?:\(\s*[\w-]+\s*(?:,\s*\d+\s*)?\))?)\s*\z", RegexOptions.IgnoreCase);
    static readonly Regex Now = new(@"\bGET(?:UTC)?DATE\s*\(\s*\)(?:\s+AS\s+[\[""]?(\w+)[\]""]?)?", RegexOptions.IgnoreCase);
    static readonly Regex Alias = new(@"\A\s*\)\s*(?:AS\s+)?[\[""]?(\w+)[\]""]?", RegexOptions.IgnoreCase);

    /// <summary>The result columns of a statement named after a CAST: CAST(expr AS type) AS name gives name that type.</summary>
    static Dictionary<string, string> DeclTypesOfCasts(string statement)
    {
        var types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (Match cast in CastStart.Matches(statement))
        {
            int depth = 0, i = cast.Index + cast.Length;
            for (; i < statement.Length && !(statement[i] == ')' && depth-- == 0); i++)
                if (statement[i] == '(') depth++;
            if (i >= statement.Length) break;
            var type = CastType.Match(statement[(cast.Index + cast.Length)..i]);
            var alias = Alias.Match(statement[i..]);
            if (type.Success && alias.Success) types[alias.Groups[1].Value] = Regex.Replace(type.Groups[1].Value.Trim(), @"\ATEXT\s+(?=\w)", "", RegexOptions.IgnoreCase);
        }
        // GETDATE() / GETUTCDATE() [AS name] are datetime (SQLite names a column without alias after its text)
        foreach (Match now in Now.Matches(statement)) types[now.Groups[1].Success ? now.Groups[1].Value : now.Value] = "datetime";
        return types;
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
