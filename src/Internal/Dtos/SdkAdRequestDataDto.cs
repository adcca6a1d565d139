/*
 * Names the SDK "UNITY" (upper-cased at runtime) with a fixed version string. It also attaches
 * request settings whose background_mode is set to false on construction.
 */
using System;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class SdkAdRequestDataDto
    {
        public string name;
        public string version;
        public AdRequestSdkSettingsDto settings;

        public SdkAdRequestDataDto()
        {
            name = "Unity".ToUpperInvariant();
            version = "10.2.2";
            settings = new AdRequestSdkSettingsDto();
        }

    }
    
    [Serializable]
    public class AdRequestSdkSettingsDto
    {

        public bool background_mode;

        public AdRequestSdkSettingsDto()
        {
            background_mode = false;
        }
    }
}
