/*
 * Loads the +1 button page for a URL and reads the number shown in its aggregateCount element,
 * expanding k, M and B suffixes into a whole count. GetServiceData downloads the page through the
 * proxy with the stored timeout and passes the HTML to ParsePlusoneGoogleButton. An exception in
 * either step yields null.
 */
using Checker.Services.Social.Models;
using Checker.Utils.WebUtils;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Checker.Services.Social.Modules
{
    internal class PlusoneGoogle
    {
        const string _query = "https://plusone.google.com/u/0/_/+1/fastbutton?hl=en&count=true&url={0}";
        int _timeout;
        /// <summary>
        /// Uses a fixed en-US culture, so the period is the decimal point and the comma a group
        /// separator whatever the machine's culture.
        /// </summary>
        private CultureInfo cultureInfo = new CultureInfo("en-US");

        internal PlusoneGoogle(int timeout)
        {
            _timeout = timeout;
        }

        internal PlusoneGoogleData GetServiceData(string url, WebProxy proxy)
        {
            try
            {
                using (WebDownload data_download = new WebDownload(_timeout))
                {
                    data_download.Proxy = proxy;
                    string result = data_download.DownloadString(string.Format(_query, Uri.EscapeDataString(url)));

                    return ParsePlusoneGoogleButton(result);
                }
            }
            catch { }

            return null;
        }

        private PlusoneGoogleData ParsePlusoneGoogleButton(string html)
        {
            PlusoneGoogleData result = new PlusoneGoogleData();

            // Captures the text after the div's opening tag up to the next '<'. IgnoreCase applies
            // only to this pattern; the suffix checks below are case-sensitive: lowercase k,
            // uppercase M and B.
            Match match = Regex.Match(html, "<div id=\"aggregateCount\".*?>(.+?)<", RegexOptions.IgnoreCase);

            string count_text = string.Empty;
            int multiplier = 1;

            if (match.Length > 0 && match.Groups.Count > 1 && !string.IsNullOrEmpty(match.Groups[1].Value))
            {
                // The suffix is removed and its multiplier kept, so "1.2k" becomes 1.2 times 1000.
                if (match.Groups[1].Value.Contains("k"))
                {
                    count_text = match.Groups[1].Value.Replace("k", "");
                    multiplier = 1000;
                }
                else if (match.Groups[1].Value.Contains("M"))
                {
                    count_text = match.Groups[1].Value.Replace("M", "");
                    multiplier = 1000000;
                }
                else if (match.Groups[1].Value.Contains("B"))
                {
                    count_text = match.Groups[1].Value.Replace("B", "");
                    multiplier = 1000000000;
                }
                else
                {
                    // Plain numbers may carry group separators, which NumberStyles.Any accepts, so
                    // "3,456" parses as 3456.
                    count_text = match.Groups[1].Value;
                }
            }

            double res;

            // With no match count_text is empty, parsing fails and Like stays null while the
            // result still counts as valid.
            if (double.TryParse(count_text, NumberStyles.Any, cultureInfo, out res))
            {
                // Convert.ToInt32 rounds to the nearest integer, so 1.2 × 1000 gives 1200 despite
                // floating-point error. A product above int.MaxValue, such as 3B, throws, and
                // GetServiceData then returns null.
                result.Like = Convert.ToInt32(res * multiplier);
            }

            return result;
        }
    }
}
