/*
 * Fetches Serpstat metrics for each URL handed to it by BasicAnalysis, which calls GetAnalysisData
 * per URL. That method retries GetSerpstatData up to _attempts_count times, each with a fresh
 * proxy. GetSerpstatData calls domain_info, keyword_info or both, depending on which parameter ids
 * appear both in the URL and in this instance's _parameters. The filled SerpstatData is stamped
 * with the URL id, service key and shared parameters, then raised through NewResult.
 */
using System;
using System.Linq;
using System.Net;
using Checker.Common;
using Checker.Common.Interfaces;
using Checker.Common.Models;
using Checker.Models;
using Checker.Service.Serpstat.Models;
using Checker.Utils.WebUtils;
using Newtonsoft.Json;

namespace Checker.Service.Serpstat
{
    public class SerpstatService : BasicAnalysis, IAnalysis
    {
        #region Переменные

        /// <summary>
        /// Parameter ids this instance may compute; a URL's parameter triggers a request only if it
        /// is also listed here.
        /// </summary>
        private readonly string[] _parameters;
        /// <summary>
        /// {0} is the API method, {1} the escaped query with an optional "&amp;se=" part, {2} the
        /// token.
        /// </summary>
        private string _query = "http://api.serpstat.com/v3/{0}?query={1}&token={2}";
        private string _api_key = String.Empty;
        /// <summary>
        /// When empty, no se argument is appended, so the request carries no engine code.
        /// </summary>
        private string _se_key = String.Empty;

        #endregion

        #region Конструкторы

        /// <summary>
        /// The key goes into the base _service_key, which becomes each result's KEY and selects the
        /// proxy.
        /// </summary>
        public SerpstatService(string key, string[] parameters, string api_key, string se_key)
        {
            _service_key = key;
            _parameters = parameters;
            _api_key = api_key;
            _se_key = se_key;
        }

        #endregion

        #region Методы

        /// <summary>
        /// Sizes the base thread array from count_threads; proxy_provider may stay null.
        /// </summary>
        public void Initialize(int count_threads, int delay_between_requests, int attempts_count, ProxyProvider proxy_provider = null)
        {
            _threads_count = count_threads;
            _threads = new System.Threading.Thread[_threads_count];
            _proxy_provider = proxy_provider;
            _delay_between_requests = delay_between_requests;
            _attempts_count = attempts_count;
        }

        protected override void GetAnalysisData(UrlAnalysis url)
        {
            SerpstatData result = new SerpstatData();
            // Retries until a valid result arrives or Stop is requested; when _attempts_count is
            // zero or less, the empty result is reported.
            for (int i = _attempts_count; i > 0; i--)
            {
                result = GetSerpstatData(url, GetWebProxy(_service_key));
                // A pending Stop ends the retries early, and the current invalid result is still
                // reported.
                if (result.ISVALID || _flag_stop)
                    break;
            }

            result.ID = url.ID;
            result.KEY = _service_key;
            // Keeps ids present on both sides, in _parameters order: {A, B} against the URL's {B,
            // C} gives {B}.
            result.PARAMETERS = _parameters.Where(x => url.Parameters.Contains(x)).ToArray();
            NewResult(result);
        }

        /// <summary>
        /// The three domain parameters share one domain_info call that fills all three counts. If
        /// no listed parameter matches, ISVALID stays false, so every attempt is spent.
        /// </summary>
        private SerpstatData GetSerpstatData(UrlAnalysis url, WebProxy proxy)
        {
            var result = new SerpstatData();

            // Any exception marks the result invalid, yet counts copied before it stay set.
            try
            {
                if (url.Parameters.Contains("49b75f0a") && _parameters.Contains("49b75f0a") ||
                    url.Parameters.Contains("2557c8ed") && _parameters.Contains("2557c8ed") ||
                    url.Parameters.Contains("e677eb7c") && _parameters.Contains("e677eb7c"))
                {
                    var domain_info = GetDomainInfoData(url, proxy);
                    result.AdKeywordsCount = domain_info.Result.AdKeywordsCount;
                    result.KeywordsCount = domain_info.Result.KeywordsCount;
                    result.TraffCount = domain_info.Result.TraffCount;
                    result.ISVALID = true;
                }
                if (url.Parameters.Contains("a49e7b32") && _parameters.Contains("a49e7b32"))
                {
                    var keyword_info = GetKeywordInfoData(url, proxy);
                    result.SuggestionsCount = keyword_info.Result.SuggestionsCount;
                    result.ISVALID = true;
                }
            }
            catch { result.ISVALID = false; }

            return result;
        }

        private SerpstatDomainInfoData GetDomainInfoData(UrlAnalysis url, WebProxy proxy)
        {
            // A new client per request, disposed afterwards; _timeout comes from the base class.
            using (var client = new WebDownload(_timeout, proxy))
            {
                // The engine code is appended after the cleaned and URL-encoded url, giving
                // "query=site.com&se=g_us" once formatted into _query.
                string query = Uri.EscapeDataString(ClearLink.Clear(url.Url)) + (!String.IsNullOrEmpty(_se_key) ? "&se=" + _se_key : "");
                // With _api_key "K" this yields
                // ".../v3/domain_info?query=site.com&se=g_us&token=K".
                var response = client.DownloadString(String.Format(_query, "domain_info", query, _api_key));
                return JsonConvert.DeserializeObject<SerpstatDomainInfoData>(response);
            }
        }

        private SerpstatKeywordInfoData GetKeywordInfoData(UrlAnalysis url, WebProxy proxy)
        {
            using (var client = new WebDownload(_timeout, proxy))
            {
                string query = ClearLink.Clear(url.Url);
                // LastIndexOf keeps inner dots, so "a.word.com" becomes "a.word". A URL without a
                // dot gives -1, Substring throws, and GetSerpstatData reports the attempt as
                // invalid.
                int dot_ind = query.LastIndexOf('.');
                // Drops the last dot and what follows, so "word.com" is sent as the keyword
                // "word", URL-encoded.
                query = Uri.EscapeDataString(query.Substring(0, dot_ind)) + (!String.IsNullOrEmpty(_se_key) ? "&se=" + _se_key : "");
                var response = client.DownloadString(String.Format(_query, "keyword_info", query, _api_key));
                return JsonConvert.DeserializeObject<SerpstatKeywordInfoData>(response);
            }
        }

        #endregion

        #region IAnalysis

        /// <summary>
        /// Raised once per URL from GetAnalysisData, whether the result is valid or not.
        /// </summary>
        public override event Action<IResult> NewResult;

        /// <summary>
        /// The interface members below only forward to the inherited BasicAnalysis members.
        /// </summary>
        string IAnalysis.ServiceKey
        {
            get { return ServiceKey; }
        }
        event Action<UrlAnalysis, string> IAnalysis.StartWorking
        {
            add { StartWorking += value; }
            remove { StartWorking -= value; }
        }
        event Action IAnalysis.Finished
        {
            add { Finished += value; }
            remove { Finished -= value; }
        }

        void IAnalysis.Start(UrlAnalysis[] urls)
        {
            Start(urls);
        }

        void IAnalysis.Stop()
        {
            Stop();
        }
        #endregion
    }
}
