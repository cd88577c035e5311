/*
 * Response shape for the extended metrics endpoint; its four counts are copied into AhrefsData
 * only when Metrics is present.
 */
namespace Checker.Services.Ahrefs.Models
{
    public class AhrefsMetricsExtendedData
    {
        public MetricsExtendedData Metrics { get; set; }
    }

    public class MetricsExtendedData
    {
        public int Refdomains { get; set; }
        public int Refclass_C { get; set; }
        public int Refips { get; set; }
        public int Linked_Root_Domains { get; set; }
    }
}
