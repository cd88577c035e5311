using Checker.Common.Interfaces;
using Checker.Site.HtmlAnalysis.RobotsTxT;
using Checker.Utils.WebUtils.Models;
using System.Drawing;

namespace Checker.Site.HtmlAnalysis.Models
{
    /// <summary>
    /// Данные по анализу страницы
    /// </summary>
    public class HtmlAnalysisData : IResult
	{
		/// <summary>Конструктор</summary>
		public HtmlAnalysisData()
		{
            // Both nested objects are created here so callers can fill Language and H2_H6Headers
            // directly; a default-constructed instance never has these two null.
            Language = new LangInfo();
            H2_H6Headers = new HeadersInfo();
		}
        /// <summary>
        /// URL
        /// </summary>
		public string URL { get; set; }
		/// <summary>
		/// ID задачи
		/// </summary>
		public int ID { get; set; }
		/// <summary>
		/// Ключ задачи
		/// </summary>
		public string KEY { get; set; }
		/// <summary>
		/// Favicon
		/// </summary>
		public Bitmap Favicon { get; set; }
		/// <summary>
		/// Конструктор с URL
		/// </summary>
		/// <param name="url">URL</param>
		public HtmlAnalysisData(string url) : this()
		{
			// Chains to the parameterless constructor first, so the nested objects exist before
			// the URL is set.
			URL = url;
		}
		/// <summary>
		/// Внутренние ссылки на страницы сайта. Уникальные
		/// </summary>
		public string[] InternalUrls { get; set; }
		/// <summary>
		/// Количество внутренних ссылок на страницы сайта. Уникальные
		/// </summary>
		public int? InternalUrlsCount { get; set; }
		/// <summary>
		/// Внешние ссылки на страницы сайта. Уникальные
		/// </summary>
		public string[] ExternalUrls { get; set; }
		/// <summary>
		/// Количество внешних ссылок на страницы сайта. Уникальные
		/// </summary>
		public int? ExternalUrlsCount { get; set; }
		/// <summary>
		/// Ссылки Outgoing на страницы сайта. Уникальные
		/// </summary>
		public string[] OutgoingUrls { get; set; }
		/// <summary>
		/// Количество ссылок Outgoing на страницы сайта. Уникальные
		/// </summary>
		public int? OutgoingUrlsCount { get; set; }
		/// <summary>
		/// Язык сайта
		/// </summary>
		public LangInfo Language { get; set; }
		/// <summary>
		/// Значение тэгов Title на страницах сайта
		/// </summary>
		public string[] Titles { get; set; }
		/// <summary>
		/// Количество символов содержащихся в тегах Title. Сумарно по всем Title
		/// </summary>
		public int? CharactersTitlesCount { get; set; }
		/// <summary>
		/// Количество слов содержащихся в тегах Title. Сумарно по всем Title
		/// </summary>
		public int? WordsTitlesCount { get; set; }
		/// <summary>
		/// Количество тегов Title на страницах сайта
		/// </summary>
		public int? TitlesCount { get; set; }
		/// <summary>
		/// Значение тегов Description на страницах сайта
		/// </summary>
		public string[] Descriptions { get; set; }
		/// <summary>
		/// Количество тегов Description на страницах сайта
		/// </summary>
		public int? DescriptionsCount { get; set; }
		/// <summary>
		/// Значение тегов Keywords на страницах сайта
		/// </summary>
		public string[] Keywords { get; set; }
		/// <summary>
		/// Количество тегов Keywords на страницах сайта
		/// </summary>
		public int? KeywordsCount { get; set; }
		/// <summary>
		/// Значение тегов Robots на страницах сайта.
		/// </summary>
		public string[] MetaRobots { get; set; }
		/// <summary>
		/// Количество тегов Robots на страницах сайта.
		/// </summary>
		public int? MetaRobotsCount { get; set; }
		/// <summary>
		/// Значение тегов link rel=canonical на страницах сайта.
		/// </summary>
		public string[] LinksCanonical { get; set; }
		/// <summary>
		/// Количество тегов link rel=canonical на страницах сайта.
		/// </summary>
		public int? LinksCanonicalCount { get; set; }
		/// <summary>
		/// Значение link rel=canonical для хедера
		/// </summary>
		public string LinkCanonicalHeader { get; set; }
		/// <summary>
		/// Код ответа сервера
		/// </summary>
		public string StatusCode { get; set; }
		/// <summary>
		/// Количество символов содержащихся в тегах Description. Сумарно по всем Description
		/// </summary>
		public int? CharactersDescriptionsCount { get; set; }
		/// <summary>
		/// Количество слов содержащихся в тегах Description. Сумарно по всем Description
		/// </summary>
		public int? WordsDescriptionsCount { get; set; }
		/// <summary>
		/// Количество символов содержащихся в тегах Keywords. Сумарно по всем Keywords
		/// </summary>
		public int? CharactersKeywordsCount { get; set; }
		/// <summary>
		/// Количество слов содержащихся в тегах Keywords. Сумарно по всем Keywords
		/// </summary>
		public int? WordsKeywordsCount { get; set; }
		/// <summary>
		/// Значение заголовков H1 на странице
		/// </summary>
		public string[] H1Headers { get; set; }
		/// <summary>
		/// Количество заголовков H1 на странице
		/// </summary>
		public int? H1HeadersCount { get; set; }
		/// <summary>
		/// Значения заголовков H2..H6 на странице
		/// </summary>
		public HeadersInfo H2_H6Headers { get; set; }
		/// <summary>
		/// Количество заголовков H2..H6 на странице
		/// </summary>
		public int? H2_H6HeadersCount { get; set; }
		/// <summary>
		/// Количество символов содержащихся на странице с пробелами
		/// </summary>
		public int? CharactersCount { get; set; }
		/// <summary>
		/// Количество символов содержащихся на странице без пробелов
		/// </summary>
		public int? CharactersNoSpacesCount { get; set; }
		/// <summary>
		/// Количество слов содержащихся на странице
		/// </summary>
		public int? WordsCount { get; set; }
		/// <summary>
		/// Указывает на наличие файла robots.txt
		/// </summary>
		public bool? IsRobotsTxtExist { get; set; }
		/// <summary>
		/// Указывает разрешен ли URL данному User-Agent
		/// </summary>
		public bool? IsAllowedRobots { get; set; }
		/// <summary>
		/// Х-Robots tag найден
		/// </summary>
		public bool? XRobotsTag { get; set; }
		/// <summary>
		/// Content-type
		/// </summary>
		public string ContentType { get; set; }
		/// <summary>
		/// Размер страницы в байтах
		/// </summary>
		public int? ContentSize { get; set; }
		/// <summary>
		/// Количество перенаправлений
		/// </summary>
		public int? RedirectsCount { get; set; }
		/// <summary>
		/// Список переходов
		/// </summary>
		public Redirect[] Redirects { get; set; }

		/// <summary>
		/// Параметры задачи
		/// </summary>
		public string[] PARAMETERS { get; set; }
		/// <summary>
		/// Валидность результатов
		/// </summary>
		public bool ISVALID { get; set; }
        
		/// <summary>
		/// Устанавливаем значения по умолчанию для их остальных методов. Данный метод устанавливает только те значения которые не устанавливаются другими методами.
		/// </summary>
		public void SetDefaultValues()
		{
            // Every count is zeroed here; this method does not touch the arrays, Favicon, the
            // robots flags or the redirect data.
            CharactersTitlesCount = 0;
            WordsTitlesCount = 0;
            TitlesCount = 0;

            DescriptionsCount = 0;

            KeywordsCount = 0;

            MetaRobotsCount = 0;

            LinksCanonicalCount = 0;
			

			// Character and word totals are summed over all tags of a kind, so they start at zero
			// rather than null.
			CharactersDescriptionsCount = 0;
            WordsDescriptionsCount = 0;
            CharactersKeywordsCount = 0;
            WordsKeywordsCount = 0;
			
            // H1 and H2..H6 counts are kept apart; H2_H6HeadersCount covers all five levels
            // together.
            H1HeadersCount = 0;
			
            H2_H6HeadersCount = 0;
			
            // CharactersCount includes spaces and CharactersNoSpacesCount excludes them, so the
            // first is never below the second for the same text.
            CharactersCount = 0;

            CharactersNoSpacesCount = 0;

			WordsCount = 0;

            // The link counts describe unique URLs, matching the arrays they count.
            InternalUrlsCount = 0;
            ExternalUrlsCount = 0;
            OutgoingUrlsCount = 0;
		}
    }
}
