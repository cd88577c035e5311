/*
 * Holds the lookup tables the Majestic service uses: scope labels, the column names read from API
 * result rows, and the opaque parameter keys. Those keys pick which columns are copied into
 * results and which API command a run uses.
 */
using System.Collections.Generic;

namespace Checker.Services.Majestic
{
    public enum SCOPE { ROOT_DOMAIN, SUBDOMAIN, URL}

    public static class Constants
    {
        #region Index Item Info
        /// <summary>
        /// Maps text labels to SCOPE values; the default string comparer makes lookups exact and
        /// case-sensitive.
        /// </summary>
        public static Dictionary<string, SCOPE> MajesticScope = new Dictionary<string, SCOPE>()
        {
            {"Root Domain", SCOPE.ROOT_DOMAIN },
            {"Subdomain", SCOPE.SUBDOMAIN },
            {"URL", SCOPE.URL }
        };

        /// <summary>
        /// Column names looked up in each result row by SetIndexItemInfoData, one per index-item
        /// key handled there.
        /// </summary>
        internal const string EXT_BACK_LINKS = "ExtBackLinks";
        internal const string REF_DOMAINS = "RefDomains";
        internal const string CITATION_FLOW = "CitationFlow";
        internal const string REF_IPS = "RefIPs";
        internal const string REF_SUB_NETS = "RefSubNets";
        internal const string TRUST_FLOW = "TrustFlow";
        internal const string INDEXED_URLS = "IndexedURLs";
        internal const string REF_DOMAINS_EDU = "RefDomainsEDU";
        internal const string EXT_BACK_LINKS_EDU = "ExtBackLinksEDU";
        internal const string REF_DOMAINS_GOV = "RefDomainsGOV";
        internal const string EXT_BACK_LINKS_GOV = "ExtBackLinksGOV";
        internal const string OUT_DOMAINS_EXTERNAL = "OutDomainsExternal";
        internal const string OUT_LINKS_EXTERNAL = "OutLinksExternal";
        internal const string OUT_LINKS_INTERNAL = "OutLinksInternal";
        /// <summary>
        /// If the first configured parameter is in this list, MajesticService batches queued urls
        /// into GetIndexItemInfo requests.
        /// </summary>
        internal static string[] IndexItemInfoCommandKeys = 
            new string[]{ "12676024", "cf5345e2", "c57ec23f", "44efdfd9", "d275f029", "0fca571a", "916eac38", 
                          "e54842e5", "e18f01b3", "0ae97a0a", "2aa653d1", "889ec8da", "a0d06d12", "cb8de126"};
        #endregion

        #region Hosted Domains
        internal const string TOTAL_DOMAINS = "TotalDomains";
        internal const string TOTAL_EXT_BACK_LINKS = "TotalExtBackLinks";
        internal const string TOTAL_REF_DOMAINS = "TotalRefDomains";
        /// <summary>
        /// Keys for the hosted-domains path, read by SetHostedDomainsData.
        /// </summary>
        internal static string[] HostedDomainsCommandKeys = new string[] { "2bce0052", "788d4d92", "d482055f" };
        #endregion
    }
}
