using System;
using System.Linq;
using System.Net;

namespace Checker.Utils.WebUtils
{
    /// <summary>
    /// Регистрируемый домен хоста: "www.example.com" - "example.com", "a.example.co.uk" - "example.co.uk"
    /// </summary>
    public static class RootDomainHelper
    {
        /// <summary>
        /// Second-level labels under which country domains register names, as in co.uk or com.au.
        /// </summary>
        private static readonly string[] _second_levels = { "co", "com", "net", "org", "gov", "edu", "ac", "ltd", "plc", "me", "ne", "or", "go", "gob", "mil", "sch", "nic" };

        public static string GetRootDomain(string host)
        {
            IPAddress ip;
            if (string.IsNullOrEmpty(host) || IPAddress.TryParse(host, out ip))
                return host;

            string[] labels = host.TrimEnd('.').ToLower().Split('.');
            int count = 2;
            if (labels.Length > 2 && labels[labels.Length - 1].Length == 2 && _second_levels.Contains(labels[labels.Length - 2]))
                count = 3;

            return string.Join(".", labels.Skip(Math.Max(0, labels.Length - count)));
        }
    }
}
