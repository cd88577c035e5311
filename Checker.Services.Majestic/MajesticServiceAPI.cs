/*
 * Wraps the remote SEO API client: builds request parameters, sends one command per call with the
 * stored app key and access token, and copies selected columns of the returned table into
 * MajesticData. The single-url overload uses the GetHostedDomains command, while the array
 * overload sends every url in one GetIndexItemInfo request and matches result rows back to urls by
 * their prepared form. Both overloads swallow every exception, so a failed request, a non-OK
 * response or a missing table shows up only as an invalid result or a null array. _scope decides
 * how each url is reduced before it is sent.
 */
using Checker.Services.Majestic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Checker.Utils.WebUtils;
using MajesticSEO.External.RPC;
using Checker.Common.Models;

namespace Checker.Services.Majestic
{
    public class MajesticServiceAPI
    {
        #region Vars
        private string _serviceKey = string.Empty;
        private string _appApiKey = string.Empty;
        private string _accessToken = string.Empty;
        private string _endpoint = "http://enterprise.majesticseo.com/api_command";
        /// <summary>
        /// Fixed at construction; GetPrepareUrl reads it for every url sent and for every row
        /// match.
        /// </summary>
        private SCOPE _scope;
        #endregion

        #region Construct
        public MajesticServiceAPI(string serviceKey, string appApiKey, string accessToken, SCOPE scope)
        {
            _serviceKey = serviceKey;
            _appApiKey = appApiKey;
            _accessToken = accessToken;
            _scope = scope;
        }
        #endregion

        #region Methods
        public MajesticData GetMajesticData(UrlAnalysis url, string[] parameters)
        {
            MajesticData output = new MajesticData();
            try
            {
                Dictionary<string, string> dic_parameters = new Dictionary<string, string>();
                dic_parameters.Add("Domain", ClearLink.Clear(url.Url));
                dic_parameters.Add("datasource", "fresh");
                // GetResultTableRows returns null on a non-OK response, so the chained call throws
                // and the catch leaves ISVALID false.
                Dictionary<string, string> row = GetResultTableRows("GetHostedDomains", dic_parameters).
                                                                                GetTableForName("DomainsOnIP").GetTableParams();

                SetHostedDomainsData(output, row, parameters);
                // Reached only when the table was read and copied without an exception.
                output.ISVALID = true;
            }
            catch { }
            return output;
        }

        public MajesticData[] GetMajesticData(UrlAnalysis[] urls, string[] parameters)
        {
            try
            {
                Dictionary<string, string> dic_parameters = new Dictionary<string, string>();

                // Example: three urls give item0, item1 and item2, plus items=3.
                for (int i = 0; i < urls.Length; i++)
                    dic_parameters.Add("item" + i, GetPrepareUrl(urls[i].Url));

                dic_parameters.Add("items", urls.Length.ToString());

                dic_parameters.Add("datasource", "fresh");
                Response response = GetResultTableRows("GetIndexItemInfo", dic_parameters);

                List<MajesticData> majestic_results = new List<MajesticData>();
                List<Dictionary<string, string>> rows = response.GetTableForName("Results").GetTableRows();

                foreach (UrlAnalysis url in urls)
                {
                    // Rows are matched by comparing the Item column, case-sensitively, with the
                    // same prepared string that was sent; a url with no such row makes row null,
                    // and indexing it ends in the catch, so the whole batch returns null.
                    Dictionary<string, string> row = rows.Where(x => string.Compare(x["Item"],
                                                                    GetPrepareUrl(url.Url)) == 0).FirstOrDefault();

                    MajesticData data = new MajesticData();
                    data.ID = url.ID;
                    data.KEY = _serviceKey;
                    // URL holds the prepared form, such as a bare host under SUBDOMAIN, not the
                    // url as queued.
                    data.URL = row["Item"];
                    data.PARAMETERS = parameters.Where(x => url.Parameters.Contains(x)).ToArray();

                    // Intersect keeps the order of url.Parameters and drops duplicates.
                    IEnumerable<string> selected_params = url.Parameters.Intersect(parameters);
                    this.SetIndexItemInfoData(data, row, selected_params.ToArray());

                    majestic_results.Add(data);
                    // Set after Add but on the same object, so the listed result is marked valid
                    // too.
                    data.ISVALID = true;
                }
                return majestic_results.ToArray();
            }
            catch { }
            return null;
        }

        /// <summary>
        /// SUBDOMAIN sends only the host of an absolute url, URL sends it unchanged, and
        /// ROOT_DOMAIN passes the host to RootDomainHelper. A relative or malformed url makes the
        /// Uri constructor throw, which the calling overload catches.
        /// </summary>
        private string GetPrepareUrl(string url)
        {
            switch (_scope)
            {
                case SCOPE.ROOT_DOMAIN: return RootDomainHelper.GetRootDomain(new Uri(url).Host);
                case SCOPE.SUBDOMAIN: return new Uri(url).Host;
                case SCOPE.URL: return url;
            }
            // Reached only for a SCOPE value outside the three named ones; it falls back to the
            // root domain.
            return RootDomainHelper.GetRootDomain(new Uri(url).Host);
        }

        private Response GetResultTableRows(string command, Dictionary<string, string> dic_parameters)
        {
            // A new client is created for each command; nothing is shared between calls.
            APIService client = new APIService(_appApiKey, _endpoint);
            Response response = client.ExecuteOpenAppRequest(command, dic_parameters, this._accessToken);
            // Null signals a non-OK response; callers dereference it inside their own try blocks.
            return response.IsOK() ? response : null;
        }

        /// <summary>
        /// Copies only the selected metrics that appear in the row; keys with no case here are
        /// ignored.
        /// </summary>
        private void SetIndexItemInfoData(MajesticData data, Dictionary<string, string> row, string[] selected_params)
        {
            foreach (string param in selected_params)
            {
                switch (param)
                {
                    case "c57ec23f":
                        // Each break follows its if rather than belonging to it, so a missing
                        // column leaves the property null and moves on to the next key.
                        if (row.Keys.Contains(Constants.EXT_BACK_LINKS))
                            data.ExtBacklinks = GetParsedLong(row[Constants.EXT_BACK_LINKS]); break;
                    case "44efdfd9":
                        if (row.Keys.Contains(Constants.REF_DOMAINS))
                            data.RefDomains = GetParsedLong(row[Constants.REF_DOMAINS]); break;
                    case "12676024":
                        if (row.Keys.Contains(Constants.CITATION_FLOW))
                            data.CitationFlow = GetParsedInt(row[Constants.CITATION_FLOW]); break;
                    case "d275f029":
                        if (row.Keys.Contains(Constants.REF_IPS))
                            data.ReferringIPs = GetParsedInt(row[Constants.REF_IPS]); break;
                    case "0fca571a":
                        if (row.Keys.Contains(Constants.REF_SUB_NETS))
                            data.ReferringSubnets = GetParsedInt(row[Constants.REF_SUB_NETS]); break;
                    case "cf5345e2":
                        if (row.Keys.Contains(Constants.TRUST_FLOW))
                            data.TrustFlow = GetParsedInt(row[Constants.TRUST_FLOW]); break;
                    case "916eac38":
                        if (row.Keys.Contains(Constants.INDEXED_URLS))
                            data.IndexedURLs = GetParsedLong(row[Constants.INDEXED_URLS]); break;
                    case "e54842e5":
                        if (row.Keys.Contains(Constants.REF_DOMAINS_EDU))
                            data.RefDomainsEDU = GetParsedInt(row[Constants.REF_DOMAINS_EDU]); break;
                    case "e18f01b3":
                        if (row.Keys.Contains(Constants.EXT_BACK_LINKS_EDU))
                            data.ExtBackLinksEDU = GetParsedInt(row[Constants.EXT_BACK_LINKS_EDU]); break;
                    case "0ae97a0a":
                        if (row.Keys.Contains(Constants.REF_DOMAINS_GOV))
                            data.RefDomainsGOV = GetParsedInt(row[Constants.REF_DOMAINS_GOV]); break;
                    case "2aa653d1":
                        if (row.Keys.Contains(Constants.EXT_BACK_LINKS_GOV))
                            data.ExtBackLinksGOV = GetParsedInt(row[Constants.EXT_BACK_LINKS_GOV]); break;
                    case "889ec8da":
                        if (row.Keys.Contains(Constants.OUT_DOMAINS_EXTERNAL))
                            data.OutDomainsExternal = GetParsedInt(row[Constants.OUT_DOMAINS_EXTERNAL]); break;
                    case "a0d06d12":
                        if (row.Keys.Contains(Constants.OUT_LINKS_EXTERNAL))
                            data.OutLinksExternal = GetParsedInt(row[Constants.OUT_LINKS_EXTERNAL]); break;
                    case "cb8de126":
                        if (row.Keys.Contains(Constants.OUT_LINKS_INTERNAL))
                            data.OutLinksInternal = GetParsedInt(row[Constants.OUT_LINKS_INTERNAL]); break;
                }
            }
        }

        /// <summary>
        /// Same pattern as SetIndexItemInfoData, for the three hosted-domain keys.
        /// </summary>
        private void SetHostedDomainsData(MajesticData data, Dictionary<string, string> row, string[] selected_params)
        {
            foreach (string param in selected_params)
            {
                switch (param)
                {
                    case "2bce0052":
                        if (row.Keys.Contains(Constants.TOTAL_DOMAINS))
                            data.TotalDomains = GetParsedInt(row[Constants.TOTAL_DOMAINS]); break;
                    case "788d4d92":
                        if (row.Keys.Contains(Constants.TOTAL_EXT_BACK_LINKS))
                            data.TotalExtBackLinks = GetParsedLong(row[Constants.TOTAL_EXT_BACK_LINKS]); break;
                    case "d482055f":
                        if (row.Keys.Contains(Constants.TOTAL_REF_DOMAINS))
                            data.TotalRefDomains = GetParsedInt(row[Constants.TOTAL_REF_DOMAINS]); break;
                }
            }
        }

        /// <summary>
        /// TryParse fails on null, empty, non-numeric or out-of-range text, so such values stay
        /// null; for example 3000000000 parses here but not in GetParsedInt.
        /// </summary>
        private long? GetParsedLong(string value)
        {
            long result;
            if (long.TryParse(value, out result))
                return result;

            return null;
        }

        /// <summary>
        /// Example: 2147483648 exceeds int.MaxValue and yields null.
        /// </summary>
        private int? GetParsedInt(string value)
        {
            int result;
            if (int.TryParse(value, out result))
                return result;
            return null;
        }
        #endregion
    }
}
