/*
 * Requests Moz URL metrics over HTTP, authenticating each call with an HMAC-SHA1 signature over
 * the access ID and an expiry time, and deserializes the JSON reply into MozData.
 */
using Checker.Services.Moz.Models;
using Checker.Utils.WebUtils;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
namespace Checker.Services.Moz
{
    public class MozServiceAPI
    {
        /// <summary>
        /// Each instance signs its requests with its own credentials.
        /// </summary>
        private readonly string _access_id = string.Empty;
        private readonly string _secret_key = string.Empty;
        private readonly int _timeout;

        /// <summary>
        /// Placeholders are the encoded URL, the column bitmask, the access ID, the expiry and the
        /// signature.
        /// </summary>
        private const string _params_query = "http://lsapi.seomoz.com/linkscape/url-metrics/{0}?Cols={1}&AccessID={2}&Expires={3}&Signature={4}";

        public MozServiceAPI(string access_id, string secret_key, int timeout)
        {
            _access_id = access_id;
            _secret_key = secret_key;
            _timeout = timeout;
        }

        public MozData GetUrlMetrics(string url, long bitflagSum, WebProxy proxy)
        {
            string encodedUrl = HttpUtility.UrlEncode(url);
            try
            {
                using (WebDownload webDownload = new WebDownload(_timeout))
                {
                    webDownload.Proxy = proxy;
                    // Expiry is the Unix time in seconds plus 300, so the signed request stays
                    // valid for five minutes.
                    TimeSpan timeSpan = DateTime.UtcNow - new DateTime(1970, 1, 1);
                    string expires = ((int)timeSpan.TotalSeconds + 300).ToString();
                    // The signed string is the access ID and the expiry joined by a newline, and
                    // the same expiry goes into the query.
                    MozData data = JsonConvert.DeserializeObject<MozData>(webDownload.DownloadString(string.Format(_params_query, encodedUrl, bitflagSum, _access_id, expires, GenerateExpiresAndKeySignature(_access_id + "\n" + expires))));
                    data.ISVALID = true;
                    return data;
                }
            }
            catch
            {
            }
            // Any failure, network or parse, is swallowed and reported as null.
            return null;
        }

        private string GenerateExpiresAndKeySignature(string stringToSign)
        {
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(_secret_key)))
            {
                // The Base64 signature is URL-encoded because it can contain +, / and =.
                return HttpUtility.UrlEncode(Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign))));
            }
        }
    }
}
