namespace Checker.Site.HtmlAnalysis.RobotsTxT
{
    /// <summary>
    /// Интерфейс работы с файлом robots.txt
    /// </summary>
    public interface IRobotsService
    {
		/// <summary>
		/// Проверка доступа по Url и User-Agent
		/// </summary>
		/// <param name="requestUrl">Url</param>
		/// <param name="userAgent">User-Agent</param>
		/// <returns></returns>
        RobotsInfo IsAllowed(string requestUrl, string userAgent);
    }
}
