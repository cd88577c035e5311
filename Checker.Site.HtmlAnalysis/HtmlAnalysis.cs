/*
 * Runs HTML page analysis for URLs on top of BasicAnalysis. The constructor sets the global
 * settings path and creates the parser and robots.txt service, and Initialize stores the thread
 * count, delay, timeout, attempts and optional proxy provider in the base fields. For each URL,
 * GetAnalysisData repeats a fetch-and-parse attempt until it gets a valid result, the attempts run
 * out or the stop flag is set. It then stamps the result with the URL's ID, the service key and
 * the parameters and raises NewResult. Robots.txt status is added only to valid results whose
 * parameters ask for it.
 */
using Checker.Common;
using Checker.Common.Interfaces;
using Checker.Common.Models;
using Checker.Models;
using Checker.Site.HtmlAnalysis.Models;
using Checker.Site.HtmlAnalysis.Parser;
using Checker.Site.HtmlAnalysis.RobotsTxT;
using Checker.Utils.WebUtils;
using Checker.Utils.WebUtils.Models;
using System;
using System.Linq;

namespace Checker.Site.HtmlAnalysis
{
    public class HtmlAnalysis : BasicAnalysis, IAnalysis
    {
        #region Var

        private string _user_agent = "*";
        private HtmlParser _parser;
        private IRobotsService _robots;

        #endregion Var

        #region IAnalysis

        public override event Action<IResult> NewResult;

        #endregion IAnalysis

        #region Constructor

        public HtmlAnalysis(string key, string setting_path, bool include_sub_domains, string user_agent)
        {
            // The path is stored in a static, so the last constructed instance decides it for all
            // of them.
            Constants.SettingPath = setting_path;

            _parser = new HtmlParser(include_sub_domains);
            _robots = new RobotsService();

            _user_agent = user_agent;
            _service_key = key;
        }

        #endregion Constructor

        #region Public

        public void Initialize(int threads_count, int delay_between_requests, int timeout, int attempts_count, ProxyProvider proxy_provider = null)
        {
            // Only the array is sized here; no thread objects are created in this method.
            _threads = new System.Threading.Thread[threads_count];
            _threads_count = threads_count;
            _delay_between_requests = delay_between_requests;
            _proxy_provider = proxy_provider;
            _timeout = timeout;
            _attempts_count = attempts_count;
        }

        #endregion Public

        #region Override

        protected override void GetAnalysisData(UrlAnalysis url)
        {
            HtmlAnalysisData result = new HtmlAnalysisData(url.Url);

            // Each attempt replaces the previous result, so only the last attempt is reported.
            for (int i = _attempts_count; i > 0; i--)
            {
                result = GetHtmlAnalysisData(url);

                // A stop request ends the retries even when the result is still invalid.
                if (result.ISVALID || _flag_stop)
                    break;
            }

            // If _attempts_count is zero or less the loop never runs and the empty result is
            // reported.
            result.ID = url.ID;
            result.KEY = _service_key;
            result.PARAMETERS = url.Parameters;

            NewResult(result);
        }

        protected override void OnFinished()
        {
            base.OnFinished();
        }

        protected override void OnNewResult(IResult result)
        {
            base.OnNewResult(result);
        }

        #endregion Override

        #region Privat

        /// <summary>
        /// Any exception from URL parsing, the request or the parser is swallowed, and the caller
        /// gets fresh data for the URL.
        /// </summary>
        private HtmlAnalysisData GetHtmlAnalysisData(UrlAnalysis url)
        {
            HtmlAnalysisData result = null;

            try
            {
                UrlInfo url_info = new UrlInfo(url.Url);

                // A proxy is requested from the provider for this service key only when a provider
                // was supplied.
                ResponsInfo response = base.ExecuteWebRequest(url_info.URLPuny, _proxy_provider == null ? null : _proxy_provider.GetWebProxy(_service_key));

                result = _parser.GetAnalysisData(response, url_info, url.Parameters);

                if (result.ISVALID)
                {
                    // The robots lookup runs only when the parameters contain either of these two
                    // marker strings.
                    if (url.Parameters.Contains("4ab9c8c4") || url.Parameters.Contains("959d3785"))
                    {
                        // Uses the punycode URL with its scheme, as the page request does, so the
                        // robots cache is keyed by that host.
                        var robots_info = _robots.IsAllowed(url_info.URLPuny, this._user_agent);

                        // The flags keep their existing values when the service returns no info.
                        if (robots_info != null)
                        {
                            result.IsAllowedRobots = robots_info.IsAllowedRobots;
                            result.IsRobotsTxtExist = robots_info.IsRobotsTxtExist;
                        }
                    }
                }
            }
            catch { }

            if (result == null)
                result = new HtmlAnalysisData(url.Url);

            return result;
        }

        #endregion Privat
    }
}
