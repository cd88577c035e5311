// Stand-in of the outside web, for machines that reach no website: one plain server that plays
// every outside site and API the modules ask, so the program's own code runs unchanged.
// HTTP on port 80 and HTTPS on 443 for any host: http(s)://HOST/PATH?QUERY is answered with the
// file CONTENT/HOST/PATH?QUERY if there is one, else CONTENT/HOST/PATH (a path ending in "/" reads
// index.html). A file that begins with "HTTP/1." is sent as it stands; any other goes out as 200
// with a Content-Type from its extension; no file gives 404. Whois on TCP port 43 answers a query
// line with the file CONTENT/whois/QUERY, else a "No match" line.
// Usage: mono WebStandIn.exe CONTENT [CERTIFICATE.pfx PASSWORD]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace WebStandIn
{
    /// <summary>
    /// Main takes the content folder, and a certificate with its password when both follow, then
    /// starts one listener thread per port, gives each connection its own background thread, and
    /// sleeps forever so those threads live on. Serve takes the host from the Host header or from a
    /// full address in the request line, drops any port, and FindFile maps host and target to a
    /// file. The method and any body play no part in the answer: a HEAD request gets the whole
    /// file, unlike HTTP servers, which send no body for HEAD, and each connection closes after one
    /// reply.
    /// </summary>
    internal static class Program
    {
        private static string _content;
        private static X509Certificate2 _certificate;

        private static readonly Dictionary<string, string> _types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".txt", "text/plain; charset=utf-8" },
            { ".json", "application/json; charset=utf-8" },
            { ".xml", "text/xml; charset=utf-8" },
            { ".png", "image/png" },
            { ".ico", "image/x-icon" },
        };

        private static void Main(string[] args)
        {
            _content = Path.GetFullPath(args[0]);
            if (args.Length > 2)
                _certificate = new X509Certificate2(args[1], args[2]);

            Listen(80, stream => Serve(stream));
            if (_certificate != null)
                Listen(443, stream =>
                {
                    using (var ssl = new SslStream(stream))
                    {
                        ssl.AuthenticateAsServer(_certificate, false, SslProtocols.Tls12, false);
                        Serve(ssl);
                    }
                });
            Listen(43, Whois);

            Console.WriteLine("ready");
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Listen(int port, Action<Stream> handler)
        {
            var listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() =>
                    {
                        try
                        {
                            using (client)
                                handler(client.GetStream());
                        }
                        catch (Exception ex)
                        {
                            Console.Error.WriteLine("port {0}: {1}", port, ex.Message);
                        }
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private static void Serve(Stream stream)
        {
            string[] head = ReadHead(stream).Split(new[] { "\r\n" }, StringSplitOptions.None);
            string[] request_line = head[0].Split(' ');
            string target = request_line[1];
            string host = null;
            int content_length = 0;
            foreach (var header in head)
            {
                int colon = header.IndexOf(':');
                if (colon < 0)
                    continue;
                string name = header.Substring(0, colon).Trim();
                string value = header.Substring(colon + 1).Trim();
                if (name.Equals("Host", StringComparison.OrdinalIgnoreCase))
                    host = value;
                else if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    content_length = int.Parse(value);
            }

            // A request sent as to a proxy names the whole address
            if (target.StartsWith("http://") || target.StartsWith("https://"))
            {
                int host_start = target.IndexOf("//") + 2;
                int path_start = target.IndexOf('/', host_start);
                if (path_start < 0)
                    path_start = target.Length;
                host = target.Substring(host_start, path_start - host_start);
                target = path_start < target.Length ? target.Substring(path_start) : "/";
            }

            var body = new byte[content_length];
            for (int read = 0, n; read < content_length && (n = stream.Read(body, read, content_length - read)) > 0; read += n) { }

            host = (host ?? "").Split(':')[0].ToLowerInvariant();
            string file = FindFile(host, target);
            Console.WriteLine("{0} {1}{2} -> {3}", request_line[0], host, target, file ?? "404");

            byte[] reply;
            if (file == null)
                reply = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Type: text/plain\r\nContent-Length: 9\r\nConnection: close\r\n\r\nNot Found");
            else
            {
                byte[] data = File.ReadAllBytes(file);
                if (Encoding.ASCII.GetString(data, 0, Math.Min(7, data.Length)) == "HTTP/1.")
                    reply = data;
                else
                {
                    string path = target.Split('?')[0];
                    string type;
                    if (!_types.TryGetValue(Path.GetExtension(path), out type))
                        type = "text/html; charset=utf-8";
                    byte[] header = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 200 OK\r\nContent-Type: {0}\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n", type, data.Length));
                    reply = new byte[header.Length + data.Length];
                    header.CopyTo(reply, 0);
                    data.CopyTo(reply, header.Length);
                }
            }
            stream.Write(reply, 0, reply.Length);
            stream.Flush();
        }

        /// <summary>
        /// CONTENT/HOST/PATH?QUERY, else CONTENT/HOST/PATH, with index.html for a path ending in "/".
        /// </summary>
        private static string FindFile(string host, string target)
        {
            string path = target.Split('?')[0];
            foreach (var candidate in new[] { target, path })
            {
                string relative = candidate.TrimStart('/');
                if (relative.Length == 0 || relative.EndsWith("/"))
                    relative += "index.html";
                if (relative.Contains(".."))
                    continue;
                string file = Path.Combine(_content, host, relative);
                if (File.Exists(file))
                    return file;
            }
            return null;
        }

        private static string ReadHead(Stream stream)
        {
            var head = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                head.Add((byte)b);
                int n = head.Count;
                if (n >= 4 && head[n - 4] == '\r' && head[n - 3] == '\n' && head[n - 2] == '\r' && head[n - 1] == '\n')
                    break;
            }
            return Encoding.ASCII.GetString(head.ToArray());
        }

        private static void Whois(Stream stream)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            string query = (reader.ReadLine() ?? "").Trim().ToLowerInvariant();
            string file = Path.Combine(_content, "whois", query);
            Console.WriteLine("whois {0} -> {1}", query, File.Exists(file) ? file : "no match");

            byte[] reply = query.Length > 0 && !query.Contains("/") && !query.Contains("..") && File.Exists(file)
                ? File.ReadAllBytes(file)
                : Encoding.ASCII.GetBytes("No match for \"" + query + "\".\r\n");
            stream.Write(reply, 0, reply.Length);
            stream.Flush();
        }
    }
}
