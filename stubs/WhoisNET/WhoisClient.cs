// Stand-in for the Whois.NET client library, which no registry here serves. It reads the whois
// reply over TCP; with no server given it asks whois.iana.org and follows its "refer:" line to the
// registry's server.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Whois.NET
{
    public class WhoisResponse
    {
        public string Raw { get; set; }
    }

    public static class WhoisClient
    {
        private const string _root_server = "whois.iana.org";

        /// <param name="timeout">Milliseconds for connecting and reading</param>
        /// <param name="retries">Tries for each server before the error is thrown</param>
        public static WhoisResponse Query(string query, string server, int port, Encoding encoding, int timeout, int retries)
        {
            encoding = encoding ?? Encoding.ASCII;
            string current = string.IsNullOrEmpty(server) ? _root_server : server;
            string raw = Ask(query, current, port, encoding, timeout, retries);

            if (string.IsNullOrEmpty(server))
            {
                // The referral is followed once, to the server that holds the domain.
                var refer = Regex.Match(raw, @"^\s*refer:\s*(\S+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                if (refer.Success && string.Compare(refer.Groups[1].Value, current, true) != 0)
                {
                    current = refer.Groups[1].Value;
                    raw = Ask(query, current, port, encoding, timeout, retries);
                }
            }

            return new WhoisResponse { Raw = raw };
        }

        private static string Ask(string query, string server, int port, Encoding encoding, int timeout, int retries)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        if (!client.ConnectAsync(server, port).Wait(timeout))
                            throw new TimeoutException("whois " + server + " did not answer");
                        client.ReceiveTimeout = timeout;
                        client.SendTimeout = timeout;

                        var stream = client.GetStream();
                        byte[] request = encoding.GetBytes(query + "\r\n");
                        stream.Write(request, 0, request.Length);
                        using (var reader = new StreamReader(stream, encoding))
                            return reader.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                    if (attempt >= retries)
                        throw;
                }
            }
        }
    }
}
