/*
 * The SDK description used in session requests: the upper-cased name "UNITY", a fixed version
 * string, and settings built from the consent, geolocation and tracking choices.
 */
using System;
using JetBrains.Annotations;

namespace Calrora.Internal.Dtos
{

    [Serializable]
    [UsedImplicitly]
    public class SdkDto
    {
        public string name;
        public string version;
        public SdkSettingsDto settings;

        public SdkDto(bool sendConsentStrings, bool sendGeoLocation, TrackingPreferences trackingPreferences)
        {
            name = "Unity".ToUpperInvariant();
            version = "10.2.2";
            settings = new SdkSettingsDto(sendConsentStrings, sendGeoLocation, trackingPreferences);
        }
    }
}
