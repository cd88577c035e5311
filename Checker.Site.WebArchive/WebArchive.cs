using Checker.Common;
using Checker.Common.Interfaces;
using Checker.Common.Models;
using Checker.Models;
using Checker.Utils.WebUtils;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using static Checker.Common.Enumerations;

namespace Checker.Site.WebArchive
{
    /// <summary>
    /// Класс, реализующий функциональность сервиса
    /// </summary>
    public class WebArchive : BasicAnalysis, IAnalysis
    {
        /// <summary>
        /// The timestamp of 19000101 asks for the snapshot closest to that date, which is the
        /// earliest capture. Its timestamp is then used as the site's creation date.
        /// </summary>
        private const string _query_age = "http://archive.org/wayback/available?url={0}&timestamp=19000101";
        /// <summary>
        /// With no timestamp, the service returns the snapshot closest to now, which is the latest
        /// copy.
        /// </summary>
        private const string _query_last_url = "http://archive.org/wayback/available?url={0}";
        private const string _xPath = "//div[@id='wbMeta']/p/a[contains(@href,'{0}')]";
        public override event Action<IResult> NewResult;
        private object _object_lock = new object();
        private string[] _properties;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <param name="properties">Набор поддерживаемых свойств</param>
        public WebArchive(string key, string[] properties)
        {
            _service_key = key;
            _properties = properties;
        }

        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="count_threads">Кол-во потоков</param>
        /// <param name="delay_between_requests">Задеркжа междк запросами</param>
        /// <param name="attempts_count">Кол-во попыток при неудачной проверки url</param>
        /// <param name="proxy_provider">Свойства прокси</param>
        public void Initialize(int count_threads, int delay_between_requests, int attempts_count, ProxyProvider proxy_provider = null)
        {
            _threads_count = count_threads;
            _threads = new Thread[_threads_count];
            _proxy_provider = proxy_provider;
            _delay_between_requests = delay_between_requests;
            _attempts_count = attempts_count;
        }
        protected override void GetAnalysisData(UrlAnalysis url)
        {
            WebArchiveData result = new WebArchiveData();
            // Retries until a result is valid or a stop is requested. The last attempt's result is
            // reported even when it is invalid.
            for (var j = _attempts_count; j > 0; j--)
            {
                result = GetWebArchiveData(url);
                if (result.ISVALID || _flag_stop)
                    break;
            }
            result.ID = url.ID;
            result.KEY = _service_key;
            // Reports only the parameters that were both requested for this address and supported
            // by this service.
            result.PARAMETERS = _properties.Where(x => url.Parameters.Contains(x)).ToArray();
            NewResult(result);
        }

        /// <summary>
        /// Получение данных по url
        /// </summary>
        /// <param name="url">Url</param>
        /// <returns></returns>
        private WebArchiveData GetWebArchiveData(UrlAnalysis url)
        {

            var result = new WebArchiveData();

            // An empty address yields an invalid result, so every attempt repeats it.
            if (string.IsNullOrEmpty(url.Url))
                return result;

            try
            {


                // The age request runs only when this parameter was requested for the address and
                // is listed in this service's properties.
                if (url.Parameters.Contains("b19eb40d") && _properties.Contains("b19eb40d"))
                {
                    SetAgeDomain(result, url.Url);
                }

                if (url.Parameters.Contains("d65c1cf2") && _properties.Contains("d65c1cf2"))
                {
                    SetLastUrlInWebArchive(result, url.Url);
                }

                // The result counts as valid when at least one field was filled. An address asking
                // for neither parameter stays invalid and uses up all attempts.
                if (result.Created != null || result.CopyPage != null)
                {
                    result.ISVALID = true;
                }
            }
            catch (Exception) { }

            return result;
        }
        /// <summary>
        /// Возраст страницы
        /// </summary>
        /// <param name="data"></param>
        /// <param name="link"></param>
        private void SetAgeDomain(WebArchiveData data, string link)
        {
            //возвращается объект вида
            /*
             * {
              "url": "yandex.ru",
              "archived_snapshots": {
                "closest": {
                  "available": true,   
                  "url": "http://web.archive.org/web/19960117222501/http://www.yandex.ru/",
                  "timestamp": "19960117222501"             <<---- время создания первого снимка
                  "status": "200"
                }
              }
            }
             */
            string html = null;

            // Both requests share this lock, so only one archive request runs at a time across all
            // worker threads.
            lock (_object_lock)
            {
                // The protocol and www are stripped before the query. SetLastUrlInWebArchive sends
                // the link as given; both are URL-encoded.
                html = ExecuteWebClient(string.Format(_query_age, Uri.EscapeDataString(ClearLink.Clear(link, ClearLinkType.clear_protocol_www))), _proxy_provider != null ? _proxy_provider.GetWebProxy(_service_key) : null);
            }

            if (!string.IsNullOrWhiteSpace(html))
            {
                // The dot skips the single character after the colon. When nothing matches, the
                // group value is empty, ParseExact throws, and the catch in GetWebArchiveData
                // leaves the result invalid.
                var result = Regex.Match(html, "timestamp\":.(\\d*)");
                if (result != null && result.Groups.Count > 1)
                {
                    // For example, "19960117222501" becomes 17 Jan 1996 at 22:25:01.
                    data.Created = DateTime.ParseExact(result.Groups[1].Value, "yyyyMMddHHmmss", null);
                }

            }

        }

        /// <summary>
        /// Последний снимок страницы/домена/субдомена
        /// </summary>
        /// <param name="data"></param>
        /// <param name="link"></param>
        private void SetLastUrlInWebArchive(WebArchiveData data, string link)
        {
            //"url": "yandex.ru",
            //"archived_snapshots": {
            //    "closest": {
            //      "available": true,   
            //      "url": "http://web.archive.org/web/19960117222501/http://www.yandex.ru/",
            //      "timestamp": "19960117222501"             
            //      "status": "200"
            //    }
            //}
            //}
            string html = null;

            lock (_object_lock)
            {
                html = ExecuteWebClient(string.Format(_query_last_url, Uri.EscapeDataString(link)), _proxy_provider != null ? _proxy_provider.GetWebProxy(_service_key) : null);
            }

            if (!string.IsNullOrWhiteSpace(html))
            {
                // The lazy match takes the first quoted url value after "closest" that is followed
                // by a comma, so the queried address before it is skipped.
                var result = Regex.Match(html, "closest.*?url\":\"(.*?)\",");
                if (result != null && result.Groups.Count > 1)
                {
                    data.CopyPage = result.Groups[1].Value;
                }
            }
        }
    }
}
