/*
 * Collects the device description that is sent with both session and ad requests. It reads ids,
 * platform, languages, audio, location, model, orientation and network once, in the constructor.
 * Fields marked CanBeNull stay null when their source is absent: the advertising id is added only
 * when a non-empty id exists, and location only when the service is enabled by the user and
 * running.
 */
using System;
using UnityEngine;
using JetBrains.Annotations;
using Calrora.Internal.Interfaces;
using Calrora.Internal.Utility;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class DeviceDto
    {
        [CanBeNull] 
        public string id;
        [CanBeNull]
        public AdvertisingIdDto third_party_device_id;
        public PlatformDto platform;
        public string type;
        [CanBeNull]
        public string model;
        [CanBeNull]
        public string orientation;
        public LanguagesDto languages;
        [CanBeNull]
        public LocationDto location;
        public AudioPropertiesDto audio;
        [CanBeNull]
        public NetworkDto network;
        private static string Portrait = "PORTRAIT";
        private static string Landscape = "LANDSCAPE";

        public DeviceDto(
            IOsPlugin osPlugin, 
            ILocationService locationService, 
            IDeviceIdUtility deviceIdUtility,
            IScreenUtility screenUtility
            )
        {
            id = deviceIdUtility.GetDeviceId();
            platform = new PlatformDto();
            // The device type is upper-cased, giving either "TABLET" or "MOBILE".
            type = GetDeviceType().ToUpperInvariant();
            languages = new LanguagesDto(osPlugin);
            audio = new AudioPropertiesDto(osPlugin);

            if (AdvertisingIdUtility.AdvertisingId != null && !string.IsNullOrEmpty(AdvertisingIdUtility.AdvertisingId.Id))
            {
                third_party_device_id = new AdvertisingIdDto();
            }

            // The property pattern also fails when locationService is null, so a null service
            // simply leaves location out.
            if (locationService is { IsEnabledByUser: true, Status: GeoStatus.Running })
            {
                location = new LocationDto(locationService);
            }

            model = osPlugin.GetDeviceModel();
            orientation = GetOrientation(screenUtility);
            // NetworkDto maps the bandwidth enum to a label and drops an empty carrier name.
            network = new NetworkDto(osPlugin.GetNetworkType(), osPlugin.GetCarrierName());
        }
        
        /// <summary>
        /// On iOS, a model string containing "iPad" (a case-sensitive Contains check) gives
        /// "Tablet". Every other case, Android included, gives "Mobile".
        /// </summary>
        private string GetDeviceType()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
                return SystemInfo.deviceModel.Contains("iPad") ? "Tablet" : "Mobile";

            return Application.platform == RuntimePlatform.Android ? "Mobile" : "Mobile";
        }

        [CanBeNull]
        private static string GetOrientation(IScreenUtility screenUtility)
        {
            // Upside-down portrait counts as portrait, and both landscape sides count as
            // landscape. Unknown, AutoRotation or any other value leaves orientation null.
            switch (screenUtility.Orientation)
            {
                case ScreenOrientation.Portrait:
                case ScreenOrientation.PortraitUpsideDown:
                    return Portrait;
                case ScreenOrientation.LandscapeLeft:
                case ScreenOrientation.LandscapeRight:
                    return Landscape;
                case ScreenOrientation.Unknown:
                case ScreenOrientation.AutoRotation:
                default:
                    return null;
            }
        }
    }
}
