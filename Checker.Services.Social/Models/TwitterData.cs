/*
 * Maps Twitter's JSON share-count reply onto properties by data-member name. SocialServices reads
 * only Count and copies it into Tweets.
 */
using System.Runtime.Serialization;

namespace Checker.Services.Social.Models
{
    [DataContract]
    public class TwitterData
    {
        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "count")]
        public int? Count { get; set; }

        [DataMember(Name = "tracked")]
        public int? Tracked { get; set; }

        [DataMember(Name = "historic")]
        public int? Historic { get; set; }        
    }
}
