using Checker.Common.Interfaces;

namespace Checker.Services.Social.Models
{
    /// <summary>
    /// One page's result. ID, KEY and PARAMETERS identify the page and request; only the counts of
    /// the queried networks are set.
    /// </summary>
    public class SocialData : IResult
    {
        public int ID { get; set; }

        public string KEY { get; set; }

        public string[] PARAMETERS { get; set; }

        /// <summary>
        /// True when each queried network answered, even if the count itself could not be read.
        /// </summary>
        public bool ISVALID { get; set; }

        public int? FBShareCount { get; set; }

        public int? FBLikeCount { get; set; }

        public int? FBCommentCount { get; set; }

        public int? FBTotalCount { get; set; }

        public int? FBClickCount { get; set; }

        public int? Tweets { get; set; }

        public int? PlusoneGoogleLike { get; set; }

        public int? LinkedInLikeCount { get; set; }

        public int? PinterestLikeCount { get; set; }
    }
}
