/*
 * Defines the shape of a session configuration. It covers endpoint URLs, extra headers,
 * per-ad-unit availability, caching and eCPM, the frequency cap duration, the ad cache retry
 * policy, UI label texts, regulatory flags, and integer timing values.
 */
using System;
using JetBrains.Annotations;
using Plugins.CalroRa.Scripts.Game.Internal.Objects.Dtos.AdRequest;

namespace Calrora.Internal.Dtos
{
    /// <summary>
    /// Retry settings for ad caching. This whole object may be absent, as the CanBeNull mark on
    /// SessionConfigurationDto.ad_cache indicates.
    /// </summary>
    [Serializable]
    public class AdCacheDto
  {
    public double retry_interval;
    public int max_retries;
  }
  
  [Serializable]
  public class EndpointsDto
  {
    public string ad_tracking_enabled;
    public string ad_tracking_disabled;
    public string error;
    public string ad_report;
  }

  [Serializable]
  public class FrequencyCapSettingDto
  {
    public float duration;
  }

  /// <summary>
  /// One header stored as a key/value pair; the configuration holds an array of them.
  /// </summary>
  [Serializable]
  public class HeaderDto
  {
    public string key;
    public string value;
  }

  [Serializable]
  public class LabelsDto
  {
    public string raise_volume_notice;
    public string unmute_notice;
    public string raise_volume_button;
    public string close_ad_button;
    public string report_ad_button;
  }

  [Serializable]
  public class MimeTypesDto
  {
    public string[] audio;
    public string[] companion_banner;
  }

  /// <summary>
  /// Unlike RegulatoryDataDto, these flags are plain, non-nullable bools, so a value that is never
  /// set reads as false.
  /// </summary>
  [Serializable]
  public class RegsDto
  {
    public bool gdpr_applies;
    public bool coppa_applies;
  }

  [Serializable]
  public class SessionAdUnitDto
  {
    public string id;
    public bool available;
    public bool caching_enabled;
    public EcpmDto ecpm;
  }

  /// <summary>
  /// The root configuration object, which links every section defined above.
  /// </summary>
  [Serializable]
  public class SessionConfigurationDto
  {
    public EndpointsDto endpoints;
    public HeaderDto[] headers;
    public SessionAdUnitDto[] ad_units;
    public FrequencyCapSettingDto frequency_cap;
    [CanBeNull]
    public AdCacheDto ad_cache;
    public LabelsDto labels;
    public RegsDto regs;
    public int om_impression_delay;
    public int request_timeout;
  }
}
