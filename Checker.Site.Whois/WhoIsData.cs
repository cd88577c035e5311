/*
 * Result record for one URL's WHOIS lookup, carrying its ID, service key, parameters, validity
 * flag and parsed dates.
 */
using System;
using Checker.Common.Interfaces;

namespace Checker.Site.Whois
{
    public class WhoIsData : IResult
    {
        public int ID { get; set; }
        public string KEY { get; set; }
        public string[] PARAMETERS { get; set; }

        /// <summary>
        /// Корректный ли сайт
        /// </summary>
        public bool ISVALID { get; set; }

        /// <summary>
        /// Null when no matching line held a parsable date.
        /// </summary>
        public DateTime? Created { get; set; }
        public DateTime? Expires { get; set; }

        public WhoIsData()
        {
        }
    }
}
