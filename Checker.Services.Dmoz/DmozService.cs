/*
 * Checks a domain against the DMOZ directory search and reports the result as a DmozData. For each
 * URL, GetAnalysisData retries GetDmozData up to the configured attempt count. Each attempt
 * fetches the search page for the cleaned domain, reads the category and site counts from its
 * headings, then pages through the results looking for a link to the domain. After the loop,
 * NewResult is raised with the URL's ID, the service key and the URL's parameters.
 */
using Checker.Common;
using Checker.Common.Interfaces;
using Checker.Common.Models;
using Checker.Models;
using Checker.Services.Dmoz.Models;
using Checker.Utils.WebUtils;
using HtmlAgilityPack;
using System;
using System.Linq;
using System.Net;

namespace Checker.Services.Dmoz
{
    public class DmozService : BasicAnalysis, IAnalysis
    {
        /// <summary>
        /// {0} takes the escaped domain; in the paging query {1} is the start offset, which
        /// CheckSiteInCatalog steps by 20.
        /// </summary>
        private const string _dmoz_query = "http://search.dmoz.org/search/?q={0}";
        private const string _dmoz_next_query = "http://search.dmoz.org/search/?q={0}&start={1}";

        private const string _dmozSitesXpath = "//div[@class='site-url']/a";
        private const string _dmozCategoriesXpath = "//ol[@class='dir']/li/a";

        public override event Action<IResult> NewResult;

        public DmozService(string key)
        {
            _service_key = key;
        }

        /// <summary>
        /// Stores the settings in base-class fields and sizes the thread array to the thread count;
        /// no threads are started here.
        /// </summary>
        public void Initialize(int count_threads, int delay_between_requests, int attempts_count,
            ProxyProvider proxy_provider = null)
        {
            _threads_count = count_threads;
            _threads = new System.Threading.Thread[_threads_count];
            _proxy_provider = proxy_provider;
            _delay_between_requests = delay_between_requests;
            _attempts_count = attempts_count;
        }

        protected override void GetAnalysisData(UrlAnalysis url)
        {
            DmozData dmoz_data = null;
            // Counts down from _attempts_count, so a value of 0 or less makes no request; each
            // attempt asks GetWebProxy for a proxy again.
            for (int i = _attempts_count; i > 0; i--)
            {
                dmoz_data = GetDmozData(url.Url, GetWebProxy(_service_key));
                if ((dmoz_data != null && dmoz_data.ISVALID) || _flag_stop)
                    break;
            }
            // If every attempt returned null, an empty DmozData is sent, with ISVALID false and
            // all counts null.
            if (dmoz_data == null)
                dmoz_data = new DmozData();
            dmoz_data.ID = url.ID;
            dmoz_data.KEY = _service_key;
            dmoz_data.PARAMETERS = url.Parameters;
            NewResult.Invoke(dmoz_data);
        }

        private DmozData GetDmozData(string link, WebProxy proxy)
        {
            try
            {
                if (String.IsNullOrEmpty(link))
                    return null;
                // Searches with the cleaned domain rather than the raw link; any exception from
                // cleaning, fetching or parsing yields null, which lets the caller retry.
                var domain = ClearLink.Clear(link);
                var html = ExecuteWebClient(string.Format(_dmoz_query, Uri.EscapeDataString(domain)), proxy);

                return ParseDmozContent(domain, html, proxy);
            }
            catch { }
            return null;
        }

        private DmozData ParseDmozContent(string domain, string html, WebProxy proxy)
        {
            var result = new DmozData();
            if (String.IsNullOrEmpty(html))
                return result;
            // A page that mentions the domain anywhere counts as valid, and its counts start at 0
            // instead of null.
            if (html.Contains(domain))
            {
                result.ISVALID = true;
                result.CountCategories = 0;
                result.CountSites = 0;
            }
            var doc = new HtmlDocument();
            try
            {
                doc.LoadHtml(html);
                var countElements = doc.DocumentNode.SelectNodes("//h3");
                if (countElements != null)
                {
                    // Uses the second and third h3 headings; a missing one leaves its count as it
                    // is.
                    var categories_heading = countElements.ElementAtOrDefault(1);

                    // Takes the text after the first "of" and strips ")", "." and ","; for example
                    // "(1-20 of 1,234)" gives 1234. A failed parse lands in the catch below, which
                    // clears ISVALID.
                    if (categories_heading != null)
                        result.CountCategories = Int32.Parse(categories_heading.InnerText.Substring(categories_heading.InnerText.IndexOf("of") + 2).Replace(")", "").Replace(".", "").Replace(",", "").Trim());

                    var sites_heading = countElements.ElementAtOrDefault(2);
                    if (sites_heading != null)
                        result.CountSites = Int32.Parse(sites_heading.InnerText.Substring(sites_heading.InnerText.IndexOf("of") + 2).Replace(")", "").Replace(".", "").Replace(",", "").Trim());
                }
                // InCatalog stays null unless the site count was set, either from the heading or
                // from the default of 0 for a page that mentions the domain.
                if (result.CountSites.HasValue)
                    result.InCatalog = CheckSiteInCatalog(proxy, domain, doc.DocumentNode, 0, result.CountSites.Value);
            }
            catch { result.ISVALID = false; }

            return result;
        }
        private bool CheckSiteInCatalog(WebProxy proxy, string domain, HtmlNode root, int index, int countSites)
        {
            var hrefs = root.SelectNodes(String.Format(_dmozSitesXpath, domain));
            if (hrefs == null)
                return false;
            // Strips scheme and www from each result link, then compares it to the domain ignoring
            // case; a link with no href becomes null before cleaning.
            if (hrefs.Select(x =>
            {
                if (x.Attributes["href"] == null)
                    return null;
                return x.Attributes["href"].Value;
            }).ToArray().Select(x => ClearLink.Clear(x, ClearLinkType.HTTP_WWW)).Any(x => String.Compare(x, domain, true) == 0))
                return true;
            // Fetches the next page while the offset is below the site count; with 45 sites the
            // offsets fetched are 20, 40 and 60, and the search stops once the offset reaches 60.
            if (index < countSites)
            {
                index += 20;
                var newHtml = base.ExecuteWebClient(string.Format(_dmoz_next_query, Uri.EscapeDataString(domain), index), proxy);
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(newHtml);
                return CheckSiteInCatalog(proxy,domain, doc.DocumentNode, index, countSites);
            }
            return false;
        }
    }
}
