// Stand-in for the legacy MaxMind GeoIP LookupService, whose binary database API no registry here
// serves. It reads a plain range table instead: "first address,last address,country code,region,
// country name" a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace MaxMind
{
    public class Location
    {
        public string countryCode;
        public string regionName;
        public string countryName;
    }

    public class LookupService
    {
        public const int GEOIP_STANDARD = 0;

        private readonly List<KeyValuePair<uint[], Location>> _ranges = new List<KeyValuePair<uint[], Location>>();

        public LookupService(Stream stream, int options)
        {
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.Split(',');
                    if (parts.Length != 5)
                        continue;
                    _ranges.Add(new KeyValuePair<uint[], Location>(
                        new[] { ToNumber(IPAddress.Parse(parts[0])), ToNumber(IPAddress.Parse(parts[1])) },
                        new Location { countryCode = parts[2], regionName = parts[3], countryName = parts[4] }));
                }
            }
        }

        /// <summary>
        /// The location of the range holding the address, or null.
        /// </summary>
        public Location getLocation(IPAddress address)
        {
            if (address.GetAddressBytes().Length != 4)
                return null;

            uint number = ToNumber(address);
            foreach (var range in _ranges)
                if (range.Key[0] <= number && number <= range.Key[1])
                    return range.Value;
            return null;
        }

        private static uint ToNumber(IPAddress address)
        {
            byte[] bytes = address.GetAddressBytes();
            return (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
        }
    }
}
