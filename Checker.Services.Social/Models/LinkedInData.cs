/*
 * Describes LinkedIn's share-count reply through data-contract names. LinkedIn.GetServiceData
 * fills only Count, using a regex over the raw reply.
 */
using System.Runtime.Serialization;

namespace Checker.Services.Social.Models
{
    [DataContract]
    class LinkedInData
    {
        [DataMember(Name = "count")]
        public int? Count { get; set; }

        [DataMember(Name = "fCnt")]
        public int? FCnt { get; set; }

        [DataMember(Name = "fCntPlusOne")]
        public int? FCntPlusOne { get; set; }
    }
}
