/*
 * Regex patterns and a default scheme prefix for checking link text; UrlInfo adds the prefix when
 * a link lacks one.
 */
namespace Checker.Utils.WebUtils
{
    public class Constants
    {
        public const string HttpReg = @"^\w{3,5}://";

        public const string WWW_Reg = @"www\.";
        public const string UrlValidReg = @"[\d\w-]{2,60}\.\w{1,4}";

        public const string Http = "http://";
    }
}
