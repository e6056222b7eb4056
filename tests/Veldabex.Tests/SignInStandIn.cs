using System;
using System.Diagnostics;
using System.IO;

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
            // Checked before the start, so a missing certificate fails with the script to run
            // instead of surfacing later from the server start.
            if (!File.Exists(Path.Combine(certs, "localhost.crt")))
            {
                throw new InvalidOperationException("The sign-in stand-in has no certificate: run stubs/SignIn/trust-certificate.sh (as .ci/run does).");
            }
            // The port is only free at this moment; another process can still take it before the
            // server binds it.
            int port = SqlServerStandIn.FreePort();
            _process = SqlServerStandIn.StartServer("SignIn",
                $"--port {port} --cert \"{Path.Combine(certs, "localhost.crt")}\" --key \"{Path.Combine(certs, "localhost.key")}\" --client {ClientId}={ClientSecret}", port);
            AuthorityHost = $"https://localhost:{port}/";
        }

        public void Dispose()
        {
            SqlServerStandIn.Stop(_process);
        }
    }
}
