/*
 * Data-contract shapes for the JSON reply of the domain_info method, where the counts sit under
 * "result".
 */
using System.Runtime.Serialization;

namespace Checker.Service.Serpstat.Models
{
    [DataContract]
    public class SerpstatDomainInfoData
    {
        /// <summary>
        /// Stays null when the reply has no "result" object; reading its counts then throws, and
        /// GetSerpstatData turns that into an invalid result.
        /// </summary>
        [DataMember(Name = "result")]
        public SerpstatDomainInfoDataItem Result { get; set; }
    }

    [DataContract]
    public class SerpstatDomainInfoDataItem
    {
        [DataMember(Name = "keywords")]
        public int? KeywordsCount { get; set; }

        [DataMember(Name = "traff")]
        public long? TraffCount { get; set; }

        [DataMember(Name = "ad_keywords")]
        public int? AdKeywordsCount { get; set; }
    }
}
