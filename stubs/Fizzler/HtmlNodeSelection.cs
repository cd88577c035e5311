// Stand-in for the Fizzler.Systems.HtmlAgilityPack library (CSS selectors on HtmlAgilityPack),
// which no registry here serves. Only the selectors the project uses: "tag" and "tag[attr]".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace Fizzler.Systems.HtmlAgilityPack
{
    public static class HtmlNodeSelection
    {
        private static readonly Regex _selector = new Regex(@"^\s*([\w-]+)(?:\[([\w-]+)\])?\s*$");

        public static HtmlNode QuerySelector(this HtmlNode node, string selector)
        {
            return node.QuerySelectorAll(selector).FirstOrDefault();
        }

        public static IEnumerable<HtmlNode> QuerySelectorAll(this HtmlNode node, string selector)
        {
            var match = _selector.Match(selector);
            if (!match.Success)
                throw new NotSupportedException("Selector not supported: " + selector);

            string xpath = ".//" + match.Groups[1].Value.ToLowerInvariant();
            if (match.Groups[2].Success)
                xpath += "[@" + match.Groups[2].Value + "]";

            return (IEnumerable<HtmlNode>)node.SelectNodes(xpath) ?? Enumerable.Empty<HtmlNode>();
        }
    }
}
