// Stand-in for Microsoft SQL Server (TDS 7.x) that hands the statements to SQLite.
// Usage: dotnet SqlServer.dll --port 14330 [--db db/] [--data file.sqlite] [--init seed.sql]... [--verbose]
//   --db       folder with schema.sql and procedures/*.sql (default: db)
//   --data     SQLite file to use; it is deleted and rebuilt from the schema at every start (default: a temp file,
//              removed at exit)
//   --init     SQL file run after schema.sql (seed data); may be repeated
//   --verbose  log logins, batches, RPC calls and errors to stderr
// Connect with e.g. "Data Source=127.0.0.1,14330;Initial Catalog=veldabex;User ID=sa;Password=x;Pooling=false".
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Veldabex.Stubs.SqlServer;

static class Program
{
    static int Main(string[] args)
    {
        int port = 14330;
        string dbDir = "db", dataFile = null;
        bool verbose = false;
        var initFiles = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{args[i]} needs a value");
            switch (args[i])
            {
                case "--port": port = int.Parse(Next()); break;
                case "--db": dbDir = Next(); break;
                case "--data": dataFile = Next(); break;
                case "--init": initFiles.Add(Next()); break;
                case "--verbose": verbose = true; break;
                default:
                    Console.Error.WriteLine($"unknown argument {args[i]}\nusage: SqlServer --port N [--db DIR] [--data FILE] [--init FILE]... [--verbose]");
                    return 2;
            }
        }

        bool tempFile = dataFile == null;
        dataFile ??= Path.Combine(Path.GetTempPath(), $"veldabex-sqlserver-{Environment.ProcessId}.sqlite");
        Database database;
        try { database = new Database(dbDir, dataFile, initFiles); }
        catch (Exception e) when (e is IOException or InvalidOperationException or UnauthorizedAccessException)
        {
            Console.Error.WriteLine($"cannot build the database from {dbDir}: {e.Message}");
            return 1;
        }
        void Cleanup()
        {
            if (tempFile)
                foreach (var suffix in new[] { "", "-wal", "-shm" }) try { File.Delete(dataFile + suffix); } catch (IOException) { }
        }
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Cleanup();
        var signals = new[] { PosixSignal.SIGINT, PosixSignal.SIGTERM }
            .Select(signal => PosixSignalRegistration.Create(signal, _ => { Cleanup(); Environment.Exit(0); })).ToList();

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port} (database {dataFile}, {database.ProcedureCount} procedures)");
        Action<string> log = verbose ? m => Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {m}") : _ => { };
        int spid = 50;
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            var session = new Session(client, database, Interlocked.Increment(ref spid), log);
            new Thread(session.Run) { IsBackground = true, Name = $"spid {spid}" }.Start();
            GC.KeepAlive(signals);
        }
    }
}
