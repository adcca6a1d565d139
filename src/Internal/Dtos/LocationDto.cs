/*
 * Copies the latitude and longitude from the location service's last data. The @ prefix lets a
 * field named long be used despite the C# keyword.
 */
using System;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class LocationDto
    {
        public float lat;
        public float @long;
        
        public LocationDto(ILocationService locationService)
        {
            lat = locationService.LastData.latitude;
            @long = locationService.LastData.longitude;
        }
    }
}
