/*
 * Fetches web pages over HTTP and turns HTML bodies into text, and provides helpers for resolving,
 * decoding and classifying links. CreateRequest builds requests with automatic redirects turned
 * off. GetHttpResponse then follows 301/302/303/307/308 responses itself, recursing with a fresh
 * request per hop and adding each hop to one shared Redirect list. It stops on a loop or at a hop
 * limit. Only HTML bodies are read on success, and their text encoding comes from the Content-Type
 * header, then a meta tag, then a default. GetBytes reads a raw body whatever its type, and the
 * static regexes are built once in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Checker.Utils.WebUtils.Models;

namespace Checker.Utils.WebUtils
{
    public static class Web
    {
        /// <summary>
        /// Finds the first meta tag with a charset attribute, quoted or not. The lazy capture ends
        /// at the first quote, space or '&gt;', so `&lt;meta charset="windows-1251"&gt;` captures
        /// windows-1251.
        /// </summary>
        private const string _meta_charset = "<meta[^>]*?charset=['\"]{0,1}(?<charset>.*?)['\" >]";
        private const string _link_head = "Link";
        private const string _content_type = "Content-Type";
        private const string _x_robots_tag = "X-Robots-Tag";
        /// <summary>
        /// Sent whenever the caller passes a null or empty user agent.
        /// </summary>
        private const string _user_agent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/44.0.2403.130 Safari/537.36";

        private static Regex _charsetMatcher;
        private static Regex _metaCharsetMatcher;
        /// <summary>
        /// Only these statuses are followed as redirects. Other 3xx codes, such as 304, are
        /// returned as final responses.
        /// </summary>
        private static int[] _redirectCodes;
        /// <summary>
        /// Compared after each hop is recorded, so a limit of 5 follows at most four hops. The
        /// fifth redirect is recorded but not followed.
        /// </summary>
        private static int _redirects_limit = 5;
        /// <summary>
        /// Name looked up by GetDefault, which falls back to Encoding.UTF8 if the lookup throws.
        /// </summary>
        private static string _default_encoding = "utf-8";

        static Web()
        {
            _charsetMatcher = new Regex("charset=(?<charset>[^;]*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            _metaCharsetMatcher = new Regex(_meta_charset, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            _redirectCodes = new[] { 301, 302, 303, 307, 308 };
        }

        /// <summary>
        /// A null cookies argument leaves the request without cookie handling. Extra headers are
        /// added after the defaults.
        /// </summary>
        public static HttpWebRequest CreateRequest(Uri url, IWebProxy proxy = null, int timeout = 30000, CookieContainer cookies = null, IDictionary<string, string> headers = null, string user_agent = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = cookies;
            request.UserAgent = string.IsNullOrEmpty(user_agent) ? _user_agent : user_agent;
            request.Headers.Add("Accept-Encoding", "gzip, deflate");
            request.Headers.Add("Accept-Charset", "utf-8");
            // Pairs with the Accept-Encoding header so that gzip or deflate bodies reach the
            // readers already decompressed.
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            // Redirects are followed by GetHttpResponse, not by the framework, so every hop can be
            // recorded and checked for loops.
            request.AllowAutoRedirect = false;
            request.KeepAlive = true;
            request.Timeout = timeout;
            request.Proxy = proxy;

            if(headers != null)
                foreach(var key in headers.Keys)            
                    request.Headers.Add(key, headers[key]);            

            return request;
        }

        /// <summary>
        /// Never throws: every outcome, including network failures, is returned as a ResponsInfo. A
        /// list passed in by the caller is appended to in place.
        /// </summary>
        public static ResponsInfo GetHttpResponse(HttpWebRequest request, List<Redirect> redirects = null)
        {
            byte[] bytes = null;

            if(redirects == null)
                redirects = new List<Redirect>();

            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    WebHeaderCollection headers = response.Headers;

                    if (response.StatusCode != HttpStatusCode.OK && _redirectCodes.Any(a => a == (int)response.StatusCode))
                    {
                        // Resolving against the current request URI lets relative Location values
                        // work.
                        var location = new Uri(request.RequestUri, headers["Location"]);
                        redirects.Add(new Redirect(request.RequestUri.ToString(), location.ToString(), response.StatusCode));

                        // The hop just added has the current URL as its From, so a self-redirect
                        // is caught at once. For A→B→A, the second hop's target A is already a
                        // From, so the chain stops here.
                        if (redirects.Any(x => x.From == location.ToString()))
                            return new ResponsInfo(redirects, WebExceptionStatus.UnknownError, "XXX - Endless Redirect");

                        if (redirects.Count >= _redirects_limit)
                            return new ResponsInfo(redirects, WebExceptionStatus.UnknownError, "XXX - Redirects Limit");

                        // The next hop keeps the proxy, timeout, cookie container and user agent.
                        // The same list is passed on, so the whole chain ends up in the final
                        // result.
                        return GetHttpResponse(CreateRequest(location, request.Proxy, request.Timeout, request.CookieContainer, null, request.UserAgent), redirects);
                    }

                    // Bodies with a Content-Disposition header or a non-HTML type are never read.
                    // They are reported with empty content and length 0. The "text/html" match is
                    // case-sensitive.
                    if (headers["Content-Disposition"] == null && headers[_content_type] != null && headers[_content_type].Contains("text/html"))
                        bytes = response.GetResponseBytes();

                    // The reported length is the size of the decompressed bytes, not of the bytes
                    // on the wire.
                    return new ResponsInfo(
                        response.StatusCode,
                        GetContent(response, bytes),
                        response.Headers[_link_head],
                        response.Headers[_content_type],
                        response.Headers[_x_robots_tag],
                        bytes != null ? bytes.Length : 0,
                        redirects);
                }
            }
            catch (WebException ex)
            {
                // Error statuses such as 404 arrive as a WebException that carries the response.
                // Failures with no response, such as DNS errors or timeouts, only have a status and
                // the redirects already followed.
                var response = ex.Response as HttpWebResponse;

                if (response == null)
                    return new ResponsInfo(redirects, ex.Status, ex.Message);

                using (response)
                {
                    // Unlike the success path, an error response body is read whatever its content
                    // type.
                    bytes = response.GetResponseBytes();

                    return new ResponsInfo(
                        response.StatusCode,
                        GetContent(response, bytes),
                        response.Headers[_link_head],
                        response.Headers[_content_type],
                        response.Headers[_x_robots_tag],
                        bytes != null ? bytes.Length : 0,
                        redirects, ex.Status);
                }
            }
            catch (Exception)
            {
                // Only a status is passed here, so redirects followed before the failure are not
                // carried into this result.
                return new ResponsInfo(WebExceptionStatus.UnknownError);
            }
        }
        
        /// <summary>
        /// Returns the body of both success and HTTP error responses. It returns null when no
        /// response exists or any other exception occurs. It does not follow redirects itself: with
        /// a request from CreateRequest, a 3xx body is returned.
        /// </summary>
        public static byte[] GetBytes(HttpWebRequest request)
        {
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return AsBytes(response);
                }
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;

                if (response != null)
                    using (response)
                    {
                        return AsBytes(response);
                    }
            }
            catch (Exception)
            {

            }

            return null;
        }

        private static byte[] AsBytes(this WebResponse response)
        {
            using (var stream = response.GetResponseStream())
            {
                return stream.ReadToEnd();
            }
        }

        /// <summary>
        /// A null response stream yields an empty array, not null.
        /// </summary>
        private static byte[] GetResponseBytes(this HttpWebResponse response)
        {
            using (var memoryStream = new MemoryStream())
            using (var responseStream = response.GetResponseStream())
            {
                if (responseStream != null)             
                    responseStream.CopyTo(memoryStream);                

                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// The encoding is resolved even for a null body. In that case the meta-tag step is skipped
        /// and an empty string is returned.
        /// </summary>
        private static string GetContent(HttpWebResponse response, byte[] bytes)
        {
            var encoding = GetEncoding(response, bytes);

            return bytes != null ? encoding.GetString(bytes) : string.Empty;
        }

        private static Encoding GetEncoding(HttpWebResponse response, byte[] body)
        {
            // Precedence: charset in the Content-Type header, then a meta tag in the body, then
            // the default.
            return GetResponseEncoding(response) ?? (GetHtmlEncoding(response, body) ?? GetDefault());
        }

        private static Encoding GetHtmlEncoding(HttpWebResponse response, byte[] body)
        {
            if (body != null)
            {
                // The body is read as ASCII only to scan for the meta tag. Non-ASCII bytes become
                // '?', which leaves the ASCII tag text intact.
                var content = Encoding.ASCII.GetString(body);
                var charsetMatch = _metaCharsetMatcher.Match(content);

                if (charsetMatch.Success)
                {
                    try
                    {
                        // An unknown charset name throws, and that is swallowed so the caller
                        // falls through to the default.
                        return Encoding.GetEncoding(charsetMatch.Groups["charset"].Value);
                    }
                    catch
                    {
                    }
                }
            }

            return null;
        }

        private static Encoding GetResponseEncoding(HttpWebResponse response)
        {
            // The "charset" pre-check is case-sensitive, while the regex itself ignores case.
            if (response.Headers[_content_type] != null)
                if (response.Headers[_content_type].Contains("charset"))
                {
                    // The capture runs up to the next ';'. A quoted value keeps its quotes and is
                    // passed on as is.
                    Match charsetMatch = _charsetMatcher.Match(response.Headers[_content_type]);

                    if (charsetMatch.Success)
                    {
                        string charset = charsetMatch.Groups["charset"].Value;

                        if(!string.IsNullOrEmpty(charset))
                            if (charset.StartsWith("cp-", StringComparison.InvariantCultureIgnoreCase))
                            {
                                try
                                {
                                    return Encoding.GetEncoding(Convert.ToInt32(charset.Remove(0, 3)));
                                }
                                catch
                                {
                                }
                            }
                            else if (charset.StartsWith("cp", StringComparison.InvariantCultureIgnoreCase))
                            {
                                try
                                {
                                    // Example: "cp1251" becomes 1251 and is looked up as a numeric
                                    // code page, not by name.
                                    return Encoding.GetEncoding(Convert.ToInt32(charset.Remove(0, 2)));
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                try
                                {
                                    return Encoding.GetEncoding(charset);
                                }
                                catch
                                {
                                }
                            }
                    }
                }

            return null;
        }
                
        private static Encoding GetDefault()
        {
            try
            {
                return Encoding.GetEncoding(_default_encoding);
            }
            catch
            {
            }

            return Encoding.UTF8;
        }

        /// <summary>
        /// The URL must be absolute, because Scheme throws on a relative Uri. Scheme is lowercase,
        /// so the comparison with the constants needs no case folding.
        /// </summary>
        public static bool IsValidHttpUri(Uri url)
        {
            return url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps;
        }

        public static string DecodeUrl(string url)
        {
            // The round trip through Uri also normalises the text, for example lowercasing the
            // scheme and host. UrlDecode turns '+' into a space as well as decoding %xx escapes.
            url = new Uri(url).ToString();
            // HTML entities are decoded before percent-decoding, so "&amp;" becomes "&" first. The
            // Uri constructor throws for anything that is not an absolute URI.
            url = HttpUtility.UrlDecode(HttpUtility.HtmlDecode(url));
                
            return url;
        }

        public static Uri GetParsedUri(string url, string documentUrl, string baseUrl)
        {
            return new Uri(
                new Uri(Uri.IsWellFormedUriString(baseUrl, UriKind.Absolute) ? baseUrl : documentUrl), url
            );
        }
        
        public static bool UrlIsInternal(string domain, string url, bool allowSubdomains)
        {
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
                return Uri.IsWellFormedUriString(url, UriKind.Relative);

            var urlHost = GetHost(url, true);
            var curHost = HostTrimWWW(domain);

            if (!allowSubdomains)
                return string.Compare(urlHost, curHost, StringComparison.InvariantCultureIgnoreCase) == 0;

            // A host equal to the domain is accepted at once. Otherwise the domain must end the
            // host after a dot: "blog.example.com" matches, but "myexample.com" and
            // "example.com.other.org" do not.
            int idx = urlHost.IndexOf(curHost, StringComparison.InvariantCultureIgnoreCase);

            // IndexOf only rejects hosts that do not contain the domain at all. Any partial match
            // is decided by the EndsWith test below.
            if (idx != -1)
            {
                if (idx == 0 && urlHost.Length == curHost.Length)
                    return true;
            }
            else
            {
                return false;
            }

            return urlHost.EndsWith("." + curHost, StringComparison.InvariantCultureIgnoreCase);
        }
        
        private static string GetHost(string url, bool trimWWW = true)
        {
            var host = new Uri(url).Host;

            if (!trimWWW)
                return host;

            return HostTrimWWW(host);
        }

        private static string HostTrimWWW(string host)
        {
            if (!host.StartsWith("www.", StringComparison.InvariantCultureIgnoreCase))
                return host;

            return host.Remove(0, 4);
        }        
        
        /// <summary>
        /// Seekable streams are read from position 0 and restored to their old position afterwards.
        /// Non-seekable streams are read from where they stand.
        /// </summary>
        private static byte[] ReadToEnd(this Stream stream)
        {
            long originalPosition = 0;

            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                var readBuffer = new byte[4096];
                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // A full buffer is probed with one ReadByte. Only if more data exists is the
                    // buffer doubled and the probed byte stored at the end. Example: a 5000-byte
                    // body fills 4096 bytes, the probe succeeds, and reading continues into an
                    // 8192-byte buffer at offset 4097.
                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();

                        // For a body of exactly 4096 bytes the probe returns -1. The next Read
                        // asks for zero bytes, returns 0 and ends the loop.
                        if (nextByte != -1)
                        {
                            var temp = new byte[readBuffer.Length * 2];
                            
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);

                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                var buffer = readBuffer;

                // The result is trimmed to the bytes read. The buffer itself is returned only when
                // it is exactly full.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }

                return buffer;
            }
            finally
            {
                if (stream.CanSeek)
                    stream.Position = originalPosition;
            }
        }
    }
}
