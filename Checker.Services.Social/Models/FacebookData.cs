/*
 * Holds one page's link statistics as FacebookApi reads them from XML. A count stays null when its
 * element is absent and becomes 0 when its text is unreadable.
 */
namespace Checker.Services.Social.Models
{
    public class FacebookData
    {
        public string Url { get; set; }
        public string NormalizeUrl { get; set; }
        public int? ShareCount { get; set; }
        public int? LikeCount { get; set; }
        public int? CommentCount { get; set; }
        public int? TotalCount { get; set; }
        public int? ClickCount { get; set; }
        public string CommentsFbid { get; set; }
        public int? CommentsBoxCount { get; set; }
    }
}
