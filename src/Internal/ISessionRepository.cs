/*
 * Offers one getter per configuration value, so callers need not know which source supplied it;
 * the GDPR, COPPA, cached-interval and retry getters are nullable, which keeps an unknown value
 * apart from false or zero.
 */
using System.Collections.Generic;
using Calrora.Internal.Dtos;

namespace Calrora.Internal
{
    /// <summary>
    /// The session's configuration, read from the live session, then player prefs, then the
    /// defaults.
    /// </summary>
    public interface ISessionRepository
    {
        void UpdateConfiguration(SessionConfigurationDto sessionConfigurationDto);
        void UpdateUserAgent(string userAgent);
        string GetUserAgent();
        int GetRequestTimeout();
        string GetErrorUrl();
        Dictionary<string, string> GetHeaders();
        string GetTrackingServerUrl();
        string GetNonTrackingServerUrl();
        string GetReportAdUrl();
        IFrequencyCapSettings GetFrequencyCapSettings();
        bool? GetGdprApplies();
        bool? GetCoppaApplies();
        /// <summary>
        /// Availability, eCPM and currency are looked up per ad unit id.
        /// </summary>
        bool GetAdsAvailable(string adUnitId);
        float GetEcpm(string adUnitId);
        string GetEcpmCurrency(string adUnitId);
        UiLabels GetUiLabels();
        bool GetDisableMixer();
        double? GetCachedAdInterval();
        int? GetCachedAdMaxRetries();
        string[] GetAdUnitIdsWithCachedEnabled();
        int GetOmImpressionDelay();
    }
}
