/*
 * Builds a session request body in its constructor from app, SDK, device and regulatory data.
 * Unlike the ad request, none of these steps is guarded, so an exception from any of them escapes
 * to the caller.
 */
using System;
using Calrora.Internal.Interfaces;
using Calrora.Internal.Utility;
using JetBrains.Annotations;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class SessionRequestDto
    {
        public AppDto app;
        public DeviceDto device;
        public SdkDto sdk;

        [CanBeNull]
        public RegulatoryDataDto regs;

        internal SessionRequestDto(
            IOsPlugin osPlugin,
            ILocationService locationService,
            IDeviceIdUtility deviceIdUtility,
            bool sendConsentStrings,
            bool sendGeoLocation,
            TrackingPreferences trackingPreferences,
            IScreenUtility screenUtility,
            IPlayerPrefsUtility playerPrefsUtility
        )
        {
            app = new AppDto();
            // The SDK section records the consent, geolocation and tracking choices passed in.
            sdk = new SdkDto(sendConsentStrings, sendGeoLocation, trackingPreferences);
            device = new DeviceDto(
                osPlugin, locationService, deviceIdUtility, screenUtility);
            // A new RegulatoryService is built from the player prefs and the OS plugin. No session
            // repository is passed, so the GDPR flag, when sent, comes from the service alone.
            regs = new RegulatoryDataDto(new RegulatoryService(playerPrefsUtility, osPlugin), sendConsentStrings, null);
        }
    }
}
