/*
 * Subscription info response shape, filled by the client's static lookup from a token alone.
 */
namespace Checker.Services.Ahrefs.Models
{
    public class AhrefsSubscriptionInfo
    {
        public SubscriptionInfo Info { get; set; }
    }
    public class SubscriptionInfo
    {
        public int Rows_Left { get; set; }
        public int Rows_Limit { get; set; }
        public string Subscription { get; set; }
    }
}
