using Checker.Common.Interfaces;
using System;
using System.Linq;
using System.Drawing;

namespace Checker.Services.Alexa.Models
{
    /// <summary>
    /// One lookup result; the rank and link values stay null when their cell was not found on the
    /// page.
    /// </summary>
    public class AlexaData: IResult
    {
        #region Public interface implementation

        /// <summary>
        /// Tuple ID. Must be the same to incoming tuple ID
        /// UrlAnalysis.ID = AlexaData.ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Tuple service key. Must be the same to Analysis class key
        /// </summary>
        public string KEY { get; set; }

        /// <summary>
        /// Service params
        /// </summary>
        public string[] PARAMETERS { get; set; }

        /// <summary>
        /// Is service got valid data from URL
        /// </summary>
        public bool ISVALID { get; set; }

        #endregion

        public int? GlobalRank { get; set; }
        /// <summary>
        /// Set to 0 when the cell exists but its number cannot be parsed.
        /// </summary>
        public int? SitesLinking { get; set; }
        /// <summary>
        /// Set to 0 when the rank text cannot be parsed, and left null when the cell is absent.
        /// </summary>
        public int? LocalRank { get; set; }
        public Bitmap Flag { get; set; }
    }
}
