/*
 * Fetches a page's share count as JSON from a public count service and deserializes it with
 * Json.NET into TwitterData, whose DataMember names map the fields. Any failure returns null.
 */
using Checker.Services.Social.Models;
using Checker.Utils.WebUtils;
using System;
using Newtonsoft.Json;
using System.Net;

namespace Checker.Services.Social.Modules
{
    internal class TwitterApi
    {
        const string _query = "http://public.newsharecounts.com/count.json?url={0}";
        int _timeout;

        internal TwitterApi(int timeout)
        {
            _timeout = timeout;
        }

        internal TwitterData GetServiceData(string url, WebProxy proxy)
        {
            try
            {
                using (WebDownload data_download = new WebDownload(_timeout))
                {
                    data_download.Proxy = proxy;
                    string result = data_download.DownloadString(string.Format(_query, Uri.EscapeDataString(url)));

                    // A reply without a count field still yields an object, so the caller marks
                    // the attempt valid with Tweets null.
                    return JsonConvert.DeserializeObject<TwitterData>(result);
                }
            }
            catch { }

            return null;
        }
    }
}
