using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Xml.Linq;

namespace Veldabex.Tests
{
    /// <summary>
    /// Starts the virtual class room stand-in (stubs/VirtualClassRoom: vitero and netucate) on a free port of this machine,
    /// with the registrar account and customer of <see cref="Registrar"/>, <see cref="Password"/>, <see cref="Customer"/>,
    /// and stops it at the end.
    /// </summary>
    public sealed class VirtualClassRoomStandIn : IDisposable
    {
        public const string Registrar = "veldabex-registrar";
        public const string Password = "Registrar#2026";
        public const string Customer = "7";

        private readonly Process _process;
        private readonly string _baseUrl;

        /// <summary>The address of vitero's web services (the setting VirtualClassRoom.APIUrl of a vitero mandator).</summary>
        public string ViteroUrl { get { return _baseUrl + "vitero/services"; } }

        /// <summary>The address of netucate's API (the setting VirtualClassRoom.APIUrl of a netucate mandator).</summary>
        public string NetucateUrl { get { return _baseUrl + "netucate/api"; } }

        public VirtualClassRoomStandIn()
        {
            int port = SqlServerStandIn.FreePort();
            _baseUrl = "http://127.0.0.1:" + port + "/";
            _process = SqlServerStandIn.StartServer("VirtualClassRoom",
                $"--port {port} --registrar {Registrar} --password {Password} --customer {Customer} --rooms 10:2,25:1", port);
        }

        /// <summary>All the stand-in keeps (its address /state), to read back what a job left there.</summary>
        public XElement State()
        {
            // Each call uses its own WebClient, which is disposed afterwards.
            using (var client = new WebClient())
            {
                return XElement.Parse(client.DownloadString(_baseUrl + "state"));
            }
        }

        /// <summary>The page a join or login link leads to (it names whom and what its code is for); null when the stand-in knows no such code.</summary>
        public string Open(string link)
        {
            try
            {
                using (var client = new WebClient())
                {
                    return client.DownloadString(link);
                }
            }
            catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        public void Dispose()
        {
            SqlServerStandIn.Stop(_process);
        }
    }
}
