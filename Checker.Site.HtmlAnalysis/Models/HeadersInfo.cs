namespace Checker.Site.HtmlAnalysis.Models
{
    /// <summary>
    /// Классос заголовкам H2..H6 страници
    /// </summary>
    public class HeadersInfo
    {		
		/// <summary>
		/// H2
		/// </summary>
		public string[] H2 { get; set; } 
		/// <summary>
		/// H3
		/// </summary>
		public string[] H3 { get; set; }
		/// <summary>
		/// H4
		/// </summary>
		public string[] H4 { get; set; }
		/// <summary>
		/// H5
		/// </summary>
		public string[] H5 { get; set; }
		/// <summary>
		/// H6
		/// </summary>
		public string[] H6 { get; set; }
    }
}
