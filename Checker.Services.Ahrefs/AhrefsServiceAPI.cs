/*
 * Turns one URL into one Ahrefs API request and copies the parsed response into a flat AhrefsData.
 * The first configured parameter alone picks the endpoint, the mode enum becomes the API's mode
 * word, and the escaped URL, mode and token fill the chosen query template. A shared static helper
 * downloads and deserializes the JSON and returns null on any failure, so each branch marks the
 * result valid only when the expected response section is present. A static method reads
 * subscription info the same way, without a proxy.
 */
using Checker.Common.Models;
using Checker.Services.Ahrefs.Models;
using Checker.Utils.WebUtils;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;

namespace Checker.Services.Ahrefs
{
    public class AhrefsServiceAPI : IAhrefsService
    {
        /// <summary>
        /// Static, so every instance shares the timeout last passed to a constructor; 30 s until
        /// one is.
        /// </summary>
        static int _timeout = 30000;

        private readonly string[] _parameters;
        private readonly string _api_key = string.Empty;

        private readonly MODE _mode = MODE.DOMAIN;


        public AhrefsServiceAPI(string key, string[] parameters, int timeout, MODE mode)
        {
            _api_key = key;
            _parameters = parameters;
            _timeout = timeout;
            _mode = mode;
        }

        public AhrefsData GetDataFromAhrefs(UrlAnalysis url, WebProxy proxy)
        {
            AhrefsData result = new AhrefsData();


            // Without a token no request is made and the result stays invalid, so the caller's
            // retry loop uses up every attempt without network traffic.
            if (String.IsNullOrEmpty(_api_key)) return result;


            // Only the first parameter picks the endpoint, and the rest are ignored here; an empty
            // array gives null, which matches no key list, so the result is returned invalid.
            var parameter = _parameters.FirstOrDefault();
            if (Constants.METRICS_EXTENDED_KEYS.Contains(parameter)) //metrics_extended
            {
                // Every branch follows the same steps: format the query, download, and copy fields
                // only when the response section is non-null; a missing section or a failed
                // download leaves ISVALID false.
                var ahrefs = GetAhrefsData<AhrefsMetricsExtendedData>(String.Format(Constants.API_METRICS_EXTENDED_QUERY, Uri.EscapeDataString(url.Url), GetMode(), _api_key), proxy);
                if (ahrefs != null && ahrefs.Metrics != null)
                {
                    result.Refdomains = ahrefs.Metrics.Refdomains;
                    result.Refclass_C = ahrefs.Metrics.Refclass_C;
                    result.Refips = ahrefs.Metrics.Refips;
                    result.Linked_Root_Domains = ahrefs.Metrics.Linked_Root_Domains;

                    result.ISVALID = true;
                }
            }
            else if (Constants.DOMAIN_RATING_KEYS.Contains(parameter)) // domain_rating
            {
                var ahrefs = GetAhrefsData<AhrefsDomainRatingData>(String.Format(Constants.API_DOMAIN_RATING_QUERY, Uri.EscapeDataString(url.Url), GetMode(), _api_key), proxy);
                if (ahrefs != null && ahrefs.Domain != null)
                {
                    result.Domain_Rating = ahrefs.Domain.Domain_Rating;

                    result.ISVALID = true;
                }
            }
            else if (Constants.METRICS_KEYS.Contains(parameter)) // metrics
            {
                var ahrefs = GetAhrefsData<AhrefsMetricsData>(String.Format(Constants.API_METRICS_QUERY, Uri.EscapeDataString(url.Url), GetMode(), _api_key), proxy);
                if (ahrefs != null && ahrefs.Metrics != null)
                {
                    result.Backlinks = ahrefs.Metrics.Backlinks;
                    result.Refpages = ahrefs.Metrics.Refpages;
                    result.Pages = ahrefs.Metrics.Pages;
                    result.Text = ahrefs.Metrics.Text;
                    result.Image = ahrefs.Metrics.Image;
                    result.Sitewide = ahrefs.Metrics.Sitewide;
                    result.Not_Sitewide = ahrefs.Metrics.Not_Sitewide;
                    result.Nofollow = ahrefs.Metrics.Nofollow;
                    result.Dofollow = ahrefs.Metrics.Dofollow;
                    result.Redirect = ahrefs.Metrics.Redirect;
                    result.Canonical = ahrefs.Metrics.Canonical;
                    result.Gov = ahrefs.Metrics.Gov;
                    result.Edu = ahrefs.Metrics.Edu;
                    result.Html_Pages = ahrefs.Metrics.Html_Pages;
                    result.Links_Internal = ahrefs.Metrics.Links_Internal;
                    result.Links_External = ahrefs.Metrics.Links_External;

                    result.ISVALID = true;
                }
            }
            else if (Constants.RANK_KEYS.Contains(parameter)) // rank
            {
                var ahrefs = GetAhrefsData<AhrefsRankData>(String.Format(Constants.API_AHREFS_RANK_QUERY, Uri.EscapeDataString(url.Url), GetMode(), _api_key), proxy);
                if (ahrefs != null && ahrefs.Pages != null)
                {
                    // The rank response may list several pages; only one whose Url equals the
                    // requested string exactly counts, and the first such match is used, so a URL
                    // written differently by the API leaves the result invalid.
                    var pages = ahrefs.Pages.Where(x => x.Url == url.Url);
                    if (pages != null && pages.Count() > 0)
                    {
                        result.Rank = pages.First().Ahrefs_Rank;

                        result.ISVALID = true;
                    }
                }
            }


            return result;
        }

        public static AhrefsSubscriptionInfo GetSubscriptionInfo(string apiKey)
        {
            // Uses no proxy and the shared timeout, and returns null when the request or parsing
            // fails.
            return GetAhrefsData<AhrefsSubscriptionInfo>(String.Format(Constants.API_SUBSCRIPTION_INFO_QUERY, apiKey));
        }

        private string GetMode()
        {
            // Unknown enum values fall through to the default case and are sent as domain mode.
            switch (_mode)
            {
                default:
                case MODE.DOMAIN:
                    return "domain";
                case MODE.URL:
                    return "exact";
                case MODE.PREFIX:
                    return "prefix";
                case MODE.SUBDOMAIN:
                    return "subdomains";
            }
        }

        /// <summary>
        /// Downloads and deserializes with the shared timeout, through the proxy when one is
        /// given. Every exception is swallowed, and an empty body also yields null, so callers
        /// must check for null.
        /// </summary>
        private static T GetAhrefsData<T>(string query, WebProxy proxy = null) where T : class
        {
            try
            {
                string result = string.Empty;

                using (var webClient = new WebDownload(_timeout, proxy))
                    result = webClient.DownloadString(query);

                // Json.NET matches JSON names to properties ignoring case, so a field such as
                // domain_rating fills Domain_Rating; JSON members that are absent leave the
                // property at its default value.
                if (!string.IsNullOrEmpty(result))
                    return JsonConvert.DeserializeObject<T>(result);
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
