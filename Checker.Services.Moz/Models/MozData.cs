/*
 * Carries one URL's metrics as deserialized from a JSON reply keyed by short column names, plus
 * the IResult fields that tie it back to a request. The metric properties are nullable, so columns
 * absent from the reply stay null rather than zero.
 */
using Checker.Common.Interfaces;
using System.Runtime.Serialization;
namespace Checker.Services.Moz.Models
{
    [DataContract]
    public class MozData : IResult
    {
        [DataMember(Name = "umrp")]
        public double? Rank
        {
            get;
            set;
        }

        [DataMember(Name = "utrr")]
        public double? TrustRaw
        {
            get;
            set;
        }

        [DataMember(Name = "utrp")]
        public double? Trust
        {
            get;
            set;
        }

        [DataMember(Name = "uid")]
        public int? Links
        {
            get;
            set;
        }

        [DataMember(Name = "upa")]
        public double? PageAuthority
        {
            get;
            set;
        }

        [DataMember(Name = "pda")]
        public double? DomainAuthority
        {
            get;
            set;
        }

        [DataMember(Name = "umrr")]
        public double? RankRaw
        {
            get;
            set;
        }

        #region IResult

        /// <summary>
        /// ID, KEY and PARAMETERS are filled in by MozService after the fetch, not from JSON;
        /// ISVALID is set true by MozServiceAPI only once a reply has been parsed.
        /// </summary>
        public int ID { get; set; }
        public string KEY { get; set; }
        public string[] PARAMETERS { get; set; }
        public bool ISVALID { get; set; }

        #endregion
    }
}
