/*
 * Runs one Ahrefs lookup per URL inside the threaded analysis framework of the base class and
 * raises each outcome as a result event. Initialize must run before any analysis, since it sets
 * the thread and retry settings and builds the API client that GetAnalysisData calls. Each URL is
 * retried until a response is valid, a stop is requested or the attempts run out. The result is
 * then tagged with the URL's ID, the service key and the matching parameters.
 */
using System;
using System.Linq;
using System.Threading;

using Checker.Common;
using Checker.Common.Interfaces;
using Checker.Common.Models;
using Checker.Utils.WebUtils;
using Newtonsoft.Json;
using Checker.Services.Ahrefs.Models;
using Checker.Models;

namespace Checker.Services.Ahrefs
{
    public class AhrefsService : BasicAnalysis, IAnalysis
    {
        private IAhrefsService _ahrefs;
        private string[] _parameters;
        public override event Action<IResult> NewResult;
        private string _key_ahrefs_api = String.Empty;

        private MODE _mode = MODE.DOMAIN;

        public AhrefsService(string key, string[] parameters, string key_ahrefs_api, MODE mode)
        {
            _parameters = parameters;
            _service_key = key;
            _key_ahrefs_api = key_ahrefs_api;
            _mode = mode;
        }

        public void Initialize(int count_threads, int delay_between_requests, int attempts_count, ProxyProvider proxy_provider = null)
        {
            _threads_count = count_threads;
            _threads = new Thread[_threads_count];
            _proxy_provider = proxy_provider;
            _delay_between_requests = delay_between_requests;
            _attempts_count = attempts_count;

            // Built here, not in the constructor, so it picks up the base timeout; creating it
            // also resets the timeout shared by every API client.
            _ahrefs = new AhrefsServiceAPI(_key_ahrefs_api, _parameters, _timeout, _mode);
        }

        protected override void GetAnalysisData(UrlAnalysis url)
        {
            AhrefsData result = new AhrefsData();

            // Runs at most _attempts_count times, stopping early on a valid result or a stop
            // request. With a count of zero or less the loop never runs and the empty result is
            // reported.
            for (int i = _attempts_count; i > 0; i--)
            {
                result = _ahrefs.GetDataFromAhrefs(url, GetWebProxy(_service_key));
                if (result.ISVALID || _flag_stop) break;
            }

            result.ID = url.ID;
            result.KEY = _service_key;
            // Keeps only the service parameters the URL asked for, in service order: {a,b,c}
            // against {c,a} gives {a,c}.
            result.PARAMETERS = _parameters.Where(x => url.Parameters.Contains(x)).ToArray();
            NewResult(result);
        }

        string IAnalysis.ServiceKey => ServiceKey;
        event Action<UrlAnalysis, string> IAnalysis.StartWorking { add { StartWorking += value; } remove { StartWorking -= value; } }
        event Action IAnalysis.Finished { add { Finished += value; } remove { Finished -= value; } }

        void IAnalysis.Start(UrlAnalysis[] urls) => Start(urls);

        void IAnalysis.Stop() => Stop();
    }
}
