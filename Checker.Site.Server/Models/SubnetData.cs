/*
 * Describes a subnet as an IResult keyed by ID and KEY, linked to a group through ID_Group;
 * ISVALID stays false and PARAMETERS null unless set later.
 */
using Checker.Common.Interfaces;

namespace Checker.Site.Server.Models {
  /// <summary>
  /// Подсеть
  /// </summary>
  public class SubnetData : IResult {
    public int ID { get; set; }
    public string KEY { get; set; }
    public string[] PARAMETERS { get; set; }
    public bool ISVALID { get; set; }
    public int ID_Group { get; set; }

    public SubnetData(int id, string key, int id_group) {
      ID = id;
      KEY = key;
      ID_Group = id_group;
    }
  }
}
