/*
 * Snapshots the current advertising id from AdvertisingIdUtility when constructed, upper-casing
 * its type invariantly. DeviceDto creates it only when a non-empty id exists.
 */
using System;
using Calrora.Internal.Utility;
using UnityEngine;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class AdvertisingIdDto
    {

        public string type;
        public string value;
        
        public AdvertisingIdDto()
        {
            AdvertisingId adId = AdvertisingIdUtility.AdvertisingId;
            type = adId.Type.ToUpperInvariant();
            value = adId.Id;
        }
    }

}
