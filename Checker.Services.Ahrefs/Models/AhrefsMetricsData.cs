/*
 * Response shape for the metrics endpoint. The client copies all sixteen counts from Metrics into
 * AhrefsData one by one, so a property added here must also be copied there. A null Metrics leaves
 * the result invalid.
 */
namespace Checker.Services.Ahrefs.Models
{
    public class AhrefsMetricsData
    {
        public MetricsData Metrics { get; set; }
    }

    public class MetricsData
    {
        public long Backlinks { get; set; }
        public long Refpages { get; set; }
        public int Pages { get; set; }
        public long Text { get; set; }
        public long Image { get; set; }
        public int Sitewide { get; set; }
        public long Not_Sitewide { get; set; }
        public long Nofollow { get; set; }
        public long Dofollow { get; set; }
        public int Redirect { get; set; }
        public int Canonical { get; set; }
        public int Gov { get; set; }
        public int Edu { get; set; }
        public int Html_Pages { get; set; }
        public int Links_Internal { get; set; }
        public int Links_External { get; set; }
    }
}
