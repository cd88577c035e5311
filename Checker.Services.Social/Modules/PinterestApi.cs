/*
 * Downloads Pinterest's count for one page address through an optional proxy with the instance's
 * timeout, then takes the number from the response text with a regular expression. Any exception
 * gives null, which SocialServices treats as the network not answering.
 */
using Checker.Services.Social.Models;
using Checker.Utils.WebUtils;
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace Checker.Services.Social.Modules
{
    /// <summary>
    /// Reads the Pinterest pin count from a JSONP response wrapped in receiveCount(...).
    /// </summary>
    internal class PinterestApi
    {
        const string _query = "http://api.pinterest.com/v1/urls/count.json?callback=receiveCount&url={0}";
        int _timeout;

        internal PinterestApi(int timeout)
        {
            _timeout = timeout;
        }

        internal PinterestData GetServiceData(string url, WebProxy proxy)
        {
            try
            {
                int count_value = 0;
                PinterestData data = new PinterestData();

                using (WebDownload data_download = new WebDownload(_timeout))
                {
                    data_download.Proxy = proxy;
                    string result = data_download.DownloadString(string.Format(_query, Uri.EscapeDataString(url)));

                    // Takes the text between count": and the next closing brace.
                    Match parse_result = Regex.Match(result, "count\\\":(.*?)}");

                    // Count is set only when the captured text parses as an int; otherwise the
                    // object is still returned and counts as an answer.
                    if (parse_result != null && parse_result.Groups.Count > 1 && int.TryParse(parse_result.Groups[1].Value, out count_value))
                        data.Count = count_value;
                }

                return data;
            }
            catch { }

            // Reached only through the empty catch, after a download or parsing exception.
            return null;
        }
    }
}
