// Stand-in for the virtual class room servers Veldabex talks to: vitero (SOAP web services, answered at
// http://127.0.0.1:PORT/vitero/services) and netucate (API V3, XML requests "netucate.API.Request", answered at
// http://127.0.0.1:PORT/netucate/api). It keeps in memory what it is asked to create (users, groups and their participants,
// bookings with their room sizes, folders and files, session codes; netucate users, activities, schedules and
// registrations) and answers errors as the real servers do (vitero: a SOAP fault with errorCode; netucate: ErrorID).
// Point the mandator setting VirtualClassRoom.APIUrl at one of the two addresses.
// Usage: dotnet VirtualClassRoom.dll --port 8090 [--registrar NAME] [--password PW] [--customer ID] [--rooms 10:2,25:1] [--verbose]
//   --registrar, --password  the registrar account every request must name (default: veldabex / veldabex)
//   --customer               the customer (vitero) or customer id (netucate) of that account (default: 1)
//   --rooms                  vitero's licensed rooms: size:count,... (default: 10:2,25:1,50:1)
// Other addresses: GET /state (all that is kept, as XML), GET /vitero/start.htm?sessionCode=, /vitero/user/index.htm?code=,
// /netucate/join?code=, /netucate/login?code= (the pages the join and login links lead to: whom and what the code is for),
// POST /netucate/picture?user= (the upload address of a user picture).
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Veldabex.Stubs.VirtualClassRoom;

/// <summary>The account every request must name, and vitero's licensed rooms.</summary>
sealed class Options
{
    public string Registrar = "veldabex", Password = "veldabex", Customer = "1";
    public Dictionary<int, int> Rooms = new() { [10] = 2, [25] = 1, [50] = 1 };
}

static class Program
{
    static int Main(string[] args)
    {
        var options = new Options();
        int port = 8090;
        bool verbose = false;
        for (int i = 0; i < args.Length; i++)
        {
            string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{args[i]} needs a value");
            switch (args[i])
            {
                case "--port": port = int.Parse(Next()); break;
                case "--registrar": options.Registrar = Next(); break;
                case "--password": options.Password = Next(); break;
                case "--customer": options.Customer = Next(); break;
                case "--rooms":
                    options.Rooms = Next().Split(',').Select(r => r.Split(':')).ToDictionary(r => int.Parse(r[0]), r => int.Parse(r[1]));
                    break;
                case "--verbose": verbose = true; break;
                default:
                    Console.Error.WriteLine($"unknown argument {args[i]}\nusage: VirtualClassRoom --port N [--registrar NAME] [--password PW] [--customer ID] [--rooms SIZE:COUNT,...] [--verbose]");
                    return 2;
            }
        }

        var vitero = new Vitero(options);
        var netucate = new Netucate(options);
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Console.WriteLine($"virtual class room stand-in listening on http://127.0.0.1:{port}/ (vitero/services, netucate/api)");
        Action<string> log = verbose ? m => Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {m}") : _ => { };
        while (true)
        {
            var context = listener.GetContext();
            ThreadPool.QueueUserWorkItem(_ => Serve(context, vitero, netucate, log));
        }
    }

    static void Serve(HttpListenerContext context, Vitero vitero, Netucate netucate, Action<string> log)
    {
        var request = context.Request;
        int status = 200;
        string body, contentType = "text/xml; charset=utf-8";
        try
        {
            string path = request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
            string baseUrl = $"http://{request.Url.Authority}";
            if (request.HttpMethod == "GET")
            {
                contentType = "text/plain; charset=utf-8";
                string page = path switch
                {
                    "/state" => null,
                    "/vitero/start.htm" => vitero.DescribeCode(request.QueryString["sessionCode"]),
                    "/vitero/user/index.htm" => vitero.DescribeCode(request.QueryString["code"]),
                    "/netucate/join" or "/netucate/login" => netucate.DescribeCode(request.QueryString["code"]),
                    _ => string.Empty
                };
                if (path == "/state")
                {
                    contentType = "text/xml; charset=utf-8";
                    body = new XElement("state", vitero.State(), netucate.State()).ToString();
                }
                else if (string.IsNullOrEmpty(page))
                {
                    status = 404;
                    body = "not found";
                }
                else
                {
                    body = page;
                }
            }
            else if (path == "/netucate/picture")
            {
                byte[] picture = ReadAll(request.InputStream);
                contentType = "text/plain; charset=utf-8";
                if (!netucate.StorePicture(request.QueryString["user"], picture))
                {
                    status = 404;
                }
                body = status == 200 ? "stored" : "no such user";
            }
            else
            {
                byte[] data = ReadAll(request.InputStream);
                string mediaType = request.ContentType ?? string.Empty;
                byte[] attachment = null;
                string xml;
                if (mediaType.StartsWith("multipart/related", StringComparison.OrdinalIgnoreCase))
                {
                    (xml, attachment) = Multipart.Split(data, mediaType);
                }
                else
                {
                    xml = Encoding.UTF8.GetString(data);
                }
                XDocument document = XDocument.Parse(xml);
                if (document.Root.Name.LocalName == "Envelope")
                {
                    (status, body) = vitero.Handle(document, attachment);
                }
                else
                {
                    body = netucate.Handle(document, baseUrl + "/netucate/");
                }
                log($"{request.HttpMethod} {path}: {Describe(document)} -> {status}");
            }
        }
        catch (Exception e)
        {
            // a request the stand-in cannot read is the caller's mistake (400); anything else is its own (500)
            status = e is System.Xml.XmlException or FormatException ? 400 : 500;
            contentType = "text/plain; charset=utf-8";
            body = (status == 400 ? "bad request: " : "internal error: ") + e.Message;
            log(body);
        }

        try
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
        catch (Exception e) when (e is HttpListenerException or IOException or ObjectDisposedException)
        {
            log("answer not sent: " + e.Message); // the caller went away
        }
    }

    static string Describe(XDocument document)
    {
        XElement operation = document.Root.Name.LocalName == "Envelope"
            ? document.Root.Elements().Last().Elements().FirstOrDefault()
            : document.Root.Elements().Skip(1).FirstOrDefault();
        return operation?.Name.LocalName ?? "?";
    }

    static byte[] ReadAll(Stream stream)
    {
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return buffer.ToArray();
    }
}

/// <summary>A MIME multipart/related (MTOM) request: its first part (the SOAP envelope) and its second (the attachment).</summary>
static class Multipart
{
    public static (string xml, byte[] attachment) Split(byte[] data, string contentType)
    {
        string boundary = contentType.Split(';').Select(p => p.Trim())
            .Where(p => p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
            .Select(p => p.Substring("boundary=".Length).Trim('"')).FirstOrDefault()
            ?? throw new FormatException("multipart request without boundary");
        byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
        var parts = new List<byte[]>();
        int start = IndexOf(data, delimiter, 0);
        while (start >= 0)
        {
            int contentStart = start + delimiter.Length;
            if (contentStart + 1 < data.Length && data[contentStart] == '-' && data[contentStart + 1] == '-')
                break; // closing delimiter
            int next = IndexOf(data, delimiter, contentStart);
            if (next < 0)
                break;
            parts.Add(Body(data, contentStart, next));
            start = next;
        }
        if (parts.Count == 0)
            throw new FormatException("multipart request without parts");
        // Only the first part is taken as the SOAP envelope and only the second as the attachment.
        // RFC 2387 names the root part by the "start" parameter of the content type, and XOP ties
        // an attachment to its xop:Include by Content-ID; this split reads neither.
        return (Encoding.UTF8.GetString(parts[0]), parts.Count > 1 ? parts[1] : null);
    }

    /// <summary>The content of a part: after its header lines' blank line, without the line break before the next delimiter.</summary>
    static byte[] Body(byte[] data, int from, int to)
    {
        // A part's header lines are skipped unread. A Content-Transfer-Encoding such as base64 is
        // therefore not undone, as a MIME reader would undo it.
        int headerEnd = IndexOf(data, "\r\n\r\n"u8.ToArray(), from);
        int separator = 4;
        int lfEnd = IndexOf(data, "\n\n"u8.ToArray(), from);
        if (headerEnd < 0 || headerEnd > to || (lfEnd >= 0 && lfEnd < headerEnd))
        {
            headerEnd = lfEnd;
            separator = 2;
        }
        int bodyStart = headerEnd < 0 || headerEnd > to ? from : headerEnd + separator;
        int bodyEnd = to;
        if (bodyEnd > bodyStart && data[bodyEnd - 1] == '\n') bodyEnd--;
        if (bodyEnd > bodyStart && data[bodyEnd - 1] == '\r') bodyEnd--;
        return data[bodyStart..bodyEnd];
    }

    static int IndexOf(byte[] data, byte[] pattern, int from)
    {
        for (int i = from; i <= data.Length - pattern.Length; i++)
        {
            int j = 0;
            while (j < pattern.Length && data[i + j] == pattern[j]) j++;
            if (j == pattern.Length) return i;
        }
        return -1;
    }
}
