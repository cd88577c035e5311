/*
 * Data-contract shapes for the keyword_info JSON reply, which carries the suggestion count under
 * "result".
 */
using System.Runtime.Serialization;

namespace Checker.Service.Serpstat.Models
{
    [DataContract]
    public class SerpstatKeywordInfoData
    {
        [DataMember(Name = "result")]
        public SerpstatKeywordInfoDataItem Result { get; set; }
    }

    [DataContract]
    public class SerpstatKeywordInfoDataItem
    {
        [DataMember(Name = "suggestions_count")]
        public int? SuggestionsCount { get; set; }
    }
}
