/*
 * Reads result counts from Bing search HTML using HtmlAgilityPack. GetBingIndexData parses only
 * when the b_tween block exists, and returns null otherwise or on any exception. IsNoResultsPage
 * lets the caller turn that null into zero when the page shows the no-results marker.
 */
using System;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace Checker.SE.Bing.Parser
{
	internal class BingParser
	{
		/// <summary>
		/// GetBingIndexData - получить индекс страниц страницы
		/// </summary>
		internal int? GetBingIndexData(string html)
		{
			int? result = null;

			try
			{
				var doc = new HtmlDocument();
				doc.LoadHtml(html);

				if (doc.DocumentNode.SelectSingleNode("//div[@id='b_tween']") != null)
				{
					result = ParseTotalCount(doc);
				}
			}
			catch { }

			return result;
		}

		/// <summary>
		/// IsNoResultsPage - страница поиска, на которой нет результатов
		/// </summary>
		internal bool IsNoResultsPage(string html)
		{
			var doc = new HtmlDocument();
			doc.LoadHtml(html);

			return doc.DocumentNode.SelectSingleNode("//li[@class='b_no']") != null;
		}

		/// <summary>
		/// ParseTotalCount - получить количество найденных страниц
		/// </summary>
		private int? ParseTotalCount(HtmlDocument doc)
		{
			var span_total_results = doc.DocumentNode.SelectSingleNode("//div[@id='b_content']//span");
			string digits = string.Empty;
			if (span_total_results != null && !String.IsNullOrEmpty(span_total_results.InnerText))
			{
				// Removes every non-digit, so text like "1,230 results" becomes "1230".
				digits = Regex.Replace(span_total_results.InnerText, @"[^\d]", "");
			}
			else
				return null;

			int count = 0;
			// TryParse fails on an empty string or a value beyond Int32 range, which gives null.
			if (Int32.TryParse(digits, out count))
				return count;

			return null;
		}
	}
}
