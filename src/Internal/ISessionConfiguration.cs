/*
 * Holds the session configuration: endpoints, headers, timeout, frequency caps, GDPR and COPPA
 * flags, ad units, UI labels, cache settings, the mixer switch and the impression delay;
 * UpdateConfigurationValues sets them from a new configuration DTO.
 */
using System.Collections.Generic;
using Calrora.Internal.Dtos;

namespace Calrora.Internal
{
    public interface ISessionConfiguration
    {
        string ErrorUrl { get; }
        Dictionary<string, string> Headers { get; }
        int RequestTimeout { get; }
        IFrequencyCapSettings FrequencyCapSettings { get; }
        string NonTrackingServerUrl { get; }
        string TrackingServerUrl { get; }
        string ReportAdUrl { get; }
        bool GdprApplies { get; }
        bool CoppaApplies { get; }
        SessionAdUnitDto[] AdUnits { get; }
        UiLabels UiLabels { get; }
        AdCacheDto AdCacheProperties { get; }
        bool DisableMixer { get; }
        int OmImpressionDelay { get; }
        void UpdateConfigurationValues(SessionConfigurationDto configurationDto);
    }
}
