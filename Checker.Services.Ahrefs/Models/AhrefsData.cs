/*
 * Carries one URL's outcome back through the result event, with one nullable property for every
 * metric any endpoint supplies.
 */
using Checker.Common;
using Checker.Common.Interfaces;
using Checker.Common.Models;

namespace Checker.Services.Ahrefs.Models
{
    public class AhrefsData : IResult
    {
        public int ID { get; set; }
        public string KEY { get; set; }
        public string[] PARAMETERS { get; set; }
        /// <summary>
        /// Set true only after the chosen endpoint's response section was parsed; the service's
        /// retry loop stops on it.
        /// </summary>
        public bool ISVALID { get; set; } = false;

        /// <summary>
        /// A single request fills only its own endpoint's group, so the other endpoints' properties
        /// stay null; a field missing from the JSON gives 0 here, not null.
        /// </summary>
        public int? Rank { get; set; }
        public int? Domain_Rating { get; set; }

        public long? Backlinks { get; set; }
        public long? Refpages { get; set; }
        public int? Pages { get; set; }
        public long? Text { get; set; }
        public long? Image { get; set; }
        public int? Sitewide { get; set; }
        public long? Not_Sitewide { get; set; }
        public long? Nofollow { get; set; }
        public long? Dofollow { get; set; }
        public int? Redirect { get; set; }
        public int? Canonical { get; set; }
        public int? Gov { get; set; }
        public int? Edu { get; set; }
        public int? Html_Pages { get; set; }
        public int? Links_Internal { get; set; }
        public int? Links_External { get; set; }
        public int? Refdomains { get; set; }

        public int? Refclass_C { get; set; }
        public int? Refips { get; set; }
        public int? Linked_Root_Domains { get; set; }
    }
}
