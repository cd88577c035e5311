using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace Checker.Site.HtmlAnalysis.Extensions
{
    /// <summary>
    /// Расширения
    /// </summary>
    static class HtmlNodeExtensions
    {
        /// <summary>
        /// Compiled once and shared, since it runs on every text node of a page.
        /// </summary>
        private static readonly Regex SpaceRegex = new Regex(@"\s+", RegexOptions.Compiled);

        /// <summary>
        /// Получение текста со страницы
        /// </summary>
        /// <param name="node">Страница</param>
        /// <returns></returns>
        public static string GetText(this HtmlNode node)
        {
            if (node == null)
            {
                return string.Empty;
            }
            // Text inside script, style and noscript is left out, as it is not visible to a
            // reader.
            var nodes = node.SelectNodes(".//text()[not(ancestor::script|ancestor::style|ancestor::noscript)]");

            // When no text node matches, the node's whole InnerText is used instead of returning
            // an empty string.
            IEnumerable<string> temp = nodes == null
                ? new[] { node.InnerText }
                : nodes.Select(s => s.InnerText);

            // Each fragment is entity-decoded, its whitespace runs collapsed to one space and
            // trimmed; empty fragments are dropped and the rest joined with single spaces, so "a
            // &amp;\n b" gives "a & b".
            return string.Join(" ", temp.Select(s => SpaceRegex.Replace(HttpUtility.HtmlDecode(s), " ").Trim())
                .Where(w => !string.IsNullOrEmpty(w)));
        }

        /// <summary>
        /// расширение, которое проверяет ноду на Null и в другом случае вернет Null
        /// </summary>
        public static TResult IfNotNull<TObject, TResult>(this TObject o, Func<TObject, TResult> evaluator)
            where TObject : HtmlNode where TResult : class
        {
            // Lets a chain of node lookups yield null instead of throwing when an earlier lookup
            // found nothing.
            if (o == null)
            {
                return null;
            }

            return evaluator(o);
        }
    }
}
