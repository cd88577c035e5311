/*
 * Carries one url's Majestic metrics as an IResult: ID, KEY and PARAMETERS tie it to the request
 * and service, and ISVALID marks a lookup that completed.
 */
using Checker.Common.Interfaces;

namespace Checker.Services.Majestic.Models
{
    public class MajesticData: IResult
    {
        public int ID { get; set; }
        public string KEY { get; set; }
        public string[] PARAMETERS { get; set; }
        public bool ISVALID { get; set; }
        
        /// <summary>
        /// Set only by the batch lookup, to the prepared form that was matched in the response.
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// Metrics are nullable: null means not requested, absent from the response row, or not
        /// parseable.
        /// </summary>
        public int? CitationFlow { get; set; }
        public int? TrustFlow { get; set; }
        public long? ExtBacklinks { get; set; }
        public long? RefDomains { get; set; }
        public int? ReferringIPs { get; set; }
        public int? ReferringSubnets { get; set; }
        public long? IndexedURLs { get; set; }
        public int? RefDomainsEDU { get; set; }
        public int? ExtBackLinksEDU { get; set; }
        public int? RefDomainsGOV { get; set; }
        public int? ExtBackLinksGOV { get; set; }
        public int? OutDomainsExternal { get; set; }
        public int? OutLinksExternal { get; set; }
        public int? OutLinksInternal { get; set; }

        #region Hosted Domains
        /// <summary>
        /// Filled only by the hosted-domains lookup.
        /// </summary>
        public int? TotalDomains { get; set; }
        public long? TotalExtBackLinks { get; set; }
        public int? TotalRefDomains { get; set; }
        #endregion
    }
}
