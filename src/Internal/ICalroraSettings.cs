using Calrora.Internal.Dtos;

namespace Calrora.Internal
{
    /// <summary>
    /// This interface represents CalroraSettings scriptable object class, that has to be filled with proper data and serves the similar purpose as most advertising SDKs, being a settings page where various default values are held.
    /// </summary>
    public interface ICalroraSettings
    {
        /// <summary>
        /// ICalroraPlugin takes its defaults for ForceTestAds and the consent and ID flags from
        /// these settings.
        /// </summary>
        string ApiKey { get; set; }

        /// <summary>
        /// If true the test ads will be shown even if ad unit is set to production environment, Please not: the test endpoint is available only during development, and is unavailable in released apps.
        /// </summary>
        bool ForceTestAds { get; set; }
        
        /// <summary>
        /// If true the device's location will be sent, if the user has not declined to share device's location.
        /// </summary>
        bool UseLocation { get; set; }
        
        /// <summary>
        /// If true the SDK will send consent information when this information is available, and IAB's consent framework hasn't been activated.
        /// </summary>
        bool SendConsentStrings { get; set; }
        
        /// <summary>
        /// If true the SDK will send advertising_ID identifier value to Calrora's servers.
        /// </summary>
        bool SendAdvertisingId { get; set; }
        
        /// <summary>
        /// If true the SDK will send IDFV value as Advertising Id replacement, when protected content is loaded.
        /// </summary>
        bool SendIdfvOrAndroidIdAsAFallback { get; set; }
        
        /// <summary>
        /// If true (and IAB's consent framework hasn't been activated) the request will be sent based on consent information: configured, if the player has declined sharing the data, or base on information provided in requests" headers, if there is none.
        /// </summary>
        bool DoNotSendAnyDeviceIdsForNonConsentedUsers { get; set; }
        
        /// <summary>
        /// If true all device ids will be excluded and instead contextual signals will be used, as well as the player's age and gender, when serving ads.
        /// </summary>
        bool OnlySendContextualSignals { get; set; }
        
        /// <summary>
        /// If true SDK plugin will be automatically initialized.
        /// </summary>
        bool AutoInitializePlugin { get; set; }

        /// <summary>
        /// LoggingMode picks which severities are logged. FileLoggingMode separately picks in which
        /// builds logs are written to a file.
        /// </summary>
        LoggingMode LoggingMode { get; set; }

        FileLoggingMode FileLoggingMode { get; set; }

        bool MuteOtherAudioSources { get; set; }

        bool CheckTestServer { get; set; }
    }
}
