/*
 * Rank response shape: a page list that the client searches for an exact URL match.
 */
namespace Checker.Services.Ahrefs.Models
{
    public class AhrefsRankData
    {
        public RankPage[] Pages { get; set; }
    }

    public class RankPage
    {
        public string Url { get; set; }
        public int Ahrefs_Rank { get; set; }
    }
}
