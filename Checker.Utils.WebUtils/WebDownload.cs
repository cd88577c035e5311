using System;
using System.Net;

namespace Checker.Utils.WebUtils
{
    /// <summary>
    /// WebClient с таймаутом запроса
    /// </summary>
    public class WebDownload : WebClient
    {
        /// <summary>
        /// Таймаут в миллисекундах
        /// </summary>
        public int Timeout { get; set; }

        public WebDownload() : this(30000) { }

        public WebDownload(int timeout) : this(timeout, null) { }

        /// <param name="proxy">null оставляет прокси по умолчанию</param>
        public WebDownload(int timeout, IWebProxy proxy)
        {
            Timeout = timeout;
            if (proxy != null)
                Proxy = proxy;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request != null)
                request.Timeout = Timeout;
            return request;
        }
    }
}
