using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Veldabex.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) on a free port of this machine with the schema of db/,
    /// and stops it at the end.
    /// </summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        private readonly Process _process;

        public string ConnectionString { get; }

        /// <param name="seedFile">a seed script the stand-in runs at its start (--init), or null</param>
        public SqlServerStandIn(string seedFile = null)
        {
            int port = FreePort();
            // --init is added only for a seed file. Paths are quoted so that spaces in the
            // repository path survive.
            _process = StartServer("SqlServer", $"--port {port} --db \"{Path.Combine(RepositoryRoot(), "db")}\"" + (seedFile == null ? "" : $" --init \"{seedFile}\""), port);
            // Enlist=false: a TransactionScope (training actions) spans several connections, which would need a distributed
            // transaction coordinator; Mono has none, so the connections do not join the scope's transaction
            ConnectionString = $"Server=127.0.0.1,{port};Database=veldabex;User ID=sa;Password=veldabex;Pooling=false;Enlist=false";
        }

        /// <summary>A port of this machine where nothing listens now.</summary>
        public static int FreePort()
        {
            // Port 0 lets the system pick the port. The probe is stopped before returning so that
            // the server can bind the port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Starts the stand-in stubs/<paramref name="project"/> (built as net10.0) with the arguments, and waits
        /// until it takes connections on <paramref name="port"/>.</summary>
        public static Process StartServer(string project, string arguments, int port)
        {
            // Nothing here builds the stub, so it must already be built in Debug for net10.0.
            string server = Path.Combine(RepositoryRoot(), "stubs", project, "bin", "Debug", "net10.0", project + ".dll");
            var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{server}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Both streams are redirected and read with empty handlers so the pipes are drained
            // and a full pipe buffer cannot block the server.
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Up to 201 tries with 100 ms between them, about 20 s. Once i reaches 200 or the
            // process has exited, the filter no longer matches and the SocketException propagates.
            for (int i = 0; ; i++)
            {
                try
                {
                    // One accepted connection is enough; it is closed at once.
                    using (var client = new TcpClient("127.0.0.1", port)) { break; }
                }
                catch (SocketException) when (i < 200 && !process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
            return process;
        }

        /// <summary>Stops a stand-in that <see cref="StartServer"/> started.</summary>
        public static void Stop(Process process)
        {
            // Kill is called only while the process runs, since Kill on an exited process can
            // throw.
            if (!process.HasExited)
            {
                process.Kill();
            }
            // Waits at most 5 s; the result is not checked, so the process is disposed even if it
            // has not ended.
            process.WaitForExit(5000);
            process.Dispose();
        }

        /// <summary>The folder of Veldabex.sln, above the tests' output folder.</summary>
        public static string RepositoryRoot()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // With no Veldabex.sln above, GetDirectoryName returns null at the root and
            // Path.Combine then throws.
            while (!File.Exists(Path.Combine(root, "Veldabex.sln")))
            {
                // BaseDirectory ends in a separator, and GetDirectoryName("a/b/") is "a/b".
                // Without the trim the first step would not climb.
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            return root;
        }

        /// <summary>Runs statements directly, to seed data or read it back.</summary>
        public object Scalar(string sql)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public void Execute(string sql)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            Stop(_process);
        }
    }
}
