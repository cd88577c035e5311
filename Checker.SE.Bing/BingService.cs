using System;
using System.Threading;
using System.Net;
using System.Linq;

using Checker.Models;
using Checker.Utils.WebUtils;
using Checker.Utils.WebUtils.Models;

using Checker.Common;
using Checker.Common.Models;
using Checker.Common.Interfaces;

using Checker.SE.Bing.Parser;
using Checker.SE.Bing.Models;

namespace Checker.SE.Bing
{
	/// <summary>
	/// Runs one web query per address against the search engine and raises NewResult with the
	/// counts it found.
	/// </summary>
	public class BingService: BasicAnalysis, IAnalysis
	{
		// Dictionary of querys
		private const string _bing_index_query = "http://www.bing.com/search?q=site%3A{0}" ;	//inindex, index
		private const string _bing_linkfromdomain_query = "http://www.bing.com/search?q=linkfromdomain%3A{0}"; //linkfromdomain

		// Bing parser
		private BingParser _parser = new BingParser();

		private string[] _parameters;

		/// <summary>
		/// Конструктор
		/// </summary>
		public BingService(string key, string[] parameters)
		{
			_service_key = key;
			_parameters = parameters;
		}
			
		public override event Action<IResult> NewResult;

		/// <summary>
		/// Initialize - initialization threads for prcess
		/// </summary>
		public void Initialize(int threads_count, int delay_between_requests, int attempts_count, ProxyProvider proxy_provider = null)
		{
			_threads_count = threads_count;
			_threads = new Thread[_threads_count];
			_delay_between_requests = delay_between_requests;
			_proxy_provider = proxy_provider;
			_attempts_count = attempts_count;
		}

		#region Работа с запросами
		/// <summary>
		/// GetAnalysisData - получить метрики
		/// </summary>
		protected override void GetAnalysisData(UrlAnalysis url)
		{
			BingData result = new BingData();

			//Get Bing data
			for (int attempt = _attempts_count; attempt > 0; attempt--)
			{
				// A fresh proxy is asked for on every attempt, so a retry can go through a
				// different route.
				result = GetBingData(url, GetWebProxy(_service_key));
				if (result.ISVALID || _flag_stop) break;
			}

			// Return result
			result.ID = url.ID;
			result.KEY = _service_key;	// Key for Bing search engine
			result.PARAMETERS = this._parameters;
			NewResult(result);
		}

		/// <summary>
		/// GetBingData - получить информацию об урл
		/// </summary>
		private BingData GetBingData(UrlAnalysis url, WebProxy proxy)
		{
			BingData result = new BingData();

			try
			{
				int? count_value = null;

				//inindex или index - количество страниц
				if ((url.Parameters.Contains("e7d5352a") && _parameters.Contains("e7d5352a")) ||
					(url.Parameters.Contains("cd1cdd17") && _parameters.Contains("cd1cdd17")))
				{
					count_value = GetBingIndex(string.Format(_bing_index_query, Uri.EscapeDataString(ClearLink.Clear(url.Url))), proxy);
					if (count_value != null)
					{
						result.Index = count_value;
						// InIndex is derived from the same count, so an Index of 0 reports the
						// address as not indexed.
						result.InIndex = count_value > 0;
						result.ISVALID = true;
					}
					else
						return new BingData();
				}
				//linkfromdomain - количество ссылок, ведущих на страницы с анкором
				if (url.Parameters.Contains("d8edacb1") && _parameters.Contains("d8edacb1"))
				{
					count_value = GetBingIndex(string.Format(_bing_linkfromdomain_query, Uri.EscapeDataString(ClearLink.Clear(url.Url))), proxy);
					if (count_value != null)
					{
						result.LinksFromDomain = count_value;
						result.ISVALID = true;
					}
					else
						return new BingData();
				}
			}
			catch { }

			return result;
		}

		/// <summary>
		/// GetBingIndex - получить количество результатов, используется для index и linkfromdomain
		/// </summary>
		private int? GetBingIndex(string query, WebProxy proxy)
		{
			int? result = null;

			ResponsInfo resp = ExecuteWebRequest(query, proxy);
			if (resp != null && !String.IsNullOrEmpty(resp.Content))
			{
				result = _parser.GetBingIndexData(resp.Content);
				// An OK page without a result block gives 0 only when it is the no-results page;
				// a captcha or block page stays null.
				if (result == null)
				{
					if (resp.StatusCode != null)
					{
						if (resp.StatusCode == HttpStatusCode.OK && _parser.IsNoResultsPage(resp.Content))
							result = 0;
					}
				}
			}

			// Null means the request failed or gave an answer with no count, so it counts as an
			// invalid attempt.
			return result;
		}
		#endregion
	}
}
