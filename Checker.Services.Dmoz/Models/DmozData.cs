/*
 * Holds one DMOZ check: the request's ID, key and parameters, whether the page was valid, and
 * counts and a catalog flag that stay null when not found.
 */
using Checker.Common.Interfaces;

namespace Checker.Services.Dmoz.Models
{
    public class DmozData : IResult
    {
        public int ID { get; set; }
        public string KEY { get; set; }
        public string[] PARAMETERS { get; set; }

        public bool ISVALID { get; set; }

        public int? CountSites { get; set; }
        public int? CountCategories { get; set; }
        public bool? InCatalog { get; set; }

    }
}
