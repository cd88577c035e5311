/*
 * Base class for analysis modules that spreads a list of addresses over worker threads. Start
 * fills a synchronized queue and starts _threads_count background threads running RunWorker. Each
 * worker's DoWork takes addresses one at a time until the queue is empty or Stop is called. For
 * each address it raises StartWorking, waits the configured delay and passes the address to the
 * subclass's GetAnalysisData. The shared counter _running_threads lets the last exiting worker
 * raise Finished, even when DoWork throws. Start needs _threads to hold at least _threads_count
 * slots.
 */
using System;
using System.Collections;
using System.Net;
using System.Threading;

using Checker.Common.Interfaces;
using Checker.Common.Models;
using Checker.Models;
using Checker.Utils.WebUtils;
using Checker.Utils.WebUtils.Models;

namespace Checker.Common
{
    /// <summary>
    /// Основа модулей анализа: очередь адресов, рабочие потоки и общие запросы
    /// </summary>
    public abstract class BasicAnalysis
    {
        #region Поля

        protected string _service_key;
        protected int _threads_count;
        protected Thread[] _threads;
        protected int _delay_between_requests;
        protected int _attempts_count;
        /// <summary>
        /// Таймаут запроса в миллисекундах
        /// </summary>
        protected int _timeout = 30000;
        protected ProxyProvider _proxy_provider;
        /// <summary>
        /// Volatile so that workers see the value written by Stop on another thread rather than a
        /// cached copy.
        /// </summary>
        protected volatile bool _flag_stop;
        /// <summary>
        /// Общая очередь адресов; Count и Dequeue синхронизированы
        /// </summary>
        protected Queue _queue = Queue.Synchronized(new Queue());
        /// <summary>
        /// Incremented only when DoWork's loop ends normally; a worker whose DoWork throws is not
        /// counted here, though it still decrements _running_threads.
        /// </summary>
        protected int _finished_thread_count;

        /// <summary>
        /// Число ещё работающих потоков; последний поднимает Finished
        /// </summary>
        private int _running_threads;

        #endregion

        #region События

        public abstract event Action<IResult> NewResult;
        public event Action<UrlAnalysis, string> StartWorking;
        public event Action Finished;

        #endregion

        public string ServiceKey
        {
            get { return _service_key; }
        }

        #region Управление

        /// <summary>
        /// Ставит адреса в очередь и запускает DoWork на _threads_count потоках
        /// </summary>
        public void Start(UrlAnalysis[] urls)
        {
            // Addresses left over from an earlier run are dropped before the new ones are queued.
            _queue.Clear();
            foreach (var url in urls)
                _queue.Enqueue(url);

            _flag_stop = false;
            _finished_thread_count = 0;
            // Set before any thread starts, so an early worker cannot bring the count to zero
            // while others are still to start. With 3 threads and an empty queue the count goes 3,
            // 2, 1, 0, and only the last one raises Finished. With _threads_count of 0 no thread
            // starts and Finished is never raised.
            _running_threads = _threads_count;

            for (int i = 0; i < _threads_count; i++)
            {
                // Background threads do not keep the process alive on their own, so the host must
                // wait for Finished.
                _threads[i] = new Thread(RunWorker) { IsBackground = true };
                _threads[i].Start();
            }
        }

        /// <summary>
        /// Потоки завершаются после адреса, который обрабатывают
        /// </summary>
        public void Stop()
        {
            _flag_stop = true;
        }

        private void RunWorker()
        {
            try
            {
                // Exceptions from DoWork are swallowed so that a failing address ends only this
                // worker, and the finally block still counts it out.
                DoWork();
            }
            catch { }
            finally
            {
                // Decrement returns the new value, so exactly one thread sees 0 and raises
                // Finished on that worker thread.
                if (Interlocked.Decrement(ref _running_threads) == 0)
                    OnFinished();
            }
        }

        protected virtual void DoWork()
        {
            // Checked only between addresses, so Stop lets the address in progress finish.
            while (!_flag_stop)
            {
                UrlAnalysis url;
                // Count and Dequeue are each synchronized, but not as a pair. Holding SyncRoot
                // stops two threads from both seeing Count 1, after which the second Dequeue would
                // throw on an empty queue.
                lock (_queue.SyncRoot)
                {
                    if (_queue.Count == 0)
                        break;
                    url = (UrlAnalysis)_queue.Dequeue();
                }

                OnStartWorking(url, _service_key);
                // The delay comes before every request, including each thread's first one.
                Thread.Sleep(_delay_between_requests);
                GetAnalysisData(url);
            }

            Interlocked.Increment(ref _finished_thread_count);
        }

        protected abstract void GetAnalysisData(UrlAnalysis url);

        #endregion

        #region Вызов событий

        protected virtual void OnStartWorking(UrlAnalysis url, string service_key)
        {
            // Copying the delegate first means a handler removed after the null check cannot cause
            // a null call.
            var handler = StartWorking;
            if (handler != null)
                handler(url, service_key);
        }

        protected virtual void OnFinished()
        {
            var handler = Finished;
            if (handler != null)
                handler();
        }

        /// <summary>
        /// Точка расширения для наследников; само событие NewResult поднимает модуль
        /// </summary>
        protected virtual void OnNewResult(IResult result)
        {
        }

        #endregion

        #region Запросы

        protected WebProxy GetWebProxy(string key)
        {
            return _proxy_provider == null ? null : _proxy_provider.GetWebProxy(key);
        }

        protected ResponsInfo ExecuteWebRequest(string url, WebProxy proxy)
        {
            // new Uri throws on a malformed address, and request errors also reach the caller,
            // unlike ExecuteWebClient.
            return Web.GetHttpResponse(Web.CreateRequest(new Uri(url), proxy, _timeout));
        }

        /// <summary>
        /// Текст страницы; null, если запрос не удался
        /// </summary>
        protected string ExecuteWebClient(string url, WebProxy proxy)
        {
            try
            {
                // WebDownload applies _timeout to each request and replaces the default proxy only
                // when proxy is not null.
                using (var client = new WebDownload(_timeout, proxy))
                    return client.DownloadString(url);
            }
            catch
            {
                return null;
            }
        }

        #endregion
    }
}
