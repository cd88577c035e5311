/*
 * Fetches Moz URL metrics for each UrlAnalysis handed to GetAnalysisData and raises NewResult with
 * the outcome. The request's parameter codes are folded into a column bitmask, then GetMozData
 * sends requests through MozServiceAPI with the stored credentials, drawing a fresh proxy from
 * GetWebProxy before each retry. Two nested loops both use _attempts_count, the outer in
 * GetAnalysisData and the inner per GetMozData call, and both stop early on a valid result or when
 * _flag_stop is set.
 */
using Checker.Common;
using Checker.Common.Interfaces;
using Checker.Common.Models;
using Checker.Models;
using Checker.Services.Moz.Models;
using Checker.Utils.WebUtils;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Web;
namespace Checker.Services.Moz
{
    public class MozService : BasicAnalysis, IAnalysis
    {
        #region props
        private string _moz_access_id = string.Empty;
        private string _moz_secret_key = string.Empty;
        #endregion
        #region ctor
        public MozService(string key)
        {
            _service_key = key;
        }
        /// <summary>
        /// Chains to the single-key constructor so _service_key is set before the credentials are
        /// stored; unless both credentials are non-empty, no request is ever sent.
        /// </summary>
        public MozService(string key, string moz_access_id, string moz_secret_key)
            : this(key)
        {
            _moz_access_id = moz_access_id;
            _moz_secret_key = moz_secret_key;
        }
        #endregion
        #region api
        /// <summary>
        /// Sizes the thread slot array to count_threads; proxy_provider may be left null.
        /// </summary>
        public void Initialize(int count_threads, int delay_between_requests, int attempts_count, ProxyProvider proxy_provider = null)
        {
            _threads_count = count_threads;
            _threads = new Thread[_threads_count];

            _proxy_provider = proxy_provider;

            _delay_between_requests = delay_between_requests;

            _attempts_count = attempts_count;
        }
        #endregion
        #region events
        public override event Action<IResult> NewResult;
        #endregion
        #region support
        protected override void GetAnalysisData(UrlAnalysis url)
        {
            MozData data = new MozData();
            int attempts_count = this._attempts_count;
            long bitflagSum = GetBitflagSum(url.Parameters);
            while (attempts_count > 0)
            {
                data = GetMozData(url.Url, bitflagSum, GetWebProxy(_service_key));
                attempts_count--;
                if (data.ISVALID || _flag_stop)
                {
                    break;
                }
            }

            // Identity fields are copied even when every attempt failed, so subscribers receive an
            // invalid result rather than nothing.
            data.ID = url.ID;
            data.KEY = _service_key;
            data.PARAMETERS = url.Parameters;

            NewResult(data);
        }

        private MozData GetMozData(string url, long bitflagSum, WebProxy proxy)
        {
            int i_attempt = _attempts_count;
            MozData data = new MozData();
            if (!string.IsNullOrEmpty(_moz_access_id) && !string.IsNullOrEmpty(_moz_secret_key))
            {
                MozServiceAPI mozServiceAPI = new MozServiceAPI(_moz_access_id, _moz_secret_key, _timeout);
                // With _attempts_count 3 the request runs with i_attempt at 2 and then 1, where
                // the i_attempt <= 1 check ends the loop, so two tries; counts 1 and 2 give one
                // try.
                while (i_attempt-- > 0)
                {
                    try
                    {
                        MozData response = mozServiceAPI.GetUrlMetrics(url, bitflagSum, proxy);
                        // A null response keeps the empty MozData, whose ISVALID stays false, so
                        // the loop goes on to retry.
                        if (response != null)
                        {
                            data = response;
                        }
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(1000);
                    }
                    if (_flag_stop || data.ISVALID || i_attempt <= 1)
                    {
                        break;
                    }
                    proxy = GetWebProxy(_service_key);
                }
            }
            return data;
        }

        private long GetBitflagSum(string[] parameters)
        {
            long bitflagSum = 0;
            // Each recognized code adds one power of two, and codes joined by || share a flag that
            // is added once; for example c07dbd8b plus 43c5ad8c gives 2048 + 16384 = 18432, and no
            // match gives 0.
            if (parameters.Contains("892506af"))
            {
                bitflagSum += 68719476736;
            }
            if (parameters.Contains("c07dbd8b"))
            {
                bitflagSum += 2048;
            }
            if (parameters.Contains("43c5ad8c") || parameters.Contains("29ac197e"))
            {
                bitflagSum += 16384;
            }
            if (parameters.Contains("cb6a0684"))
            {
                bitflagSum += 34359738368;
            }
            if (parameters.Contains("2fc30465") || parameters.Contains("174c6dc1"))
            {
                bitflagSum += 524288;
            }
            return bitflagSum;
        }
        #endregion
    }
}
