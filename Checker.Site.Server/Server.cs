/*
 * Resolves each queued site's host to an IP address, looks that address up in an embedded GeoLite
 * city database and raises the country, region and flag as a result through NewResult. The worker
 * loop inherited from BasicAnalysis calls GetAnalysisData once per URL, and Initialize must fill
 * the thread, delay, attempt and proxy settings before it runs. When subnet search is on, located
 * IPv4 addresses are also sorted into numbered groups that share their first three octets, and
 * each grouping decision raises SubnetData results. The group list is shared by all workers and is
 * only touched under its lock.
 */
using Checker.Common;
using Checker.Common.Models;
using Checker.Site.Server.Models;
using Checker.Utils.CountrysFlags;
using Checker.Utils.WebUtils;
using Checker.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;

namespace Checker.Site.Server
{
    public class Server : BasicAnalysis, Checker.Common.Interfaces.IAnalysis
    {
        private CountrysFlags _countrys_flags;
        private MaxMind.LookupService _lookup_service;
        /// <summary>
        /// Index 0 is a pool of located addresses with no partner yet; every later entry is a
        /// numbered group, matched against its first member.
        /// </summary>
        private List<NetInfo> _subnet_groups = new List<NetInfo>();
        private object _lock_subnet_groups = new object();
        /// <summary>
        /// Last group number handed out; it is pre-incremented, so the first group is 1.
        /// </summary>
        private int _index_group;
        private bool _find_subnet;

        #region *Interface Implementation*

        public override event Action<Common.Interfaces.IResult> NewResult;

        #endregion

        #region *Constructor*

        /// <summary>
        /// The key is stamped on every result, and find_subnet turns on the grouping in
        /// CheckSubnet.
        /// </summary>
        public Server(string key, bool find_subnet = false)
            : base()
        {
            _find_subnet = find_subnet;

            _service_key = key;

            _countrys_flags = new CountrysFlags();
            try
            {
                // A failed load is swallowed, leaving _lookup_service null.
                _lookup_service = new MaxMind.LookupService(Assembly.GetExecutingAssembly().GetManifestResourceStream("Checker.Site.Server.Resources.GeoLiteCity.dat"), MaxMind.LookupService.GEOIP_STANDARD);
            }
            catch { }
        }

        #endregion

        /// <summary>
        /// Sets the fields the base class's workers read; threads_count also sizes the thread
        /// array, so this comes before Start.
        /// </summary>
        public void Initialize(int threads_count, int delay_between_requests, int attempts_count, ProxyProvider proxy_provider = null)
        {
            _threads_count = threads_count;
            _threads = new Thread[_threads_count];

            _delay_between_requests = delay_between_requests;

            _attempts_count = attempts_count;

            _proxy_provider = proxy_provider;
        }

        #region *Analysis*

        protected override void OnFinished()
        {
            base.OnFinished();
        }

        protected override void OnNewResult(Common.Interfaces.IResult result)
        {
            base.OnNewResult(result);
        }

        protected override void GetAnalysisData(UrlAnalysis url)
        {
            ServerData data = new ServerData(false);
            // Runs at most _attempts_count tries; if that count is zero or negative the loop never
            // runs and the empty result is reported.
            for (int i = _attempts_count; i > 0; i--)
            {
                // Each try repeats both the DNS query and the database lookup; a valid result or a
                // stop request ends the retries.
                data = GetServerData(url);
                if (data.ISVALID || _flag_stop)
                {
                    break;
                }
            }
            // Identity fields are set even on an invalid result, so the consumer can still match
            // it to its URL.
            data.ID = url.ID;
            data.KEY = _service_key;
            data.PARAMETERS = url.Parameters;

            NewResult(data);

            // Located servers are grouped only after their own result has been raised.
            if (_find_subnet && data.ISVALID)
                CheckSubnet(data);
        }

        private ServerData GetServerData(UrlAnalysis url)
        {
            // IPAddress.None is the single failure marker from GetDomainIp, covering empty URLs,
            // DNS errors and empty answers.
            var ip_address = GetDomainIp(url.Url);
            if (ip_address != IPAddress.None)
            {
                return GetRegionInfo(ip_address);
            }
            return new ServerData(false);
        }

        private IPAddress GetDomainIp(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return IPAddress.None;
            }
            // The URL is cut down by ClearLink with the Host type, since Dns.GetHostAddresses
            // takes a host name rather than a URL.
            url = ClearLink.Clear(url, ClearLinkType.Host);

            try
            {
                var ip_addresses = Dns.GetHostAddresses(url);
                if (ip_addresses.Length > 0)
                {
                    // Only the first returned address is used; if it is IPv6, IsSameSubnet will
                    // never group it.
                    return ip_addresses[0];
                }
                return IPAddress.None;
            }
            catch { }

            return IPAddress.None;
        }

        #region *Methods*

        /// <summary>
        /// Возвращает информацию о местоположении сервера указанного ip-адреса.
        /// </summary>
        /// <param name="address">IP-адрес сервера.</param>
        public ServerData GetRegionInfo(IPAddress address)
        {
            // A null lookup means the database has no record for the address, which yields an
            // invalid ServerData.
            var data = _lookup_service.getLocation(address);

            if (data == null)//если нет данных
            {
                return new ServerData(false);
            }
            return new ServerData(address, data.countryCode, data.regionName, data.countryName,
                _countrys_flags.GetFlagImage(data.countryCode));
        }

        private void CheckSubnet(ServerData data)
        {
            try
            {
                QueueData queue_data = new QueueData(data.ID, data.IP_Address);

                // Workers call this concurrently, so the search and every change to the groups
                // happen under one lock; NewResult handlers raised from the helpers also run while
                // it is held.
                lock (_lock_subnet_groups)
                {
                    // add default if not exist
                    if (_subnet_groups.Count == 0)
                    {
                        // The first located address seeds the pool at group 0 and gets no
                        // SubnetData result yet.
                        _subnet_groups.Add(new NetInfo(0, queue_data));
                    }
                    else if (!CheckSubnetInGroups(queue_data))
                    {
                        // Formed groups are tried before the pool, so an address joins an existing
                        // group rather than starting a new one; with no match anywhere it waits in
                        // the pool.
                        if (!CheckSubnetInIPAddresses(queue_data))
                        {
                            _subnet_groups[0].QueueDataGroup.Add(queue_data);
                        }
                    }
                }
            }
            catch { }
        }

        private bool CheckSubnetInGroups(QueueData queue_data)
        {
            for (int i = 1; i < _subnet_groups.Count; i++)
            {
                var subnet_group = _subnet_groups[i];
                var first_queue_data = subnet_group.QueueDataGroup.FirstOrDefault();

                if (first_queue_data != null && queue_data.IP.Equals(first_queue_data.IP))
                {
                    NewResult(new SubnetData(queue_data.IDDomain, _service_key, subnet_group.IDGroup));

                    return true;
                }
                if (IsSameSubnet(queue_data.IP, _subnet_groups[i].QueueDataGroup.FirstOrDefault().IP))
                {
                    NewResult(new SubnetData(queue_data.IDDomain, _service_key, subnet_group.IDGroup));

                    subnet_group.QueueDataGroup.Add(queue_data);

                    return true;
                }
            }

            return false;
        }

        private bool CheckSubnetInIPAddresses(QueueData queue_data)
        {
            var subnet_group_default = _subnet_groups[0];

            foreach (var item in subnet_group_default.QueueDataGroup)
            {
                if (item.IP.Equals(queue_data.IP))
                {
                    _subnet_groups.Add(new NetInfo(++_index_group, queue_data));
                    NewResult(new SubnetData(queue_data.IDDomain, _service_key, _index_group));
                    NewResult(new SubnetData(item.IDDomain, _service_key, _index_group));

                    // The matched pool entry leaves group 0.
                    subnet_group_default.QueueDataGroup.Remove(item);
                    return true;
                }
                else if (IsSameSubnet(item.IP, queue_data.IP))
                {
                    _subnet_groups.Add(new NetInfo(++_index_group, queue_data));
                    NewResult(new SubnetData(item.IDDomain, _service_key, _index_group));
                    NewResult(new SubnetData(queue_data.IDDomain, _service_key, _index_group));

                    subnet_group_default.QueueDataGroup.Remove(item);
                    return true;
                }
            }

            return false;
        }

        private bool IsSameSubnet(IPAddress ip1, IPAddress ip2)
        {
            byte[] addr_1 = ip1.GetAddressBytes();
            byte[] addr_2 = ip2.GetAddressBytes();

            if (addr_1.Length == 4 && addr_2.Length == 4 && addr_1[0] == addr_2[0] && addr_1[1] == addr_2[1] && addr_1[2] == addr_2[2])
            {
                return true;
            }
            return false;
        }

        #endregion

        #region *Interface Implementation*

        #region IAnalysis

        /// <summary>
        /// Explicit interface members forward to BasicAnalysis, so callers holding an IAnalysis
        /// reach the inherited behavior.
        /// </summary>
        string Common.Interfaces.IAnalysis.ServiceKey
        {
            get { return base.ServiceKey; }
        }

        event Action<UrlAnalysis, string> Common.Interfaces.IAnalysis.StartWorking
        {
            add { base.StartWorking += value; }
            remove { base.StartWorking -= value; }
        }

        event Action Common.Interfaces.IAnalysis.Finished
        {
            add { base.Finished += value; }
            remove { base.Finished -= value; }
        }

        void Common.Interfaces.IAnalysis.Start(UrlAnalysis[]  urls)
        {
            base.Start(urls);
        }

        void Common.Interfaces.IAnalysis.Stop()
        {
            base.Stop();
        }

        #endregion

        #endregion
        #endregion
    }
}
