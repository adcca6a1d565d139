/*
 * Converts the bandwidth enum and the carrier name reported by the OS into the string fields of a
 * request's network section.
 */
using System;
using JetBrains.Annotations;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class NetworkDto
    {
        [CanBeNull]
        public string bandwidth;
        
        [CanBeNull]
        public string carrier;
        
        public NetworkDto(Bandwidth? bandwidth, [CanBeNull] string carrier)
        {
            this.bandwidth = GetBandwidthString(bandwidth);
            // An empty carrier name is treated like null, so the field stays null rather than
            // holding "".
            if (!string.IsNullOrEmpty(carrier))
            {
                this.carrier = carrier;
            }
        }

        [CanBeNull]
        private string GetBandwidthString(Bandwidth? bandwidth)
        {
            // Only Wifi and the 2G to 5G cellular values map to labels, while null or any other
            // enum value yields null. For example, Cellular4G gives "4G".
            switch (bandwidth)
            {
                case Bandwidth.Wifi:
                    return "WIFI";
                case Bandwidth.Cellular2G:
                    return "2G";
                case Bandwidth.Cellular3G:
                    return "3G";
                case Bandwidth.Cellular4G:
                    return "4G";
                case Bandwidth.Cellular5G:
                    return "5G";
            }

            return null;
        }
    }
}
