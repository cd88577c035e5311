/*
 * Looks up the creation and expiry dates of each URL's domain over WHOIS and reports them as
 * WhoIsData results through NewResult. For each URL, GetAnalysisData first queries the top-level
 * domain's whois-servers.net host over a raw TCP socket, retrying up to the configured attempt
 * count, with those queries serialized through a shared lock. If no date is found and the run has
 * not been stopped, it falls back to the Whois.NET client. Both paths pass the raw text to one
 * regex-based date parser. Initialize sets the thread count, delay, attempt count and proxy
 * provider, so it belongs before Start.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Checker.Common;
using Checker.Common.Interfaces;
using Checker.Common.Models;
using Checker.Models;
using Checker.Utils.WebUtils;
using Whois.NET;

namespace Checker.Site.Whois
{
    public class WhoIs : BasicAnalysis, IAnalysis
    {
        public override event Action<IResult> NewResult;
        /// <summary>
        /// Shared by all worker threads so that only one direct socket query runs at a time.
        /// </summary>
        private object _lock_obj = new object();

        public WhoIs(string key)
        {
            _service_key = key;
        }

        public void Initialize(int threads_count, int delay_between_requests, int attempts_count, ProxyProvider proxy_provider = null)
        {
            _delay_between_requests = delay_between_requests;
            _threads_count = threads_count;
            _threads = new Thread[_threads_count];
            _attempts_count = attempts_count;
            _proxy_provider = proxy_provider;
        }


        protected override void GetAnalysisData(UrlAnalysis url)
        {
            WhoIsData data = new WhoIsData();

            // Local copy, so each URL gets the full retry count; zero or less skips the direct
            // query entirely.
            int attempts_count = _attempts_count;

            if (!string.IsNullOrEmpty(url.Url))
            {
                //первоначальный способ получения данных
                for (;attempts_count>0;attempts_count--)
                {
                    if (TryParseWhoIsDNS(data, url.Url))
                        break;
                }

                //если нету данных или информациья в запрошееном свойстве ошибочна, то берем их их whois.net
                if (!data.ISVALID && !_flag_stop)
                    TryParseWhoisClient(data, url.Url);
            }

            // A result is raised for every URL, including an empty one, which is reported with
            // ISVALID false and no dates.
            data.ID = url.ID;
            data.KEY = _service_key;
            data.PARAMETERS = url.Parameters;
            NewResult(data);
        }

        private bool TryParseWhoisClient(WhoIsData data, string url)
        {
            try
            {
                // Sends the cleaned link to the WHOIS port 43; null or blank raw text counts as
                // failure.
                var res = WhoisClient.Query(ClearLink.Clear(url), null, 43, null, _timeout, 10);
                if (res == null || string.IsNullOrWhiteSpace(res.Raw))
                    return false;
                ParseWhoIsData(data, res.Raw);
            }
            catch
            {
                return false;
            }

            // Valid whenever a response was parsed, even if neither date was found in it.
            data.ISVALID = true;
            return true;
        }

        private bool TryParseWhoIsDNS(WhoIsData data, string url)
        {
            try
            {
                string result = string.Empty;

                //получение данных через WHOIS, необходима синхронизация
                lock (_lock_obj)
                {
                    // A null record from GetWhoisRecord makes the regex parsing throw, which the
                    // catch turns into a failed attempt.
                    result =  GetWhoisRecord(url);
                }
                ParseWhoIsData(data, result);

                // An attempt succeeds only if at least one date was parsed; otherwise the caller
                // retries.
                if (data.Expires != null || data.Created != null)
                    data.ISVALID = true;
                else
                    return false;
            }
            catch
            {
                return false;
            }

            return true;
        }
        private void ParseWhoIsData(WhoIsData data, string content)
        {
            //парсинг даты создания
            string date = Regex.Match(content, "creat(.*)", RegexOptions.IgnoreCase).Value;

            // Each date is the first line containing the keyword, cut after its first colon and
            // before the first space, e.g. "Creation Date: 2010-05-01 12:00" gives "2010-05-01".
            date = Regex.Replace(date, @"^(.*?):", "").Trim();
            date = Regex.Replace(date, @" (.*)$", "");
            data.Created = GetDateTime(date);

            //парсинг даты окончания
            date = Regex.Match(content, "expir(.*)", RegexOptions.IgnoreCase).Value;

            date = Regex.Replace(date, @"^(.*?):", "").Trim();
            date = Regex.Replace(date, @" (.*)$", "");
            data.Expires = GetDateTime(date);

            if (data.Expires == null)
            {
                // Fallback keyword for expiry, used only when no "expir" line yielded a parsable
                // date.
                date = Regex.Match(content, "free-date(.*)", RegexOptions.IgnoreCase).Value;
                date = Regex.Replace(date, @"^(.*?):", "").Trim();
                date = Regex.Replace(date, @" (.*)$", "");
                data.Expires = GetDateTime(date);
            }
        }

        /// <summary>
        /// Processes a domain name and returns its WHOIS record, an empty
        /// string, or null for an unusable domain.
        /// </summary>
        /// <param name="domain">Domain name to process.</param>
        /// <returns>Its record, an empty string or null.</returns>
        private string GetWhoisRecord(string domain)
        {
            if (string.IsNullOrEmpty(domain)) 
                return null;

            // Needs an absolute URI; a bare domain makes Uri throw, which the caller's catch
            // handles.
            domain = new Uri(domain).Host;
            domain = domain.Replace("www.", "");

            //find top level domain (assume string is a valid domain name
            int index = domain.LastIndexOf(".");
            if ((index < 0) || (index == domain.Length - 1)) 
                return null;

            //resulting string buffer
            StringBuilder sb = new StringBuilder();

            // Because callers hold the lock, this pause also spaces out consecutive queries.
            Thread.Sleep(100);
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                try
                {
                    IPAddress ip = Dns.GetHostEntry(domain.Substring(index + 1) + ".whois-servers.net").AddressList[0];
                    IPEndPoint endPoint = new IPEndPoint(ip, 43);

                    socket.Connect(endPoint);
                    socket.Send(Encoding.ASCII.GetBytes(domain + "\r\n"));
                    socket.SendTimeout = _timeout;
                    socket.ReceiveTimeout = _timeout;

                    //receive the record
                    byte[] buffer = new byte[1024];
                    int bytes = socket.Receive(buffer);
                    // Reads until the server closes the connection, signalled by Receive returning
                    // 0.
                    while (bytes > 0)
                    {
                        sb.Append(Encoding.ASCII.GetString(buffer, 0, bytes));
                        bytes = socket.Receive(buffer);
                    }

                    //shutdown the socket
                    socket.Shutdown(SocketShutdown.Both);
                }
                catch {}
            }
            // Errors are swallowed, so this may be empty or a partial record.
            return sb.ToString();
        }

        private DateTime? GetDateTime(string date)
        {
            // Empty input, as when a keyword was missing, gives null without parsing.
            if (date.Length > 0)
            {
                DateTime result = DateTime.MinValue;
                // Parsing follows the current culture's date formats.
                if (DateTime.TryParse(date, out result))
                    return result;
            }
            return null;
        }

        #region Implement IAnalysis

        /// <summary>
        /// Explicit IAnalysis members forward straight to the base class.
        /// </summary>
        string IAnalysis.ServiceKey { get { return base.ServiceKey; } }
        event Action<Checker.Common.Models.UrlAnalysis, string> IAnalysis.StartWorking
        {
            add { base.StartWorking += value; }
            remove { base.StartWorking -= value; }
        }
        event Action IAnalysis.Finished
        {
            add { base.Finished += value; }
            remove { base.Finished -= value; }
        }
        void IAnalysis.Start(UrlAnalysis[] urls)
        {
            base.Start(urls);
        }
        void IAnalysis.Stop()
        {
            base.Stop();
        }

        #endregion
    }
}
