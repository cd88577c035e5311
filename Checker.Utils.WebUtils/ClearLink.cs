/*
 * Normalizes a URL string by applying each change selected in the ClearLinkType flags, in a fixed
 * order: scheme removal, leading www removal, fragment cut, path cut, lowercasing, trailing-slash
 * trim, then slash append. Because the steps run in this order, later steps see the output of
 * earlier ones.
 */
using System.Text.RegularExpressions;

namespace Checker.Utils.WebUtils
{
    /// <summary>
    /// Очистка адреса по флагам ClearLinkType
    /// </summary>
    public static class ClearLink
    {
        /// <summary>
        /// URL without http, last slash and WWW
        /// </summary>
        public static string Clear(string url)
        {
            return Clear(url, ClearLinkType.Domain | ClearLinkType.WOLastSlash);
        }

        public static string Clear(string url, ClearLinkType type)
        {
            // Null or empty input is returned unchanged, without trimming.
            if (string.IsNullOrEmpty(url))
                return url;

            string result = url.Trim();

            if (type.HasFlag(ClearLinkType.WOhttp))
                result = Regex.Replace(result, Constants.HttpReg, "");
            if (type.HasFlag(ClearLinkType.WOwww))
                result = Regex.Replace(result, "^" + Constants.WWW_Reg, "", RegexOptions.IgnoreCase);
            if (type.HasFlag(ClearLinkType.WOfragments) && result.IndexOf('#') >= 0)
                result = result.Substring(0, result.IndexOf('#'));
            // Хост без пути, запроса, фрагмента и порта
            if (type.HasFlag(ClearLinkType.WOpath))
                result = Regex.Replace(result, "[/?#:].*$", "");
            if (type.HasFlag(ClearLinkType.ToLower))
                result = result.ToLower();
            // If both WOLastSlash and LastSlash are set, "a.com//" is trimmed to "a.com" and then
            // becomes "a.com/".
            if (type.HasFlag(ClearLinkType.WOLastSlash))
                result = result.TrimEnd('/');
            if (type.HasFlag(ClearLinkType.LastSlash) && !result.EndsWith("/"))
                result += "/";

            return result;
        }
    }
}
