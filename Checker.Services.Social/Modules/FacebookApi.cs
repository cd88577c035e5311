/*
 * Fetches a page's link statistics from the Facebook REST endpoint as XML and turns them into a
 * FacebookData. GetServiceData builds the request address and downloads through the given proxy
 * with the stored timeout. It then hands the text to ParseFacebookXml, which walks the first
 * record's elements and passes each one to SetValue by name. Any failure along this path ends in a
 * null return, and SocialServices treats that as no answer.
 */
using Checker.Services.Social.Models;
using Checker.Utils.WebUtils;
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Checker.Services.Social.Modules
{
    internal class FacebookApi
    {
        const string _query = "http://api.facebook.com/restserver.php?method=links.getStats&urls={0}";
        int _timeout;

        internal FacebookApi(int timeout)
        {
            _timeout = timeout;
        }

        internal FacebookData GetServiceData(string url, WebProxy proxy)
        {
            try
            {
                using (WebDownload data_download = new WebDownload(_timeout))
                {
                    data_download.Proxy = proxy;
                    // The page address is cleaned by ClearLink, lowercased and URL-encoded before
                    // being put in the query string.
                    string result = data_download.DownloadString(string.Format(_query, Uri.EscapeDataString(ClearLink.Clear(url, ClearLinkType.NoFull).ToLower())));

                    // Parsing runs inside the try, so a malformed reply is reported the same way
                    // as a failed download.
                    return ParseFacebookXml(result);
                }
            }
            catch { }

            return null;
        }

        private FacebookData ParseFacebookXml(string xml_text)
        {
            // Takes the first child of the document root, which is the record for the single
            // requested URL. A root without children makes First throw, and GetServiceData turns
            // that into null.
            XElement root = XElement.Parse(xml_text).Elements().First();

            FacebookData result = new FacebookData();

            foreach (XElement element in root.Elements())
            {
                // Matching uses the local name only, so a namespace on the reply's elements does
                // not stop a field from being read. If an element appears twice, the later value
                // wins.
                SetValue(result, element.Name.LocalName, element.Value);
            }

            return result;
        }

        private void SetValue(FacebookData data, string name, string value)
        {
            // Names not listed here are ignored, and a property whose element is missing stays
            // null.
            switch (name)
            {
                case "url":
                    data.Url = value;
                    break;
                case "normalized_url":
                    data.NormalizeUrl = value;
                    break;
                case "share_count":
                    {
                        int result;
                        // A failed parse leaves result at 0 and the count is still set. An empty
                        // or non-numeric element such as "n/a" therefore gives 0 rather than null,
                        // and every count case below behaves the same way.
                        int.TryParse(value, out result);
                        data.ShareCount = result;
                        break;
                    }
                case "like_count":
                    {
                        int result;
                        int.TryParse(value, out result);
                        data.LikeCount = result;
                        break;
                    }
                case "comment_count":
                    {
                        int result;
                        int.TryParse(value, out result);
                        data.CommentCount = result;
                        break;
                    }
                case "total_count":
                    {
                        int result;
                        int.TryParse(value, out result);
                        data.TotalCount = result;
                        break;
                    }
                case "click_count":
                    {
                        int result;
                        int.TryParse(value, out result);
                        data.ClickCount = result;
                        break;
                    }
                case "comments_fbid":
                    {
                        data.CommentsFbid = value;
                        break;
                    }
                case "commentsbox_count":
                    {
                        int result;
                        int.TryParse(value, out result);
                        data.CommentsBoxCount = result;
                        break;
                    }
            }
        }

    }
}
