using NSRobotsTxt;
using System;
using System.Collections.Generic;

namespace Checker.Site.HtmlAnalysis.RobotsTxT
{
    public class RobotsInfo
    {
        /// <summary>
        /// Both values are nullable so callers can tell "unknown" apart from false.
        /// </summary>
        public RobotsInfo(bool? is_allowed_robots, bool? is_robots_txt_exist){
            this.IsAllowedRobots = is_allowed_robots;
            this.IsRobotsTxtExist = is_robots_txt_exist;
        }
        public bool? IsAllowedRobots { get; set; }
        public bool? IsRobotsTxtExist { get; set; }
    }

    #region Class RobotsService

    /// <summary>
    /// Проверка, не запрещен ли текущий ресурс в файле robots.txt хоста.
    /// </summary>
    public class RobotsService : IRobotsService
    {
        #region Fields

        /// <summary>
        /// Static lock shared by all instances, although each instance has its own cache.
        /// </summary>
        private static readonly object Lock = new object();

        private readonly IDictionary<string, Robots> _robots;

        #endregion
        #region Constructors and Destructors

        public RobotsService()
        {
            this._robots = new Dictionary<string, Robots>();
        }

        #endregion
        #region Interface Implementations

        /// <summary>
        /// Проверка, не запрещен ли текущий ресурс в файле robots.txt хоста.
        /// </summary>
        /// <param name="requestUrl">
        /// Строка запроса robots.txt.
        /// </param>
        /// <param name="userAgent">
        /// User агент.
        /// </param>
        /// <returns>
        /// Статус доступности ресурса и наличия robots.txt.
        /// </returns>
        public RobotsInfo IsAllowed(string requestUrl, string userAgent)
        {
            var uri = new Uri(requestUrl);
            var host = uri.Host;

            // Loading runs inside the lock, so concurrent threads wait on one download per host
            // instead of fetching it twice.
            lock (Lock)
            {
                if (!this._robots.ContainsKey(host))
                {
                    // Load always adds an entry for the host, even on failure, so the indexer
                    // below cannot miss.
                    this.Load(uri, userAgent);
                }

                return new RobotsInfo(
                    this._robots[host].IsPathAllowed(userAgent, uri.PathAndQuery),
                    !String.IsNullOrEmpty(this._robots[host].Raw));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Загрузка и парсинг файла robots.txt для определенного host.
        /// </summary>
        /// <param name="requestUrl">
        /// Строка запроса robots.txt.
        /// </param>
        /// <param name="userAgent">
        /// User агент.
        /// </param>
        private void Load(Uri requestUrl, string userAgent)
        {
            try
            {
                using (var client = new Checker.Utils.WebUtils.WebDownload())
                {
                    client.Headers.Add(String.Format("User-Agent: {0}", userAgent));
                    // robots.txt is taken from the root of the same scheme and host, whatever the
                    // page path.
                    this._robots.Add(requestUrl.Host, new Robots(client.DownloadString(new Uri(requestUrl, "/robots.txt"))));
                }
                
            }
            catch
            {
                // A failed download is cached as an empty file, so the host is not retried during
                // this instance's life.
                this._robots.Add(requestUrl.Host, new Robots(String.Empty));
            }
        }

        #endregion
    }

    #endregion
}
