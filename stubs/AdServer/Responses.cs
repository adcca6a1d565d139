// Stand-in for the ad backend: the session and ad response bodies, keyed as the plug-in's DTO fields.
using System.Collections.Generic;
using System.Linq;

namespace AdServer
{
    /// <summary>
    /// Builds response objects for System.Text.Json. Property names are the exact JSON keys the
    /// plug-in's JsonUtility reads, and every object and array it dereferences is sent.
    /// </summary>
    public static class Responses
    {
        /// <summary>
        /// Stands for "never": a skip or mute delay longer than any ad.
        /// </summary>
        private const long NeverMs = 3600000;

        public const long FrequencyCapWindowMs = 600000;

        /// <summary>
        /// The keys of creative.tracking_events, each also the event name in its URL.
        /// </summary>
        private static readonly string[] CreativeEvents =
        {
            "impression", "start", "first_quartile", "midpoint", "third_quartile", "complete", "pause", "resume",
            "cancel", "skip", "stop", "attempt_start", "mute", "unmute"
        };

        public static object Session(string baseUrl, string sessionId, IEnumerable<InventoryUnit> units)
        {
            return new
            {
                id = sessionId,
                configuration = new
                {
                    endpoints = new
                    {
                        ad_tracking_enabled = baseUrl + "/v2/aaf/tracking/requests",
                        ad_tracking_disabled = baseUrl + "/v2/aaf/requests",
                        error = baseUrl + "/v2/errors",
                        ad_report = baseUrl + "/report?id={{AD_ID}}"
                    },
                    headers = new[] { new { key = "x-session-id", value = sessionId } },
                    ad_units = units.Select(unit => new
                    {
                        id = unit.Id,
                        available = unit.Available,
                        caching_enabled = unit.CachingEnabled,
                        ecpm = Ecpm(unit)
                    }).ToArray(),
                    frequency_cap = new { duration = FrequencyCapWindowMs },
                    ad_cache = new { retry_interval = 5000, max_retries = 3 },
                    labels = new
                    {
                        raise_volume_notice = "Raise volume to earn your reward",
                        unmute_notice = "Unmute phone to earn your reward",
                        raise_volume_button = "Turn Up Volume",
                        close_ad_button = "Stop Ad",
                        report_ad_button = "Report Ad"
                    },
                    regs = new { gdpr_applies = false, coppa_applies = false },
                    om_impression_delay = 400,
                    request_timeout = 7
                }
            };
        }

        /// <summary>
        /// An ad response for the unit: the given ad ids, each ad with its own media and tracking
        /// URLs. The countdown and progress bar start at the time left in the whole sequence.
        /// </summary>
        public static object Ad(string baseUrl, string requestId, InventoryUnit unit, IReadOnlyList<string> adIds)
        {
            var total = unit.DurationMs * adIds.Count;
            return new
            {
                id = requestId,
                ad_unit = new { id = unit.Id, placement = unit.Placement, banner_size = unit.BannerSlot },
                ads = adIds.Select((adId, index) =>
                {
                    var remaining = total - index * unit.DurationMs;
                    return new
                    {
                        id = adId,
                        ecpm = Ecpm(unit),
                        tracking_events = new { acknowledged = Events(baseUrl, adId, "acknowledged") },
                        creative = new
                        {
                            url = $"{baseUrl}/media/audio/{unit.DurationMs}.wav",
                            mime_type = "audio/wav",
                            duration = unit.DurationMs,
                            tracking_events = CreativeEvents.ToDictionary(name => name, name => Events(baseUrl, adId, name)),
                            companion_banner = Banner(baseUrl, unit, adId)
                        },
                        features = new
                        {
                            progressbar = new { duration = Time(total), initial_value = Time(remaining) },
                            countdown = new { initial_value = Time(remaining) },
                            skip = new { delay = Time(unit.SkipDelayMs ?? NeverMs) },
                            mute = new { delay = Time(unit.MuteDelayMs ?? NeverMs) },
                            playback = new { volume_threshold = unit.VolumeThreshold }
                        }
                    };
                }).ToArray()
            };
        }

        private static object Banner(string baseUrl, InventoryUnit unit, string adId)
        {
            var (width, height) = unit.BannerDimensions;
            var html = unit.BannerKind == "HTML";
            return new
            {
                url = html ? null : $"{baseUrl}/media/banner/{unit.BannerSize}.{unit.BannerKind.ToLowerInvariant()}",
                markup = html
                    ? $"<html><body style=\"margin:0\"><div style=\"width:{width}px;height:{height}px;background:#f0f0f0\">Stand-in ad {adId}</div></body></html>"
                    : null,
                clickthrough_url = $"{baseUrl}/click/{adId}",
                mime_type = unit.BannerKind switch { "GIF" => "image/gif", "HTML" => "text/html", _ => "image/png" },
                size = new { width, height },
                tracking_events = new
                {
                    impression = Events(baseUrl, adId, "banner_view"),
                    click = Events(baseUrl, adId, "click")
                }
            };
        }

        private static object Ecpm(InventoryUnit unit)
        {
            return new { value = unit.EcpmMicros, currency = unit.Currency };
        }

        private static string[] Events(string baseUrl, string adId, string eventName)
        {
            return new[] { $"{baseUrl}/events/{adId}/{eventName}" };
        }

        /// <summary>
        /// A Time object; whole seconds are sent in "s", anything else in "ms".
        /// </summary>
        private static object Time(long milliseconds)
        {
            return milliseconds % 1000 == 0
                ? new { time = milliseconds / 1000, unit = "s" }
                : new { time = milliseconds, unit = "ms" };
        }
    }
}
