// Stand-in part: the HTTP proxy. Plain requests arrive with absolute URLs; HTTPS arrives as
// CONNECT and is answered with TLS under a certificate for the host from Certificates.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace TwitterStandIn;

public class HttpRequest
{
    public string Method;
    public Uri Url;
    public Dictionary<string, string> Headers = new(StringComparer.OrdinalIgnoreCase);
    public byte[] Body = Array.Empty<byte>();

    public string Header(string name) => Headers.TryGetValue(name, out var v) ? v : null;
}

public class HttpResponse
{
    public int Status = 200;
    public string ContentType = "application/json; charset=utf-8";
    public byte[] Body = Array.Empty<byte>();
    public Dictionary<string, string> Headers = new();
    /// <summary>
    /// A long-lived response: after the headers, Stream writes to the connection until it ends.
    /// </summary>
    public Action<Stream> Stream;

    public static HttpResponse Text(string text, string type = "application/json; charset=utf-8", int status = 200) =>
        new() { Status = status, ContentType = type, Body = Encoding.UTF8.GetBytes(text) };
}

public class ProxyServer
{
    private readonly int _port;
    private readonly Certificates _certificates;
    private readonly Router _router;

    public ProxyServer(int port, Certificates certificates, Router router)
    {
        _port = port;
        _certificates = certificates;
        _router = router;
    }

    public void Run()
    {
        var listener = new TcpListener(IPAddress.Loopback, _port);
        listener.Start();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    private void Serve(TcpClient client)
    {
        try
        {
            using (client)
            {
                Stream stream = client.GetStream();
                string scheme = "http";
                string connectHost = null;
                while (true)
                {
                    var request = Read(stream, scheme, connectHost);
                    if (request == null)
                        return;
                    if (request.Method == "CONNECT")
                    {
                        connectHost = request.Url.Host;
                        Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                        var ssl = new SslStream(stream, false);
                        ssl.AuthenticateAsServer(_certificates.ForHost(connectHost), false, System.Security.Authentication.SslProtocols.Tls12, false);
                        stream = ssl;
                        scheme = "https";
                        continue;
                    }
                    HttpResponse response;
                    try
                    {
                        response = _router.Handle(request);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e);
                        response = HttpResponse.Text("{\"error\":\"" + e.Message.Replace("\"", "'") + "\"}", status: 500);
                    }
                    Console.WriteLine($"{request.Method} {request.Url} -> {response.Status}");
                    Send(stream, response);
                    if (response.Stream != null)
                        return;
                }
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e.Message); }
    }

    private static HttpRequest Read(Stream stream, string scheme, string host)
    {
        string line = ReadLine(stream);
        while (line == "")
            line = ReadLine(stream);
        if (line == null)
            return null;
        string[] parts = line.Split(' ');
        var request = new HttpRequest { Method = parts[0] };
        string header;
        while (!string.IsNullOrEmpty(header = ReadLine(stream)))
        {
            int colon = header.IndexOf(':');
            if (colon > 0)
                request.Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
        }
        if (request.Method == "CONNECT")
            request.Url = new Uri("https://" + parts[1]);
        else if (parts[1].StartsWith("/"))
            request.Url = new Uri(scheme + "://" + (host ?? request.Header("Host")) + parts[1]);
        else
            request.Url = new Uri(parts[1]);
        if (int.TryParse(request.Header("Content-Length"), out int length) && length > 0)
        {
            request.Body = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = stream.Read(request.Body, read, length - read);
                if (n <= 0)
                    throw new IOException("body cut short");
                read += n;
            }
        }
        return request;
    }

    private static string ReadLine(Stream stream)
    {
        var bytes = new List<byte>();
        while (true)
        {
            int b = stream.ReadByte();
            if (b == -1)
                return bytes.Count == 0 ? null : Encoding.UTF8.GetString(bytes.ToArray());
            if (b == '\n')
                return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
            bytes.Add((byte)b);
        }
    }

    private static void Write(Stream stream, string text)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(text);
        stream.Write(bytes, 0, bytes.Length);
        stream.Flush();
    }

    private static void Send(Stream stream, HttpResponse response)
    {
        string reason = response.Status switch { 200 => "OK", 302 => "Found", 401 => "Unauthorized", 403 => "Forbidden", 404 => "Not Found", _ => "Error" };
        var head = new StringBuilder();
        head.Append($"HTTP/1.1 {response.Status} {reason}\r\n");
        head.Append($"Status: {response.Status} {reason}\r\n");
        head.Append($"Content-Type: {response.ContentType}\r\n");
        foreach (var pair in response.Headers)
            head.Append($"{pair.Key}: {pair.Value}\r\n");
        if (response.Stream != null)
            head.Append("Connection: close\r\n\r\n");
        else
            head.Append($"Content-Length: {response.Body.Length}\r\n\r\n");
        Write(stream, head.ToString());
        if (response.Stream != null)
        {
            response.Stream(stream);
            return;
        }
        stream.Write(response.Body, 0, response.Body.Length);
        stream.Flush();
    }
}
