/*
 * Runs Majestic lookups for queued urls on the worker threads of BasicAnalysis and reports each
 * outcome through NewResult. The first configured parameter chooses the mode: index-item keys make
 * each worker drain the shared queue in batches of up to 100 and send one GetIndexItemInfo request
 * per batch, while hosted-domain keys hand control to the base DoWork. Requests go through a
 * MajesticServiceAPI that exists only when both credentials are given; without it, the batch path
 * and the per-url override emit empty, invalid results instead.
 */
using Checker.Common;
using Checker.Common.Interfaces;
using Checker.Common.Models;
using Checker.Services.Majestic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Checker.Services.Majestic
{
    public class MajesticService : BasicAnalysis, IAnalysis
    {
        #region Vars
        /// <summary>
        /// Null when either credential was empty; both GetAnalysisData overloads then skip the
        /// remote call.
        /// </summary>
        private MajesticServiceAPI _majestic;
        /// <summary>
        /// Configured parameter keys; DoWork reads element 0, so only the five-argument constructor
        /// leaves the service ready to run.
        /// </summary>
        private string[] _parameters;
        #endregion

        #region Events
        public override event Action<IResult> NewResult;
        string IAnalysis.ServiceKey { get { return base.ServiceKey; } }
        event Action<UrlAnalysis, string> IAnalysis.StartWorking
        {
            add { base.StartWorking += value; }
            remove { base.StartWorking -= value; }
        }
        event Action IAnalysis.Finished
        {
            add { base.Finished += value; }
            remove { base.Finished -= value; }
        }
        #endregion

        #region Construct

        public MajesticService(string key) { _service_key = key; }
        public MajesticService(string key, string[] parameters, string appApiKey, string accessToken, SCOPE scope)
            : this(key)
        {
            _parameters = parameters;
            if (!string.IsNullOrEmpty(appApiKey) && !string.IsNullOrEmpty(accessToken))
                _majestic = new MajesticServiceAPI(_service_key, appApiKey, accessToken, scope);
        }

        /// <summary>
        /// Stores the threading, delay and retry settings in base fields; an attempts_count of zero
        /// or less means no request is made and empty results are sent.
        /// </summary>
        public void Initialize(int count_threads, int delay_between_requests, int attempts_count, 
                                                                    Checker.Models.ProxyProvider proxy_provider = null)
        {
            _threads_count = count_threads;
            _threads = new Thread[_threads_count];
            _proxy_provider = proxy_provider;
            _delay_between_requests = delay_between_requests;
            _attempts_count = attempts_count;
        }
        #endregion

        #region Methods
        protected override void DoWork()
        {
            // A first parameter in neither key list starts no work here.
            if (Constants.IndexItemInfoCommandKeys.Contains(_parameters[0]))
                DoWorkForIndexItemInfo();
            else
                if (Constants.HostedDomainsCommandKeys.Contains(_parameters[0]))
                    base.DoWork();
        }

        private void DoWorkForIndexItemInfo()
        {
            // Any exception ends this worker silently; the finally still counts it as finished,
            // once per worker.
            try
            {
                while (true)
                {
                    // Checked without the lock; the locked loop below rechecks Count, so a queue
                    // emptied by another thread only yields an empty batch, which is skipped.
                    if (_flag_stop || _queue.Count == 0)
                        return;

                    Thread.Sleep(_delay_between_requests);

                    // Example: with 250 urls and one thread, the batches are 100, 100 and 50, each
                    // preceded by the delay.
                    int max_urls_in_one_iteration = 100;
                    List<UrlAnalysis> data = new List<UrlAnalysis>();
                    lock (_queue.SyncRoot)
                        while (_queue.Count > 0 && data.Count < max_urls_in_one_iteration)
                        {
                            UrlAnalysis url = _queue.Dequeue() as UrlAnalysis;
                            data.Add(url);

                            // StartWorking is raised while the queue lock is held, as each url is
                            // taken.
                            OnStartWorking(url, _service_key);
                        }

                    if (data.Count > 0)
                        this.GetAnalysisData(data.ToArray());
                }
            }
            catch (Exception) { }
            finally { Interlocked.Increment(ref _finished_thread_count); }
        }

        protected override void GetAnalysisData(UrlAnalysis url)
        {
            IResult result = new MajesticData();
            // Retries up to _attempts_count times, stopping early on a valid result or a stop
            // request; the last attempt's result is kept even if invalid.
            int i = _attempts_count;
            if (_majestic != null)
            {
                for (; i > 0; i--)
                {
                    result = _majestic.GetMajesticData(url, _parameters.Where(x => url.Parameters.Contains(x)).ToArray());
                    if (result.ISVALID || _flag_stop)
                        break;
                }
            }
            else
                result = new MajesticData();

            // These overwrite what the API set, so the result always carries this url's ID and the
            // parameters it asked for, in _parameters order.
            result.ID = url.ID;
            result.KEY = _service_key;
            result.PARAMETERS = _parameters.Where(x => url.Parameters.Contains(x)).ToArray();
            NewResult(result);
        }

        private void GetAnalysisData(UrlAnalysis[] urls)
        {
            MajesticData[] result = null;
            // A batch counts as failed only when the API returns null; each retry resends the
            // whole batch.
            int i = _attempts_count;
            if (_majestic != null)
            {
                for (; i > 0; i--)
                {
                    result = _majestic.GetMajesticData(urls, _parameters);
                    if (result != null || _flag_stop) break;
                }
            }

            // When every attempt fails, each url in the batch still gets one empty result.
            if (result != null)
            {
                foreach (MajesticData data in result)
                    NewResult(data);
            }
            else
                SendEmptyResults(urls);
        }

        private void SendEmptyResults(UrlAnalysis[] urls)
        {
            foreach (UrlAnalysis url in urls)
            {
                MajesticData data = new MajesticData();
                data.ID = url.ID;
                data.KEY = _service_key;
                data.PARAMETERS = _parameters.Where(x => url.Parameters.Contains(x)).ToArray();
                NewResult(data);
            }
        }

        /// <summary>
        /// The explicit interface members forward to BasicAnalysis.
        /// </summary>
        void IAnalysis.Start(UrlAnalysis[] urls) { base.Start(urls); }
        void IAnalysis.Stop() { base.Stop(); }
        #endregion
    }
}
