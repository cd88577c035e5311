/*
 * Carries one URL's Bing counts; metrics that were not requested or that failed stay null, and
 * ISVALID marks an obtained count.
 */
using Checker.Common.Interfaces;
using Checker.Common.Models;

namespace Checker.SE.Bing.Models
{
	public class BingData : IResult
	{
		public int ID { get; set; }
		public string KEY { get; set; }
		public string[] PARAMETERS { get; set; }

		public bool ISVALID { get; set; }

		public int? Index { get; set; }
		public bool? InIndex { get; set; }
		public int? LinksFromDomain { get; set; }
	}
}
