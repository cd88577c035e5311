namespace Checker.Common.Models
{
    /// <summary>
    /// Адрес для проверки и запрошенные по нему параметры
    /// </summary>
    public class UrlAnalysis
    {
        public int ID { get; set; }
        public string Url { get; set; }
        public string[] Parameters { get; set; }
    }
}
