/*
 * Scrapes a site's statistics page and turns it into an AlexaData result. GetAnalysisData, the
 * hook the BasicAnalysis base calls, retries GetAlexaData until it gets valid data, runs out of
 * attempts or the stop flag is set. GetAlexaData fetches the page through the base web client and
 * parses the stats table with HtmlAgilityPack XPath queries, using ParseTraffRank for the local
 * rank and country flag. Initialize fills the base-class settings, including the attempt count the
 * retry loop reads.
 */
using Checker.Common;
using Checker.Common.Interfaces;
using Checker.Common.Models;
using Checker.Models;
using Checker.Services.Alexa.Models;
using Checker.Utils.CountrysFlags;
using Checker.Utils.WebUtils;
using HtmlAgilityPack;
using System;
using System.Linq;
using System.Net;

namespace Checker.Services.Alexa
{
    public class AlexaService : BasicAnalysis, IAnalysis
    {
        #region Private Fields

        private CountrysFlags _countrys_flags;
        private const string _alexa_query = "http://www.alexa.com/minisiteinfo/{0}"; //'{0}' is the cleared site address. Only 'www.site.com'
        /// <summary>
        /// SelectSingleNode on this path returns only the first row, so the cell queries below
        /// search within that one row.
        /// </summary>
        private const string _tableXpath = "//table[@id='siteStats']/tbody/tr";
        private const string _alexaRankXpath = "td[div[@class='label' and contains(text(), \"Alexa Traffic Rank\")]]/div/a";
        private const string _traffRankInXPath = "td[div[@class='label' and contains(text(), 'Traffic Rank in')]]";
        private const string _siteLinkingInXPath = "td[div[@class='label' and contains(text(), 'Sites Linking In')]]/div/a";

        #endregion Private Fields

        #region Public Constructors

        public AlexaService(string key)
        {
            _service_key = key;
            _countrys_flags = new CountrysFlags();
        }

        #endregion Public Constructors

        public override event Action<IResult> NewResult;

        #region Public Methods

        public void Initialize(int count_threads, int delay_between_requests, int attempts_count, ProxyProvider proxy_provider = null)
        {
            _threads_count = count_threads;
            _threads = new System.Threading.Thread[_threads_count];
            _proxy_provider = proxy_provider;
            _delay_between_requests = delay_between_requests;
            _attempts_count = attempts_count;
        }

        #endregion Public Methods

        #region Protected Methods

        protected override void GetAnalysisData(UrlAnalysis url)
        {
            // The loop runs at most _attempts_count times. With zero attempts no request is made,
            // and this empty, invalid result is still reported.
            AlexaData data = new AlexaData();

            //attempts count goes from parent class
            for (int i = _attempts_count; i > 0; i--)
            {
                data = GetAlexaData(url.Url, base.GetWebProxy(_service_key));
                if (data.ISVALID || _flag_stop)
                    break;
            }

            // The result is stamped and raised even when every attempt failed, so the consumer
            // gets one result per input, with ISVALID false on failure.
            data.ID = url.ID;
            data.KEY = _service_key;
            data.PARAMETERS = url.Parameters;
            NewResult(data);
        }

        #endregion Protected Methods

        #region Private Methods

        private AlexaData GetAlexaData(string url, WebProxy proxy)
        {
            //prepare
            AlexaData data = new AlexaData();

            try
            {
                int result;
                HtmlDocument doc = new HtmlDocument();
                //load page data
                string pageData = base.ExecuteWebClient(string.Format(_alexa_query,
                    ClearLink.Clear(url)), proxy);

                // An empty page returns invalid data, which lets the caller's loop try again.
                if (string.IsNullOrEmpty(pageData))
                    return data;

                //html load
                doc.LoadHtml(pageData);

                //main table
                HtmlNode mainTable = doc.DocumentNode.SelectSingleNode(_tableXpath);
                // ISVALID depends only on finding the table. It is set even if none of the figures
                // below parse.
                if (mainTable != null)
                {
                    //Alexa rank
                    var alexaRankNode = mainTable.SelectSingleNode(_alexaRankXpath);
                    // Commas are stripped before parsing, so "1,234" becomes 1234. If the node is
                    // missing or does not parse, GlobalRank stays null.
                    if (alexaRankNode != null && int.TryParse(alexaRankNode.InnerText.Replace(",", ""), out result))
                        data.GlobalRank = result;

                    //Local rank
                    var localRankNode = mainTable.SelectSingleNode(_traffRankInXPath);
                    this.ParseTraffRank(localRankNode, data);

                    //Sites Linking In
                    var sitesLinkingNode = mainTable.SelectSingleNode(_siteLinkingInXPath);
                    if (sitesLinkingNode != null)
                    {
                        // When parsing fails, TryParse sets result to 0, so SitesLinking becomes 0
                        // rather than staying null.
                        int.TryParse(sitesLinkingNode.InnerText.Replace(",", ""), out result);
                        data.SitesLinking = result;
                    }

                    data.ISVALID = true;
                }
            }
            catch
            { }

            // An exception thrown before ISVALID is set leaves it false, so the caller retries.
            return data;
        }

        private void ParseTraffRank(HtmlNode node, AlexaData data)
        {
            //Local rank
            if (node == null)
                return;

            try
            {
                int result;
                String countryName = String.Empty;

                //0 - rank value
                //1 - country
                var rankNodes = node.SelectNodes("div/a");
                // The cell is expected to hold the rank link first and the country link second.
                // With fewer than two links, LocalRank and Flag are left unset.
                if (rankNodes != null && rankNodes.Count >= 2)
                {
                    int.TryParse(rankNodes[0].InnerText.Replace(",", ""), out result);
                    // The country name is lowercased and trimmed before it is used to look up the
                    // flag image.
                    countryName = rankNodes[1].InnerText.ToLower().Trim();

                    data.LocalRank = result;

                    data.Flag = this._countrys_flags.GetFlagImage(countryName);
                }
            }
            catch
            {
            }
        }

        #endregion Private Methods
    }
}
