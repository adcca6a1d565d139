/*
 * Keeps the session configuration received from the server and answers the SDK's lookups for URLs,
 * headers, timeouts, ad unit data and regulatory flags. A new configuration is built from the
 * response DTO, and only once that succeeds does it replace the held one and get written to player
 * prefs. Most getters try the in-memory configuration first, then the value stored in player
 * prefs, then a built-in default; some read only memory. Most getters catch and log their own
 * exceptions, returning a default or null. The user agent is cached separately and replaced only
 * by a non-empty value.
 */
using System;
using System.Linq;
using Calrora.Internal.Dtos;
using Calrora.Internal.Utility;

namespace Calrora.Internal
{
    internal class SessionRepository : ISessionRepository
    {
        /// <summary>
        /// Persistent store used both to save each accepted configuration and as the fallback
        /// source when none has been received in this run.
        /// </summary>
        private readonly IPlayerPrefsUtility playerPrefsUtility;

        /// <summary>
        /// The session configuration holds the Session DTO. Since the session DTO is replacing the default values of certain properties.
        /// </summary>
        private ISessionConfiguration sessionConfiguration;

        /// <summary>
        /// Used to store the values from the session's User-Agent header. 
        /// </summary>
        private string cachedUserAgent = string.Empty;

        /// <summary>
        /// Starts with no configuration, so until UpdateConfiguration succeeds every getter skips
        /// the in-memory step.
        /// </summary>
        internal SessionRepository(IPlayerPrefsUtility playerPrefsUtility)
        {
            this.playerPrefsUtility = playerPrefsUtility;
            sessionConfiguration = null;
        }

        /// <summary>
        /// Null input throws SessionConfigurationInvalidException without touching the held
        /// configuration; the session controller catches, logs and records it.
        /// </summary>
        public void UpdateConfiguration(SessionConfigurationDto sessionConfigurationDto)
        {
            if (sessionConfigurationDto == null)
            {
                AMDebug.LogDebug($"Session configuration is null.");
                throw new SessionConfigurationInvalidException("Configuration is null.");
            }

            // Built as a fresh object rather than written into the held one, so a throw while
            // copying values cannot leave a half-updated configuration in use.
            var newSessionConfiguration = new SessionConfiguration();
            newSessionConfiguration.UpdateConfigurationValues(sessionConfigurationDto);

            // Reached only if applying the values did not throw. A failed update keeps the previous
            // configuration and writes nothing to player prefs.
            sessionConfiguration = newSessionConfiguration;
            playerPrefsUtility.WriteSessionConfiguration(sessionConfiguration);
        }

        /// <summary>
        /// Null or empty input is ignored and the previous agent is kept. Before any call the agent
        /// is the empty string.
        /// </summary>
        public void UpdateUserAgent(string userAgent)
        {
            if (string.IsNullOrEmpty(userAgent))
            {
                return;
            }

            cachedUserAgent = userAgent;
        }

        /// <summary>
        /// String getters of this shape skip an empty in-memory value but not an empty stored one.
        /// An empty ErrorUrl in the configuration falls through to player prefs, while an empty
        /// string from player prefs is returned as is, since ?? replaces only null.
        /// </summary>
        public string GetErrorUrl()
        {
            try
            {
                if (!string.IsNullOrEmpty(sessionConfiguration?.ErrorUrl))
                {
                    return sessionConfiguration.ErrorUrl;
                }

                return playerPrefsUtility.GetErrorUrl() ?? SessionConfigurationDefaultValues.DefaultErrorUrl;
            }
            catch (Exception e)
            {
                AMDebug.LogDebug($"Caught error while acquiring errors url: {e.Message}");
                return SessionConfigurationDefaultValues.DefaultErrorUrl;
            }
        }

        /// <summary>
        /// Any non-null dictionary from memory wins, even an empty one.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> GetHeaders()
        {
            try
            {
                if (sessionConfiguration?.Headers != null)
                {
                    return sessionConfiguration.Headers;
                }

                return playerPrefsUtility.GetHeaders() ?? SessionConfigurationDefaultValues.DefaultHeaders;
            }
            catch (Exception e)
            {
                AMDebug.LogDebug($"Caught error while acquiring headers: {e.Message}");
                return SessionConfigurationDefaultValues.DefaultHeaders;
            }
        }

        /// <summary>
        /// Once a configuration is held, its timeout is returned whatever its value, including 0.
        /// Player prefs are read only when none is held.
        /// </summary>
        public int GetRequestTimeout()
        {
            try
            {
                if (sessionConfiguration != null)
                {
                    return sessionConfiguration.RequestTimeout;
                }

                return playerPrefsUtility.GetRequestTimeout() ?? SessionConfigurationDefaultValues.DefaultRequestTimeout;
            }
            catch (Exception e)
            {
                AMDebug.LogDebug($"Caught error while acquiring web request timeout: {e.Message}");
                return SessionConfigurationDefaultValues.DefaultRequestTimeout;
            }
        }

        /// <summary>
        /// Reads no player prefs. Without a configuration in this run, the default settings are
        /// returned.
        /// </summary>
        public IFrequencyCapSettings GetFrequencyCapSettings()
        {
            try
            {
                if (sessionConfiguration != null)
                {
                    return sessionConfiguration.FrequencyCapSettings;
                }
                
                return SessionConfigurationDefaultValues.DefaultFrequencyCapSettings;
            }
            catch (Exception e)
            {
                AMDebug.LogDebug($"Caught error while acquiring frequency cap settings: {e.Message}");
                return SessionConfigurationDefaultValues.DefaultFrequencyCapSettings;
            }
        }

        public string GetNonTrackingServerUrl()
        {
            try
            {
                if (!string.IsNullOrEmpty(sessionConfiguration?.NonTrackingServerUrl))
                {
                    return sessionConfiguration.NonTrackingServerUrl;
                }

                return playerPrefsUtility.GetNonTrackingServerUrl() ??
                       SessionConfigurationDefaultValues.DefaultNonTrackingServerUrl;
            }
            catch (Exception e)
            {
                AMDebug.LogDebug($"Caught error while acquiring non tracking server url: {e.Message}");
                return SessionConfigurationDefaultValues.DefaultNonTrackingServerUrl;
            }
        }

        public string GetTrackingServerUrl()
        {
            try
            {
                if (!string.IsNullOrEmpty(sessionConfiguration?.TrackingServerUrl))
                {
                    return sessionConfiguration.TrackingServerUrl;
                }
                
                return playerPrefsUtility.GetTrackingServerUrl() ??
                       SessionConfigurationDefaultValues.DefaultTrackingServerUrl;
            }
            catch (Exception e)
            {
                AMDebug.LogDebug($"Caught error while acquiring tracking server url: {e.Message}");
                return SessionConfigurationDefaultValues.DefaultTrackingServerUrl;
            }
        }

        public string GetReportAdUrl()
        {
            try
            {
                if (!string.IsNullOrEmpty(sessionConfiguration?.ReportAdUrl))
                {
                    return sessionConfiguration.ReportAdUrl;
                }

                return playerPrefsUtility.GetReportAdUrl() ?? SessionConfigurationDefaultValues.DefaultReportAdUrl;
            }
            catch (Exception e)
            {
                AMDebug.LogDebug($"Caught error while acquiring report ad url: {e.Message}");
                return SessionConfigurationDefaultValues.DefaultReportAdUrl;
            }
        }

        /// <summary>
        /// Null means no configuration is held yet; there is no stored or default fallback.
        /// </summary>
        public bool? GetGdprApplies()
        {
            try
            {
                return sessionConfiguration?.GdprApplies;
            }
            catch (Exception e)
            {
                AMDebug.LogDebug($"Caught error while acquiring gdpr applies: {e.Message}");
                return null;
            }
        }
        
        /// <summary>
        /// Also read by the session controller before sending, where null counts as COPPA not
        /// applied.
        /// </summary>
        public bool? GetCoppaApplies()
        {
            try
            {
                return sessionConfiguration?.CoppaApplies;
            }
            catch (Exception e)
            {
                AMDebug.LogDebug($"Caught error while acquiring coppa applies: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Reads only memory. An unknown id or a missing list gives the default, and with duplicate
        /// ids the first match wins.
        /// </summary>
        public bool GetAdsAvailable(string adUnitId)
        {
            try
            {
                if (sessionConfiguration?.AdUnits == null)
                {
                    return SessionConfigurationDefaultValues.DefaultAdsAvailable;
                }

                var adUnit = sessionConfiguration.AdUnits.FirstOrDefault(x => x.id == adUnitId);
                if (adUnit != null)
                {
                    return adUnit.available;
                }

                AMDebug.LogDebug($"Ad unit: {adUnitId} is not available in the session");
                return SessionConfigurationDefaultValues.DefaultAdsAvailable;
            }
            catch (Exception e)
            {
                AMDebug.LogDebug($"Error while checking ads availability: {e.Message}");
                return SessionConfigurationDefaultValues.DefaultAdsAvailable;
            }
        }
        
        /// <summary>
        /// Looks in memory first, then in the ad units stored in player prefs; an id missing from a
        /// held list still falls through to the stored list. The value is divided by 1000000, so
        /// 2500000 becomes 2.5. An ad unit without an ecpm throws inside the try and returns the
        /// default.
        /// </summary>
        public float GetEcpm(string adUnitId)
        {
            try
            {
                var adUnit = sessionConfiguration?.AdUnits?.FirstOrDefault(x => x.id == adUnitId) ??
                             playerPrefsUtility.GetAdUnits()?.FirstOrDefault(x => x.id == adUnitId);

                if (adUnit != null)
                {
                    return adUnit.ecpm.value / 1000000.0f;
                }

                AMDebug.LogDebug($"Ad unit: {adUnitId} is not available in the session");
                return SessionConfigurationDefaultValues.DefaultEcpm;
            }
            catch (Exception e)
            {
                AMDebug.LogDebug($"Caught error while acquiring rewarded ecpm: {e.Message}");
                return SessionConfigurationDefaultValues.DefaultEcpm;
            }
        }
        
        /// <summary>
        /// Uses the same two-step lookup as GetEcpm and returns the currency unchanged.
        /// </summary>
        public string GetEcpmCurrency(string adUnitId)
        {
            try
            {
                var adUnit = sessionConfiguration?.AdUnits?.FirstOrDefault(x => x.id == adUnitId) ??
                             playerPrefsUtility.GetAdUnits()?.FirstOrDefault(x => x.id == adUnitId);

                if (adUnit != null)
                {
                    return adUnit.ecpm.currency;
                }

                AMDebug.LogDebug($"Ad unit: {adUnitId} is not available in the session");
                return SessionConfigurationDefaultValues.DefaultEcpmCurrency;
            }
            catch (Exception e)
            {
                AMDebug.LogDebug($"Caught error while acquiring rewarded ecpm: {e.Message}");
                return SessionConfigurationDefaultValues.DefaultEcpmCurrency;
            }
        }

        /// <summary>
        /// When neither memory nor player prefs has labels, a new UiLabels instance is returned, so
        /// the result is not null.
        /// </summary>
        public UiLabels GetUiLabels()
        {
            try
            {
                return sessionConfiguration?.UiLabels ?? playerPrefsUtility.GetUiLabels() ?? new UiLabels();
            }
            catch (Exception e)
            {
                AMDebug.LogDebug($"Caught error while acquiring UI labels: {e.Message}");
                return new UiLabels();
            }
        }

        /// <summary>
        /// As with the timeout, a held configuration's value wins even when false. Player prefs are
        /// read only when none is held.
        /// </summary>
        public bool GetDisableMixer()
        {
            try
            {
                if (sessionConfiguration != null)
                {
                    return sessionConfiguration.DisableMixer;
                }
                
                return playerPrefsUtility.GetDisableAudioMixer() ?? SessionConfigurationDefaultValues.DefaultDisableMixer;
            }
            catch (Exception e)
            {
                AMDebug.LogDebug($"Caught error while acquiring disable audio mixer value: {e.Message}");
                return SessionConfigurationDefaultValues.DefaultDisableMixer;
            }
        }

        public string GetUserAgent()
        {
            return cachedUserAgent;
        }

        /// <summary>
        /// Returns null, not the default, when there is no configuration or no cache properties;
        /// the default is used only when an exception is caught. Dividing by 1000.0 turns 1500 into
        /// 1.5.
        /// </summary>
        public double? GetCachedAdInterval()
        {
            try
            {
                if (sessionConfiguration?.AdCacheProperties == null)
                {
                    return null;
                }

                return sessionConfiguration.AdCacheProperties.retry_interval / 1000.0;
            }
            catch (Exception e)
            {
                AMDebug.LogDebug($"Caught error while acquiring cached ads interval: {e.Message}");
                return SessionConfigurationDefaultValues.DefaultCacheAdsInterval;
            }
        }

        /// <summary>
        /// Null when either level is missing; the default is returned only after a caught
        /// exception.
        /// </summary>
        public int? GetCachedAdMaxRetries()
        {
            try
            {
                return sessionConfiguration?.AdCacheProperties?.max_retries;
            }
            catch (Exception e)
            {
                AMDebug.LogDebug($"Caught error while acquiring cached ads max retries: {e.Message}");
                return SessionConfigurationDefaultValues.DefaultCacheAdsMaxRetries;
            }
        }

        public int GetOmImpressionDelay()
        {
            try
            {
                if (sessionConfiguration != null)
                {
                    return sessionConfiguration.OmImpressionDelay;
                }
                
                return playerPrefsUtility.GetOmImpressionDelay() ?? SessionConfigurationDefaultValues.DefaultOmImpressionDelay;
            }
            catch (Exception e)
            {
                AMDebug.LogDebug($"Caught error while acquiring OM impression delay: {e.Message}");
                return SessionConfigurationDefaultValues.DefaultOmImpressionDelay;
            }
        }

        /// <summary>
        /// Returns an empty array when no configuration is held. Unlike most getters it has no try
        /// block and reads no player prefs.
        /// </summary>
        public string[] GetAdUnitIdsWithCachedEnabled()
        {
            if (sessionConfiguration?.AdUnits == null)
            {
                return Array.Empty<string>();
            }
            
            return sessionConfiguration.AdUnits.Where(adUnit => adUnit.caching_enabled).Select(adUnit => adUnit.id).ToArray();
        }
    }
}
