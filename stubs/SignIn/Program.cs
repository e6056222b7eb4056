// Stand-in for Microsoft's sign-in (Azure AD, login.microsoftonline.com), which can't be reached from here.
// A token endpoint over https on 127.0.0.1 that answers the client-credentials request of Microsoft.Identity.Client
// (POST /{tenant}/oauth2/v2.0/token) with an access token for the requested scope. The token is a JWT (not signed)
// whose claims name the tenant ("tid") and the application ("appid"), as Azure AD's do; the Microsoft Graph stand-in
// (stubs/Microsoft.Graph) reads the tenant from it.
// Usage: dotnet SignIn.dll --port 44321 --cert localhost.crt --key localhost.key [--client ID=SECRET]... [--verbose]
//   --cert, --key  the server certificate and its private key (PEM); this machine must trust the certificate
//                  (see trust-certificate.sh)
//   --client       an application that may sign in (client id and secret); without any, every client id and
//                  secret is accepted
//   --verbose      log the requests to stderr
// Point the MS Teams settings at it: Features.MSTeams.AuthorityHost = https://localhost:44321/
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

namespace Veldabex.Stubs.SignIn;

/// <summary>
/// Accepts TCP connections on the loopback address and serves each one on its own background
/// thread. Each connection is wrapped in TLS with the certificate reloaded from PEM, and its
/// HTTP/1.1 requests are read one after another with HttpRequest.Read. Every request goes to the
/// single shared TokenEndpoint, and its answer is written back with a Content-Length header.
/// TokenEndpoint checks the path, method, grant type, client id, scope and secret in that order. It
/// returns the first failing check as an Azure AD style error, and otherwise a token response.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        int port = 44321;
        string certFile = null, keyFile = null;
        bool verbose = false;
        var clients = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < args.Length; i++)
        {
            string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{args[i]} needs a value");
            switch (args[i])
            {
                case "--port": port = int.Parse(Next()); break;
                case "--cert": certFile = Next(); break;
                case "--key": keyFile = Next(); break;
                case "--client":
                    var pair = Next().Split('=', 2);
                    clients[pair[0]] = pair.Length > 1 ? pair[1] : "";
                    break;
                case "--verbose": verbose = true; break;
                default:
                    Console.Error.WriteLine($"unknown argument {args[i]}\nusage: SignIn --port N --cert FILE --key FILE [--client ID=SECRET]... [--verbose]");
                    return 2;
            }
        }
        if (certFile == null || keyFile == null)
        {
            Console.Error.WriteLine("--cert and --key are needed (see stubs/SignIn/trust-certificate.sh)");
            return 2;
        }

        X509Certificate2 certificate;
        try
        {
            // a certificate from PEM files has an ephemeral key, which SslStream can't use on every platform: reload it as PKCS#12
            using var pem = X509Certificate2.CreateFromPemFile(certFile, keyFile);
            certificate = X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
        }
        catch (Exception e) when (e is IOException or System.Security.Cryptography.CryptographicException)
        {
            Console.Error.WriteLine($"cannot load the certificate {certFile}: {e.Message}");
            return 1;
        }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"sign-in stand-in listening on https://localhost:{port}/ ({(clients.Count == 0 ? "any client" : clients.Count + " clients")})");
        Action<string> log = verbose ? m => Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {m}") : _ => { };
        var endpoint = new TokenEndpoint(clients, log);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => Serve(client, certificate, endpoint, log)) { IsBackground = true }.Start();
        }
    }

    /// <summary>One connection: TLS, then HTTP/1.1 requests until the client closes it.</summary>
    static void Serve(TcpClient client, X509Certificate2 certificate, TokenEndpoint endpoint, Action<string> log)
    {
        using (client)
        {
            try
            {
                using var tls = new SslStream(client.GetStream(), false);
                tls.AuthenticateAsServer(certificate, false, false);
                var request = HttpRequest.Read(tls);
                while (request != null)
                {
                    var (status, body) = endpoint.Answer(request);
                    log($"{request.Method} {request.Path} -> {status}");
                    var bytes = Encoding.UTF8.GetBytes(body);
                    var head = $"HTTP/1.1 {status} {(status == 200 ? "OK" : status == 404 ? "Not Found" : status == 405 ? "Method Not Allowed" : status == 401 ? "Unauthorized" : "Bad Request")}\r\n" +
                        "Content-Type: application/json; charset=utf-8\r\n" +
                        "Cache-Control: no-store, no-cache\r\n" +
                        $"Content-Length: {bytes.Length}\r\n\r\n";
                    tls.Write(Encoding.ASCII.GetBytes(head));
                    tls.Write(bytes);
                    tls.Flush();
                    request = HttpRequest.Read(tls);
                }
            }
            catch (Exception e) when (e is IOException or System.Security.Authentication.AuthenticationException or InvalidDataException)
            {
                log($"connection ended: {e.Message}");
            }
        }
    }
}

/// <summary>An HTTP/1.1 request: its method, path, headers and form body.</summary>
sealed class HttpRequest
{
    public string Method { get; private init; }
    public string Path { get; private init; }
    public Dictionary<string, string> Headers { get; } = new(StringComparer.OrdinalIgnoreCase);
    public string Body { get; private set; }

    /// <summary>The next request of the connection, or null when the client closed it.</summary>
    public static HttpRequest Read(Stream stream)
    {
        string requestLine = ReadLine(stream);
        if (string.IsNullOrEmpty(requestLine))
            return null;
        var parts = requestLine.Split(' ');
        if (parts.Length < 3)
            throw new InvalidDataException($"not an HTTP request: {requestLine}");
        var request = new HttpRequest { Method = parts[0], Path = parts[1] };
        for (string line = ReadLine(stream); !string.IsNullOrEmpty(line); line = ReadLine(stream))
        {
            int colon = line.IndexOf(':');
            if (colon > 0)
                request.Headers[line[..colon].Trim()] = line[(colon + 1)..].Trim();
        }
        if (request.Headers.TryGetValue("Expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
        {
            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            stream.Flush();
        }
        int length = request.Headers.TryGetValue("Content-Length", out var value) ? int.Parse(value) : 0;
        var body = new byte[length];
        for (int read = 0; read < length;)
        {
            int n = stream.Read(body, read, length - read);
            if (n == 0)
                throw new IOException("the body ended early");
            read += n;
        }
        request.Body = Encoding.UTF8.GetString(body);
        return request;
    }

    static string ReadLine(Stream stream)
    {
        var line = new StringBuilder();
        for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
        {
            if (b < 0)
                return line.Length == 0 ? null : line.ToString();
            if (b != '\r')
                line.Append((char)b);
        }
        return line.ToString();
    }

    public Dictionary<string, string> Form()
    {
        var form = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var pair in Body.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var kv = pair.Split('=', 2);
            form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
        }
        return form;
    }
}

/// <summary>
/// The token endpoint of Azure AD (v2.0) for the client-credentials grant, with Azure AD's error answers
/// (error, error_description with an AADSTS code).
/// </summary>
sealed class TokenEndpoint
{
    const int Lifetime = 3599;
    readonly Dictionary<string, string> _clients;
    readonly Action<string> _log;

    public TokenEndpoint(Dictionary<string, string> clients, Action<string> log)
    {
        _clients = clients;
        _log = log;
    }

    public (int Status, string Body) Answer(HttpRequest request)
    {
        // /{tenant}/oauth2/v2.0/token
        var segments = request.Path.Split('?')[0].Trim('/').Split('/');
        if (segments.Length != 4 || segments[1] != "oauth2" || segments[2] != "v2.0" || segments[3] != "token")
            return (404, Error("invalid_request", "AADSTS90002", $"No endpoint {request.Path} here."));
        if (request.Method != "POST")
            return (405, Error("invalid_request", "AADSTS900561", "The endpoint only accepts POST requests."));
        // The tenant segment is taken as given and never looked up here, unlike Azure AD, which
        // rejects a tenant it does not know with an error.
        string tenant = segments[0];
        var form = request.Form();
        form.TryGetValue("grant_type", out var grantType);
        form.TryGetValue("client_id", out var clientId);
        form.TryGetValue("client_secret", out var clientSecret);
        form.TryGetValue("scope", out var scope);
        // Only the client-credentials grant is answered here, whereas Azure AD's v2.0 token
        // endpoint also takes other grants such as authorization_code and refresh_token; any other
        // grant gets unsupported_grant_type.
        if (grantType != "client_credentials")
            return (400, Error("unsupported_grant_type", "AADSTS70003", $"The grant type '{grantType}' is not supported here."));
        if (string.IsNullOrEmpty(clientId))
            return (400, Error("invalid_request", "AADSTS900144", "The request body must contain the parameter 'client_id'."));
        if (string.IsNullOrEmpty(scope) || !scope.EndsWith("/.default", StringComparison.Ordinal))
            return (400, Error("invalid_scope", "AADSTS1002012", $"The provided value for scope {scope} is not valid. Client credential flows must have a scope value with /.default suffixed to the resource identifier."));
        if (_clients.Count > 0 && !_clients.ContainsKey(clientId))
            return (400, Error("unauthorized_client", "AADSTS700016", $"Application with identifier '{clientId}' was not found in the directory '{tenant}'."));
        if (string.IsNullOrEmpty(clientSecret) || (_clients.Count > 0 && _clients[clientId] != clientSecret))
            return (401, Error("invalid_client", "AADSTS7000215", "Invalid client secret provided."));

        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        string resource = scope[..^"/.default".Length];
        // The roles claim is always an empty array here, whereas Azure AD puts the application
        // permissions granted to the client into an app-only token.
        var claims = new Dictionary<string, object>
        {
            ["aud"] = resource, ["iss"] = $"https://sts.windows.net/{tenant}/", ["iat"] = now, ["nbf"] = now, ["exp"] = now + Lifetime,
            ["appid"] = clientId, ["tid"] = tenant, ["roles"] = Array.Empty<string>(), ["jti"] = Guid.NewGuid().ToString()
        };
        string token = Base64Url("{\"typ\":\"JWT\",\"alg\":\"none\"}") + "." + Base64Url(JsonSerializer.Serialize(claims)) + ".";
        _log($"token for {clientId} of tenant {tenant}, scope {scope}");
        return (200, JsonSerializer.Serialize(new Dictionary<string, object>
        {
            ["token_type"] = "Bearer", ["expires_in"] = Lifetime, ["ext_expires_in"] = Lifetime, ["access_token"] = token
        }));
    }

    static string Base64Url(string text) =>
        Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    static string Error(string error, string code, string description) => JsonSerializer.Serialize(new Dictionary<string, object>
    {
        ["error"] = error,
        ["error_description"] = $"{code}: {description} Trace ID: {Guid.NewGuid()} Correlation ID: {Guid.NewGuid()} Timestamp: {DateTime.UtcNow:yyyy-MM-dd HH:mm:ssZ}",
        ["error_codes"] = new[] { int.Parse(code[6..]) },
        ["timestamp"] = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ssZ}",
        ["trace_id"] = Guid.NewGuid().ToString(),
        ["correlation_id"] = Guid.NewGuid().ToString()
    });
}
