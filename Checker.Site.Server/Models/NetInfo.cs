using System.Collections.Generic;

namespace Checker.Site.Server.Models {
  /// <summary>
  /// Информация о хостах одной подсети.
  /// </summary>
  public class NetInfo {
    /// <summary>
    /// id-подсети в которой хосты(страны) находятся
    /// </summary>
    public int IDGroup { get; set; }
    private List<QueueData> _ip_address_group = new List<QueueData>();
    /// <summary>
    /// Exposes the live list without copying, so callers add further hosts of this subnet to it
    /// directly.
    /// </summary>
    public List<QueueData> QueueDataGroup { get { return _ip_address_group; } }

    /// <summary>
    /// A group never starts empty: the first queued host is added with the subnet id.
    /// </summary>
    public NetInfo(int id, QueueData queue_data) {
      IDGroup = id;
      _ip_address_group.Add(queue_data);
    }
  }
}
