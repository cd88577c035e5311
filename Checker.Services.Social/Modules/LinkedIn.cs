/*
 * Asks LinkedIn's share-count endpoint about a page and pulls the count out of the reply text with
 * a regular expression. It returns null only when the request or its handling throws.
 */
using Checker.Services.Social.Models;
using Checker.Utils.WebUtils;
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace Checker.Services.Social.Modules
{
    internal class LinkedIn
    {
        const string _query = "https://www.linkedin.com/countserv/count/share?url={0}";
        int _timeout;

        internal LinkedIn(int timeout)
        {
            _timeout = timeout;
        }

        internal LinkedInData GetServiceData(string url, WebProxy proxy)
        {
            try
            {
                int count_value = 0;
                LinkedInData data = new LinkedInData();

                using (WebDownload data_download = new WebDownload(_timeout))
                {
                    data_download.Proxy = proxy;
                    string result = data_download.DownloadString(string.Format(_query, Uri.EscapeDataString(url)));

                    // Takes the text between the first count": and the next comma, so
                    // {"count":42,"fCnt":"42"} gives 42. A count with no comma after it does not
                    // match.
                    Match parse_result = Regex.Match(result, "count\":(.*?),");

                    // When the pattern or the number fails, Count stays null, but the caller still
                    // treats the non-null object as an answer.
                    if (parse_result != null && parse_result.Groups.Count > 1 && int.TryParse(parse_result.Groups[1].Value, out count_value))
                        data.Count = count_value;
                }

                return data;
            }
            catch { }

            return null;
        }

    }
}
