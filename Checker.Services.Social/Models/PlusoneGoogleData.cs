/*
 * Holds the +1 count that PlusoneGoogle parses, or null when none could be read.
 */
namespace Checker.Services.Social.Models
{
    internal class PlusoneGoogleData
    {
        public int? Like { get; set; }
    }
}
