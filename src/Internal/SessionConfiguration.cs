/*
 * Holds the values from a session configuration and updates them each time
 * UpdateConfigurationValues receives a DTO. Timeout, frequency cap, impression delay and ad cache
 * are overwritten on every call. Endpoints, headers, labels, regulation flags and ad units are
 * replaced only when the DTO carries them, so earlier values survive a DTO that leaves them out.
 */
using System.Collections.Generic;
using System.Linq;
using Calrora.Internal.Dtos;
using Plugins.Calrora.Scripts.Game.Internal.Objects;

namespace Calrora.Internal
{
    /// <summary>
    /// Initialized with default values. Holds all configurable values (such as tracking environment, UI, and etc.) from an AdSession. Sets the value provided from <see cref="UpdateConfigurationValues"/>.
    /// </summary>
    internal class SessionConfiguration : ISessionConfiguration
    {
        public string ErrorUrl { get; private set; }
        public Dictionary<string, string> Headers { get; private set; }
        public int RequestTimeout { get; private set; }
        public IFrequencyCapSettings FrequencyCapSettings { get; private set; }
        public string NonTrackingServerUrl { get; private set; }
        public string TrackingServerUrl { get; private set; }
        public string ReportAdUrl { get; private set; }
        public bool GdprApplies { get; private set; }
        public bool CoppaApplies { get; private set; }
        public SessionAdUnitDto[] AdUnits { get; private set; }
        public UiLabels UiLabels { get; private set; }
        public AdCacheDto AdCacheProperties { get; set; }

        /// <summary>
        /// Only the initializer assigns DisableMixer, so it stays false.
        /// </summary>
        public bool DisableMixer { get; private set; } = false;
        /// <summary>
        /// 4000 applies only until the first update, which always overwrites it with the DTO's
        /// value, even 0.
        /// </summary>
        public int OmImpressionDelay { get; set; } = 4000;

        public void UpdateConfigurationValues(SessionConfigurationDto configurationDto)
        {
            if (configurationDto.endpoints != null)
            {
                ErrorUrl = configurationDto.endpoints.error;
                TrackingServerUrl = configurationDto.endpoints.ad_tracking_enabled;
                NonTrackingServerUrl = configurationDto.endpoints.ad_tracking_disabled;
                ReportAdUrl = configurationDto.endpoints.ad_report;
            }
            // A null or empty header array leaves the previous Headers in place. ToDictionary
            // throws on a duplicate key.
            if (configurationDto.headers?.Length > 0)
            {
                Headers = configurationDto.headers.ToDictionary(h => h.key, h => h.value);
            }
            RequestTimeout = configurationDto.request_timeout;
            // A missing cap, or a duration of 0 or less, clears the cap to null rather than
            // keeping the earlier one.
            FrequencyCapSettings = configurationDto.frequency_cap != null && configurationDto.frequency_cap.duration > 0 ? new FrequencyCapSettings(configurationDto.frequency_cap) : null;
            if (configurationDto.labels != null)
            {
                UiLabels = new UiLabels(configurationDto.labels);
            }
            if (configurationDto.regs != null)
            {
                GdprApplies = configurationDto.regs.gdpr_applies;
                CoppaApplies = configurationDto.regs.coppa_applies;
            }
            OmImpressionDelay = configurationDto.om_impression_delay;
            
            // Copies only the retry fields into a new AdCacheDto. A missing ad_cache clears the
            // property to null.
            AdCacheProperties = configurationDto.ad_cache == null ? null : new AdCacheDto
            {
                max_retries = configurationDto.ad_cache.max_retries,
                retry_interval = configurationDto.ad_cache.retry_interval
            };
            if (configurationDto.ad_units != null)
            {
                AdUnits = configurationDto.ad_units;
            }
        }
    }
}
