/*
 * Records the SDK's consent-string, geolocation and tracking-preference settings. The tracking
 * preference is sent as its enum's ToString text, and background_mode is fixed to false.
 */
using System;

namespace Calrora.Internal.Dtos
{

    [Serializable]
    public class SdkSettingsDto
    {
        public bool send_geo_location;
        public bool send_consent_strings;
        public string tracking_preference;
        public bool background_mode;

        public SdkSettingsDto(bool sendConsentStrings, bool sendGeoLocation, TrackingPreferences trackingPreferences)
        {
            send_consent_strings = sendConsentStrings;
            send_geo_location = sendGeoLocation;
            tracking_preference = trackingPreferences.ToString();
            background_mode = false;
        }
    }
}
