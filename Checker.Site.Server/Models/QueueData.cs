using System;
using System.Net;

namespace Checker.Site.Server.Models {
  /// <summary>
  /// Данные, содержащие id-домена и IP-Адреса хоста, которому необходимо
  /// вернуть информацию о принадлежности хоста к стране/стране/городу, а
  /// также иконку флага страны.
  /// </summary>
  public class QueueData {
    /// <summary>
    /// id-домена
    /// </summary>
    public Int32 IDDomain { get; set; }

    /// <summary>
    /// IP-Адрес хоста
    /// </summary>
    public IPAddress IP { get; set; }

    /// <summary>
    /// Stores the given address as is, so a null address is kept and no check is made here.
    /// </summary>
    public QueueData(Int32 id_domain, IPAddress ip) {
      IDDomain = id_domain;
      IP = ip;
    }
  }
}
