/*
 * Holds a Moz access ID and secret key as two settable strings.
 */
namespace Checker.Services.Moz.Models
{
	public class MozAPICredentialsInfo
	{
		public string AccessID
		{
			get;
			set;
		}

		public string SecretKey
		{
			get;
			set;
		}
	}
}
