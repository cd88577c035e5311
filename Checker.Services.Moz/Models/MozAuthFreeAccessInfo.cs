/*
 * Maps a JSON object with level, display name, toolbar version, expiry, access ID and signature
 * fields onto properties through data-contract names; the expiry is read as a 32-bit int.
 */
using System.Runtime.Serialization;
namespace Checker.Services.Moz.Models
{
	[DataContract]
	internal class MozAuthFreeAccessInfo
	{
		[DataMember(Name = "level")]
		public string Level
		{
			get;
			set;
		}

		[DataMember(Name = "display_name")]
		public string DisplayName
		{
			get;
			set;
		}

		[DataMember(Name = "toolbar_version")]
		public string ToolbarVersion
		{
			get;
			set;
		}

		[DataMember(Name = "expires")]
		public int Expires
		{
			get;
			set;
		}

		[DataMember(Name = "access_id")]
		public string AccessId
		{
			get;
			set;
		}

		[DataMember(Name = "signature")]
		public string Signature
		{
			get;
			set;
		}
	}
}
