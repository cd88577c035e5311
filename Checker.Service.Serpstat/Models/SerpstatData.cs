/*
 * Holds one URL's Serpstat outcome: the identity fields of IResult plus nullable counts that stay
 * null when their parameter was not requested or the API omitted them.
 */
using Checker.Common.Interfaces;

namespace Checker.Service.Serpstat.Models
{
    public class SerpstatData : IResult
    {
        public int ID { get; set; }

        public string KEY { get; set; }

        public string[] PARAMETERS { get; set; }

        /// <summary>
        /// Set to true only after at least one API call succeeded and no later step threw.
        /// </summary>
        public bool ISVALID { get; set; }

        public int? KeywordsCount { get; set; }

        public long? TraffCount { get; set; }

        public int? AdKeywordsCount { get; set; }

        public int? SuggestionsCount { get; set; }
    }
}
