using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Checker.Models
{
    /// <summary>
    /// Раздаёт прокси по кругу, у каждого ключа сервиса своя очередь
    /// </summary>
    public class ProxyProvider
    {
        private readonly string[] _proxies;
        private readonly Dictionary<string, int> _turns = new Dictionary<string, int>();

        /// <param name="proxies">Адреса прокси в виде host:port</param>
        public ProxyProvider(IEnumerable<string> proxies)
        {
            _proxies = proxies.ToArray();
        }

        /// <summary>
        /// Следующий прокси для сервиса; null, если список пуст
        /// </summary>
        public WebProxy GetWebProxy(string service_key)
        {
            if (_proxies.Length == 0)
                return null;

            lock (_turns)
            {
                int turn;
                _turns.TryGetValue(service_key, out turn);
                _turns[service_key] = (turn + 1) % _proxies.Length;
                return new WebProxy(_proxies[turn]);
            }
        }
    }
}
