/*
 * Builds one HtmlAnalysisData record per fetched page from an HTTP response and the page URL,
 * filling only the fields whose code appears in the parameters array. GetAnalysisData first copies
 * header-level facts (status, size, Link and X-Robots-Tag headers, content type, redirects). It
 * then loads the body with HtmlAgilityPack and runs the head, link, heading, text, language and
 * favicon steps on the same document root. Text-based steps share one cleaning routine
 * (GetClearTextPage) and one word-splitting rule (GetSeparators), so their counts are measured the
 * same way. Most failures are swallowed, and the partly filled record is returned.
 */
using Checker.Site.HtmlAnalysis.Models;
using Checker.Site.HtmlAnalysis.Parser;
using Checker.Utils.WebUtils;
using Checker.Utils.WebUtils.Models;
using Fizzler.Systems.HtmlAgilityPack;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Checker.Site.HtmlAnalysis.Extensions;

namespace Checker.Site.HtmlAnalysis.Parser
{
    internal class HtmlParser
    {
        /// <summary>
        /// Matches any run of whitespace; GetNodeContent uses it to collapse meta content to single
        /// spaces.
        /// </summary>
        private readonly Regex _space_regex;
        /// <summary>
        /// Selects every text node under the current node except those inside script, style,
        /// noscript or title, so counts and language detection see only visible body text.
        /// </summary>
        private const string _xpath_text = ".//text()[not(ancestor::script|ancestor::style|ancestor::noscript|ancestor::title)]";
        /// <summary>
        /// Passed to Web.UrlIsInternal in FilterLinks, deciding whether links to subdomains fall in
        /// the internal or the external list.
        /// </summary>
        private bool _include_sub_domains;
        public HtmlParser(bool include_sub_domains)
        {
            _space_regex = new Regex(@"\s+", RegexOptions.Compiled);
            _include_sub_domains = include_sub_domains;
        }
        internal HtmlAnalysisData GetAnalysisData(ResponsInfo respons_info, UrlInfo url_info, string[] parameters)
        {
            // Header-derived fields are set before the body is parsed, so they are present even
            // when the body is empty or parsing throws.
            var result = new HtmlAnalysisData(url_info.URL);
            if (parameters.Contains("1bfc70f1")) result.StatusCode = GetStatusCode(respons_info);
            if (parameters.Contains("85a6c593")) result.ContentSize = respons_info.ContentSize;
            if (parameters.Contains("4a012bd3")) result.LinkCanonicalHeader = GetLinkCanonicalHeader(respons_info.Link);
            if (parameters.Contains("08ae0342")) result.XRobotsTag = CheckXRobotsTag(respons_info.XRobotsTag);
            if (parameters.Contains("25a3a087")) result.ContentType = respons_info.ContentType;
            ParseRedirects(parameters, result, respons_info);
            // doc stays null when the body is empty, which selects the else branch below.
            HtmlDocument doc = null;
            try
            {
                if (!string.IsNullOrEmpty(respons_info.Content))
                {
                    doc = new HtmlDocument();
                    doc.LoadHtml(respons_info.Content);
                }
                if (doc != null)
                {
                    var root = doc.DocumentNode;
                    // Defaults are applied before the parse steps, so each step that runs
                    // overwrites them. ISVALID is set only when a body was parsed or the content
                    // is not text; an empty text body leaves it unset.
                    result.SetDefaultValues();
                    result.ISVALID = true;
                    ParseHead(result, root, parameters);
                    ParseLinks(result, root, parameters, url_info.Domain);
                    ParseHeaders(result, root, parameters);
                    // Word and character counts are computed only for text/ content types.
                    if (respons_info.ContentType.Contains("text/")) ParseContentText(result, root, parameters);
                    if (parameters.Contains("6b088217")) result.Language = GetLanguageDetect(root);
                    if (parameters.Contains("43abd375")) result.Favicon = GetFavicon(doc, url_info);
                }
                else if (!respons_info.ContentType.Contains("text/"))
                {
                    result.SetDefaultValues();
                    result.ISVALID = true;
                }
            }
            catch { }
            return result;
        }
        private string GetStatusCode(ResponsInfo respons_info)
        {
            var result = string.Empty;
            // The first redirect's status is followed by the final status, each written with the D
            // format and then plainly. For an enum status this gives, for example, "301
            // MovedPermanently → 200 OK".
            if (respons_info.Redirects != null && respons_info.Redirects.Count > 0) result = string.Format("{0:D} {0} → {1:D} {1}", respons_info.Redirects[0].Status, respons_info.StatusCode);
            else result = string.Format("{0:D} {0}", respons_info.StatusCode);
            return result;
        }
        private void ParseRedirects(string[] parameters, HtmlAnalysisData result, ResponsInfo respons_info)
        {
            // With no redirect list, RedirectsCount and Redirects keep whatever value they already
            // had.
            if (respons_info.Redirects == null) return;
            if (parameters.Contains("38950259")) result.RedirectsCount = respons_info.Redirects.Count;
            if (parameters.Contains("f8b00dc2")) result.Redirects = respons_info.Redirects.ToArray();
        }
        private void ParseHead(HtmlAnalysisData result, HtmlNode root, string[] parameters)
        {
            // Titles, canonicals and metas are read only inside head; a page without head gets
            // none of them.
            var head = root.QuerySelector("head");
            if (head != null)
            {
                if (parameters.Contains("4ef76b1c") || parameters.Contains("ff4923b2") || parameters.Contains("da54a965") || parameters.Contains("e123be31")) SetTitle(result, head);
                if (parameters.Contains("f2edefd0") || parameters.Contains("4540f2c3")) SetCanonicals(result, head);
                SetMetasParameters(result, head, parameters);
            }
        }
        private void ParseLinks(HtmlAnalysisData result, HtmlNode root, string[] parameters, string domain)
        {
            var links = root.QuerySelectorAll("a[href]").ToList();
            // A base element's href, when present, is used as the base for resolving relative
            // hrefs.
            string base_url = root.QuerySelector("base").IfNotNull(m => m.GetAttributeValue("href", null));
            // ToList runs the lazy GetLinksCollection once, so all three filters below share the
            // same resolved pairs.
            var items = GetLinksCollection(links, base_url, result.URL).ToList();

            // Each list holds every link once, and only links that resolved to valid HTTP URIs.
            // Empty hrefs and hrefs that fail to parse are dropped in GetLinksCollection.
            if (parameters.Contains("dae69a2e") || parameters.Contains("87b80e21"))
            {
                result.OutgoingUrls = items.Select(x => x.Key).Distinct().ToArray();
                result.OutgoingUrlsCount = result.OutgoingUrls.Length;
            }
            if (parameters.Contains("25bf4fc2") || parameters.Contains("436862fa"))
            {
                // FilterLinks with false keeps links Web.UrlIsInternal reports as internal; true
                // keeps the rest.
                result.InternalUrls = FilterLinks(items, false, domain).Distinct().ToArray();
                result.InternalUrlsCount = result.InternalUrls.Length;
            }
            if (parameters.Contains("e6499748") || parameters.Contains("7489574e"))
            {
                result.ExternalUrls = FilterLinks(items, true, domain).Distinct().ToArray();
                result.ExternalUrlsCount = result.ExternalUrls.Length;
            }
        }

        private void ParseHeaders(HtmlAnalysisData result, HtmlNode root, string[] parameters)
        {
            if (parameters.Contains("ce6810e3") || parameters.Contains("f6413965"))
            {
                var nodes = root.QuerySelectorAll("h1");
                // Each h1's text is HTML-decoded; the count is the number of h1 elements,
                // duplicates included.
                result.H1Headers = nodes.Select(x => HttpUtility.HtmlDecode(x.GetText())).ToArray();
                result.H1HeadersCount = result.H1Headers.Length;
            }
            if (parameters.Contains("6691f131") || parameters.Contains("0eb18794"))
            {
                result.H2_H6Headers.H2 = root.QuerySelectorAll("h2").Select(x => HttpUtility.HtmlDecode(x.GetText())).ToArray();
                result.H2_H6Headers.H3 = root.QuerySelectorAll("h3").Select(x => HttpUtility.HtmlDecode(x.GetText())).ToArray();
                result.H2_H6Headers.H4 = root.QuerySelectorAll("h4").Select(x => HttpUtility.HtmlDecode(x.GetText())).ToArray();
                result.H2_H6Headers.H5 = root.QuerySelectorAll("h5").Select(x => HttpUtility.HtmlDecode(x.GetText())).ToArray();
                result.H2_H6Headers.H6 = root.QuerySelectorAll("h6").Select(x => HttpUtility.HtmlDecode(x.GetText())).ToArray();
                // The total is the sum over all five levels, e.g. 3 h2 and 2 h4 give 5.
                result.H2_H6HeadersCount = result.H2_H6Headers.H2.Length + result.H2_H6Headers.H3.Length + result.H2_H6Headers.H4.Length + result.H2_H6Headers.H5.Length + result.H2_H6Headers.H6.Length;
            }
        }

        private void ParseContentText(HtmlAnalysisData result, HtmlNode root, string[] parameters)
        {
            // Returns early unless at least one of the three text-count codes was requested.
            if (!parameters.Contains("03d0f8a3") && !parameters.Contains("3729ac2c") && !parameters.Contains("75ad013f")) return;
            try
            {
                var docs = root.SelectNodes(_xpath_text);
                if (docs == null || docs.Count == 0) return;
                var content_text = GetTextPage(docs);
                // Words are the non-empty pieces after splitting on space and on every punctuation
                // character found in the text. Hyphens and en dashes were already turned into
                // spaces, so "well-known" counts as two words.
                result.WordsCount = GetClearTextPage(content_text).Split(GetSeparators(content_text)).Count(x => x.Length > 0);
                result.CharactersCount = content_text.Length;
                // Only plain spaces are removed; other characters, including decoded non-breaking
                // spaces, still count.
                result.CharactersNoSpacesCount = content_text.Replace(" ", "").Length;
            }
            catch { }
        }
        private string GetNodeContent(HtmlNode node)
        {
            // When the content attribute is missing, the value is passed on as-is, and callers
            // count missing or empty values as 0.
            string result = HttpUtility.HtmlDecode(node.GetAttributeValue("content", null));
            if (!string.IsNullOrEmpty(result)) result = _space_regex.Replace(result, " ").Trim();
            return result;
        }
        /// <summary>
        /// Lazily yields each anchor paired with its absolute, decoded URL. Hrefs are resolved
        /// against the document URL and the base href. Anchors with an empty href, an href that
        /// cannot be parsed, or a non-HTTP result are skipped rather than failing the whole list.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, HtmlNode>> GetLinksCollection(IEnumerable<HtmlNode> links, string baseUrl, string documentUrl)
        {
            foreach (var item in links)
            {
                var hrefval = item.GetAttributeValue("href", null);
                if (!string.IsNullOrEmpty(hrefval))
                {
                    var href = string.Empty;
                    try
                    {
                        var hrefUri = Web.GetParsedUri(hrefval, documentUrl, baseUrl);
                        if (!Web.IsValidHttpUri(hrefUri)) continue;
                        href = Web.DecodeUrl(hrefUri.AbsoluteUri);
                    }
                    catch (Exception) { continue; }
                    yield return new KeyValuePair<string, HtmlNode>(href, item);
                }
            }
        }
        private IEnumerable<string> FilterLinks(IEnumerable<KeyValuePair<string, HtmlNode>> pairs, bool externalLinks, string domain)
        {
            foreach (var item in pairs)
            {
                var href = item.Key;
                var node = item.Value;
                try
                {
                    // Skips a link when its internal/external status does not match the requested
                    // list. A link whose check throws is left out of both lists.
                    if (Web.UrlIsInternal(domain, href, _include_sub_domains) == externalLinks) continue;
                }
                catch { continue; }
                yield return href;
            }
        }
        private Bitmap GetFavicon(HtmlDocument doc, UrlInfo url)
        {
            try
            {
                if (doc == null) return null;
                var icons = doc.DocumentNode.SelectNodes("//link");
                if (icons == null) return null;
                // Takes the first link that either has an href and some attribute value containing
                // "favicon" or ".ico", or has rel "icon" or "shortcut icon" in any case.
                var icon = icons.FirstOrDefault(x => (x.Attributes["href"] != null && x.Attributes.Any(y => y.Value.Contains("favicon") || y.Value.Contains(".ico"))) || (x.Attributes["rel"] != null && (x.Attributes["rel"].Value.ToLower() == "shortcut icon" || x.Attributes["rel"].Value.ToLower() == "icon")));
                var favico = string.Empty;
                if (icon != null) favico = icon.Attributes["href"].Value;
                // Inline data URIs are not fetched; no favicon is returned for them.
                if (favico.StartsWith("data")) return null;
                // With no icon link, the conventional /favicon.ico on the punycode domain is
                // tried.
                if (string.IsNullOrEmpty(favico)) favico = "http://" + url.DomainPuny + "/favicon.ico";
                // A relative href is rebuilt as an absolute http URL under the punycode domain,
                // with a leading slash dropped so it is not doubled.
                if (!favico.StartsWith("http://") && !favico.StartsWith("https://"))
                {
                    favico = ClearLink.Clear(favico, ClearLinkType.Domain).Replace(url.URL, "");
                    favico = "http://" + url.DomainPuny + "/" + (favico.StartsWith("/") ? favico.Substring(1) : favico);
                }
                Uri favicoUri;
                if (!Uri.TryCreate(favico, UriKind.RelativeOrAbsolute, out favicoUri)) return null;
                // Only the path of the icon URL is used, resolved against the punycode page URL the
                // page was read from. The icon is therefore requested from the page's own host.
                var request = HttpWebRequest.Create(Web.GetParsedUri(favicoUri.AbsolutePath, url.URLPuny, null));
                // The .ico check on the lowercased URL picks the decoding path in GetBitmap.
                // Network or decode errors fall to the catch and give null.
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream()) return GetBitmap(stream, favico.ToLower().EndsWith(".ico"));
            }
            catch { }
            return null;
        }
        private Bitmap GetBitmap(Stream stream, bool ico)
        {
            // Cloning gives a bitmap that no longer depends on the response stream, which is
            // disposed right after this returns; the decoded original is released.
            if (!ico) using (var bitmap = new Bitmap(stream)) return bitmap.Clone() as Bitmap;
            // For icons, the response is copied into memory and rewound to position 0, so the
            // bitmap decoder reads from the start of a seekable stream. The result is then
            // converted through an icon handle into a bitmap.
            using (var memory_stream = new MemoryStream())
            {
                stream.CopyTo(memory_stream);
                memory_stream.Seek(0, SeekOrigin.Begin);
                using (var bitmap = new Bitmap(memory_stream))
                using (var icon = Icon.FromHandle(bitmap.GetHicon()))
                    return icon.ToBitmap();
            }
        }
        private LangInfo GetLanguageDetect(HtmlNode root)
        {
            var result_lang = new LangInfo();
            try
            {
                var docs = root.SelectNodes(_xpath_text);
                if (docs == null || docs.Count == 0) return result_lang;
                var letters = new StringBuilder();
                var page_text = GetTextPage(docs);
                // Digits are dropped; letters and whitespace are kept; punctuation and symbols are
                // discarded. For example, "Page 2: Hello!" becomes "Page : Hello" without the
                // colon and exclamation mark, i.e. "Page  Hello".
                for (var i = 0; i < page_text.Length; i++) { if (Char.IsDigit(page_text[i])) continue; if (Char.IsLetter(page_text[i]) || Char.IsWhiteSpace(page_text[i])) letters.Append(page_text[i]); }
                // At most the first 2000 kept characters, lowercased, are passed to detection. On
                // any error an empty LangInfo is returned.
                result_lang = DetectLangNTextCat.DetectLanguage(letters.ToString().Substring(0, letters.Length > 2000 ? 2000 : letters.Length).ToLower());
            }
            catch { }
            return result_lang;
        }
        private string GetTextPage(HtmlNodeCollection nodes)
        {
            // Text nodes are joined with spaces so adjacent nodes do not merge into one word
            // before cleaning.
            var document_text = string.Join(" ", nodes.Select(x => x.InnerText));
            return GetClearTextPage(document_text);
        }
        private string GetClearTextPage(string content)
        {
            var result = string.Empty;
            // Line breaks, tabs and carriage returns are removed outright. Hyphens and en dashes
            // become spaces, and anything shaped like a tag is stripped by the lazy <.*?> pattern
            // before trimming.
            var content_text = Regex.Replace(content.Replace("\n", "").Replace("\t", "").Replace("\r", "").Replace('-', ' ').Replace('–', ' '), "<.*?>", string.Empty).Trim();
            // Decoding repeats until nothing changes, so double-encoded text such as "&amp;amp;"
            // ends up as "&".
            do
            {
                result = HttpUtility.HtmlDecode(content_text);
                if (string.Compare(result, content_text) == 0) break;
                content_text = result;
            } while (true);
            // Double spaces are replaced until none remain, e.g. "a    b" becomes "a  b" and then
            // "a b". The loop ends when a pass leaves the text unchanged.
            do
            {
                result = result.Replace("  ", " ");
                if (string.Compare(result, content_text) == 0) break;
                content_text = result;
            } while (true);
            return content_text;
        }
        private char[] GetSeparators(string text)
        {
            var result_arr = new List<char>();
            result_arr.Add(' ');
            // Separators are a space plus each distinct punctuation character present in this
            // text, excluding hyphen and en dash. For "Hello, world!" they are ' ', ',' and '!',
            // giving pieces "Hello", "", "world", "", of which two are non-empty.
            foreach (var par in text) if (char.IsPunctuation(par) && par != '-' && par != '–') result_arr.Add(par);
            return result_arr.Distinct().ToArray();
        }
        private string GetLinkCanonicalHeader(string link)
        {
            if (string.IsNullOrEmpty(link)) return link;
            if (link.Contains(@"rel=""canonical""")) { int idx = link.LastIndexOf("<", link.IndexOf(@"rel=""canonical""")); int idx2 = link.IndexOf(">", idx); return link.Substring(idx + 1, idx2 - idx - 1); }
            else return "";
        }
        private bool? CheckXRobotsTag(string x_robots_tag)
        {
            // Null means the header was absent. true means its value contains "noindex"
            // (case-sensitive).
            if (string.IsNullOrEmpty(x_robots_tag)) return null;
            return x_robots_tag.Contains("noindex");
        }
        private void SetTitle(HtmlAnalysisData result, HtmlNode head)
        {
            var titles = head.QuerySelectorAll("title");
            if (titles != null)
            {
                result.Titles = titles.Select(x => HttpUtility.HtmlDecode(x.GetText())).ToArray();
                result.TitlesCount = result.Titles.Length;
                // Characters and words are measured on the decoded titles. Words use the same
                // separator rule as the page text count.
                result.CharactersTitlesCount = result.Titles.Sum(x => x.Length);
                result.WordsTitlesCount = result.Titles.Sum(x => GetClearTextPage(x).Split(GetSeparators(x)).Count(y => y.Length > 0));
            }
        }
        private void SetCanonicals(HtmlAnalysisData result, HtmlNode head)
        {
            // rel is lowercased and must equal "canonical" exactly, so a multi-value rel such as
            // "canonical alternate" is not counted.
            var canonical_links = head.QuerySelectorAll("link").Select(s => new { rel = s.GetAttributeValue("rel", string.Empty).ToLower(), node = s }).ToList().Where(f => f.rel == "canonical");
            if (canonical_links.Count() > 0)
            {
                try
                {
                    // Each canonical href is URL-decoded. Any failure leaves LinksCanonical and
                    // its count unchanged.
                    result.LinksCanonical = canonical_links.Select(x => Web.DecodeUrl(x.node.IfNotNull(m => m.GetAttributeValue("href", null)))).ToArray();
                    result.LinksCanonicalCount = result.LinksCanonical.Length;
                }
                catch { }
            }
        }
        private void SetMetasParameters(HtmlAnalysisData result, HtmlNode head, string[] parameters)
        {
            // Meta names are lowercased once here, so the description, keywords and robots filters
            // below match case-insensitively.
            var metas = head.QuerySelectorAll("meta").Select(s => new { name = s.GetAttributeValue("name", string.Empty).ToLower(), node = s }).ToList();
            if (parameters.Contains("57de79e6") || parameters.Contains("90a22867") || parameters.Contains("1e504853") || parameters.Contains("5fa0994f"))
            {
                var descriptions = metas.Where(f => f.name == "description");
                if (descriptions != null && descriptions.Count() > 0)
                {
                    result.Descriptions = descriptions.Select(x => GetNodeContent(x.node)).ToArray();
                    result.DescriptionsCount = result.Descriptions.Length;
                    result.CharactersDescriptionsCount = result.Descriptions.Sum(x => string.IsNullOrEmpty(x) ? 0 : x.Length);
                    // Description words are counted by a plain whitespace split of the cleaned
                    // text, not by the punctuation separators. For example, "fast, cheap" counts
                    // 2, and an empty string counts 0 through the null-or-empty check.
                    result.WordsDescriptionsCount = result.Descriptions.Sum(x => string.IsNullOrEmpty(x) ? 0 : GetClearTextPage(x).Split().Length);
                }
            }
            if (parameters.Contains("25db2642") || parameters.Contains("1c910280") || parameters.Contains("bc420175") || parameters.Contains("7ab0029c"))
            {
                var keywords = metas.Where(f => f.name == "keywords");
                if (keywords != null && keywords.Count() > 0)
                {
                    result.Keywords = keywords.Select(x => GetNodeContent(x.node)).ToArray();
                    result.KeywordsCount = result.Keywords.Length;
                    result.CharactersKeywordsCount = result.Keywords.Sum(x => string.IsNullOrEmpty(x) ? 0 : x.Length);
                    // Keyword words are split on raw content by space and punctuation. For
                    // example, "shoes, red boots" yields 3.
                    result.WordsKeywordsCount = result.Keywords.Sum(x => !string.IsNullOrEmpty(x) ? x.Split(GetSeparators(x)).Count(y => y.Length > 0) : 0);
                }
            }
            if (parameters.Contains("31c045fa") || parameters.Contains("e32ff6ec"))
            {
                var robots = metas.Where(f => f.name == "robots");
                if (robots != null && robots.Count() > 0)
                {
                    result.MetaRobots = robots.Select(x => GetNodeContent(x.node)).ToArray();
                    result.MetaRobotsCount = result.MetaRobots.Length;
                }
                else result.MetaRobotsCount = 0;
            }
        }
    }
}
