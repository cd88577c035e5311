/*
 * Holds the Pinterest count that SocialServices copies into PinterestLikeCount.
 */
namespace Checker.Services.Social.Models
{
    public class PinterestData
    {
        public int? Count { get; set; }
    }
}
