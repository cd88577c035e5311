/*
 * Response shape for the domain rating endpoint, read through the nested Domain object.
 */
namespace Checker.Services.Ahrefs.Models
{
    public class AhrefsDomainRatingData
    {
        public DomainRating Domain { get; set; }
    }
    public class DomainRating
    {
        public int Domain_Rating { get; set; }
    }
}
