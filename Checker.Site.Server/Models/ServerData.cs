/*
 * Carries one host's location lookup result as an IResult. It holds the address both as text and
 * as an IPAddress, along with the country, region, country code and flag image.
 */
using Checker.Common.Interfaces;
using System.Drawing;
using System.Net;

namespace Checker.Site.Server.Models {
  public class ServerData : IResult {
    public int ID { get; set; }
    public string KEY { get; set; }
    public string[] PARAMETERS { get; set; }
    public bool ISVALID { get; set; }
    public string IP { get; set; }
    public string Country { get; set; }
    public string Region { get; set; }
    public string CountryCode { get; set; }
    public Bitmap Flag { get; set; }
    public IPAddress IP_Address { get; set; }

    public ServerData(bool is_valid = true) {
      ISVALID = is_valid;
    }

    /// <summary>
    /// Chains to the first constructor with true, so every result built from an address is valid; a
    /// null ip throws on ToString.
    /// </summary>
    public ServerData(IPAddress ip, string code, string region, string country, Bitmap flag) : this(true) {
      IP = ip.ToString();
      IP_Address = ip;
      CountryCode = code;
      Region = region;
      Country = country;
      Flag = flag;
    }
  }
}
