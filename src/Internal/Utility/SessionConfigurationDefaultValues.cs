/*
 * Static default values for session settings: error, ad and report endpoints, request timeout,
 * frequency cap, MIME types, availability and eCPM, and player-facing texts.
 */
using System.Collections.Generic;
using Calrora.Internal.Interfaces;
using Plugins.Calrora.Scripts.Game.Internal.Objects;

namespace Calrora.Internal.Utility
{
    internal static class SessionConfigurationDefaultValues
    {
        internal static readonly string DefaultErrorUrl = "https://errors.adnetwork.example/v2/errors";
        /// <summary>
        /// Null, so no default headers are defined.
        /// </summary>
        internal static readonly Dictionary<string, string> DefaultHeaders = null;
        internal static readonly int DefaultRequestTimeout = 7;
        /// <summary>
        /// 20 * 60 gives 1200, the value handed to FrequencyCapSettings.
        /// </summary>
        internal static readonly IFrequencyCapSettings DefaultFrequencyCapSettings = new FrequencyCapSettings(20 * 60);
        internal static readonly string DefaultNonTrackingServerUrl = "https://ads.adnetwork.example/v2/aaf/requests";
        internal static readonly string DefaultTrackingServerUrl = "https://ads-tracking.adnetwork.example/v2/aaf/requests";
        /// <summary>
        /// The {{AD_ID}} token marks where an ad id is meant to go in the URL.
        /// </summary>
        internal static readonly string DefaultReportAdUrl = "https://report.adnetwork.example/?id={{AD_ID}}";
        internal static readonly int DefaultOmImpressionDelay = 400;
        internal static readonly string[] DefaultAudioMimeTypes = new[] { "audio/mpeg", "audio/ogg", "audio/wav" };
        internal static readonly string[] DefaultBannerMimeTypes = new[] { "image/jpeg", "image/png" };
        internal static readonly bool DefaultAdsAvailable = true;
        internal static readonly float DefaultEcpm = 0;
        internal static readonly string DefaultEcpmCurrency = "USD";
        internal static readonly string RaiseVolumeNoticeDefaultText = "Raise volume to earn your reward";
        internal static readonly string UnmuteDefaultText = "Unmute phone to earn your reward";
        internal static readonly string IncreaseVolumeDefaultText = "Turn Up Volume";
        internal static readonly string StopAdDefaultText = "Stop Ad";
        /// <summary>
        /// Same text as the fallback label in CalroraBanner.
        /// </summary>
        internal static readonly string ReportAdButtonDefaultText = "Report Ad";
        internal static readonly bool DefaultDisableMixer = false;
        /// <summary>
        /// Unlike the fields above, these three are not readonly, so they can be reassigned at
        /// runtime; they start as null.
        /// </summary>
        internal static double? DefaultCacheAdsInterval = null;
        internal static int? DefaultCacheAdsImpressions = null;
        internal static int? DefaultCacheAdsMaxRetries = null;
    }
}
