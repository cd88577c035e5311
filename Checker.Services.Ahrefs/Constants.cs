/*
 * Holds the parameter keys that route a request to an Ahrefs endpoint, the display labels for the
 * lookup modes, and the query templates the API client formats.
 */
using System.Collections.Generic;

namespace Checker.Services.Ahrefs
{
    public static class Constants
    {
        /// <summary>
        /// Each array is checked against the first requested parameter only; a key must appear in
        /// one list, since the client tests the lists in a fixed order and takes the first hit.
        /// </summary>
        internal static string[] RANK_KEYS = new string[] { "b196893b" }; // ahrefs rank
        internal static string[] DOMAIN_RATING_KEYS = new string[] { "aba8a25e" }; // domain rating
        internal static string[] METRICS_EXTENDED_KEYS = new string[] { "d8aef9a0", "8c79bcef", "6cd7165c", "f89aa113" }; // metrics_extended
        internal static string[] METRICS_KEYS = new string[] { "65dea522", "14264542", "c9b3932f", "343c48a9", // metrics
            "61ba53e7", "30d6c87a", "afba89ff", "e2f4099a", 
            "ed9b7bac", "1f92feb7", "79f8fd0d", "0287aa8c", 
            "e6e0a98e", "b6988a69", "e1e655de", "aa509e9a" };

        public static Dictionary<string, MODE> AhrefsModes = new Dictionary<string, MODE>()
        {
            { "URL: Exact URL", MODE.URL },
            { "Prefix: domain/path/*", MODE.PREFIX },
            { "Domain without subdomains: domain/*", MODE.DOMAIN },
            { "Domain with all its subdomains: *.domain/*", MODE.SUBDOMAIN },
        };

        /// <summary>
        /// {0} takes the escaped target, {1} the mode word from the client and {2} the API token;
        /// the subscription query takes only the token, at {0}.
        /// </summary>
        internal const string API_AHREFS_RANK_QUERY = "https://apiv2.ahrefs.com/?from=ahrefs_rank&target={0}&mode={1}&limit=3&output=json&token={2}";
        internal const string API_DOMAIN_RATING_QUERY = "https://apiv2.ahrefs.com/?from=domain_rating&target={0}&mode={1}&limit=3&output=json&token={2}";
        internal const string API_METRICS_QUERY = "https://apiv2.ahrefs.com/?from=metrics&target={0}&mode={1}&limit=3&output=json&token={2}";
        internal const string API_METRICS_EXTENDED_QUERY = "https://apiv2.ahrefs.com/?from=metrics_extended&target={0}&mode={1}&limit=3&output=json&token={2}";
        internal const string API_SUBSCRIPTION_INFO_QUERY = "https://apiv2.ahrefs.com/?from=subscription_info&output=json&token={0}";
    }
}
