using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Veldabex.Tests
{
    /// <summary>
    /// Starts the sign-in stand-in (stubs/SignIn, a token endpoint over https) on a free port of this machine with the
    /// certificate that stubs/SignIn/trust-certificate.sh made and had this machine trust (.ci/run runs it), and stops it
    /// at the end. The MS Teams setting Features.MSTeams.AuthorityHost = <see cref="AuthorityHost"/> points the sign-in at it.
    /// </summary>
    public sealed class SignInStandIn : IDisposable
    {
        public const string ClientId = "veldabex-tests";
        public const string ClientSecret = "Geheim#2026";

        private readonly Process _process;

        /// <summary>The address of the sign-in (by name: Mono checks the certificate's name, not its IP address).</summary>
        public string AuthorityHost { get; }

        public SignInStandIn()
        {
            string root = SqlServerStandIn.RepositoryRoot();
            string certs = Path.Combine(root, "stubs", "SignIn", "certs");
            if (!File.Exists(Path.Combine(certs, "localhost.crt")))
            {
                throw new InvalidOperationException("The sign-in stand-in has no certificate: run stubs/SignIn/trust-certificate.sh (as .ci/run does).");
            }
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string server = Path.Combine(root, "stubs", "SignIn", "bin", "Debug", "net10.0", "SignIn.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet",
                $"\"{server}\" --port {port} --cert \"{Path.Combine(certs, "localhost.crt")}\" --key \"{Path.Combine(certs, "localhost.key")}\" --client {ClientId}={ClientSecret}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            _process.OutputDataReceived += (s, e) => { };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            AuthorityHost = $"https://localhost:{port}/";
            for (int i = 0; ; i++)
            {
                try
                {
                    using (var client = new TcpClient("127.0.0.1", port)) { break; }
                }
                catch (SocketException) when (i < 200 && !_process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
            }
            _process.WaitForExit(5000);
            _process.Dispose();
        }
    }
}
