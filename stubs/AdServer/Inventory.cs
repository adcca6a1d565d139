// Stand-in for the ad backend: the ad units it serves, read from inventory.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AdServer
{
    /// <summary>
    /// One ad unit of the inventory file. Keys are the snake_case property names, e.g.
    /// "skip_delay_ms"; times are in milliseconds and the eCPM in millionths (2500000 = 2.5).
    /// </summary>
    public sealed class InventoryUnit
    {
        public string Id { get; set; }

        /// <summary>
        /// SKIPPABLE or REWARDED, sent as the ad unit's placement.
        /// </summary>
        public string Placement { get; set; } = "SKIPPABLE";

        /// <summary>
        /// 300x250 or 320x50.
        /// </summary>
        public string BannerSize { get; set; } = "300x250";

        /// <summary>
        /// PNG, GIF or HTML (markup instead of a banner URL).
        /// </summary>
        public string BannerKind { get; set; } = "PNG";

        /// <summary>
        /// Number of ads in the sequence.
        /// </summary>
        public int Ads { get; set; } = 1;

        public long DurationMs { get; set; } = 3000;

        /// <summary>
        /// Null means the ad cannot be skipped (an hour is sent).
        /// </summary>
        public long? SkipDelayMs { get; set; }

        /// <summary>
        /// Null means the ad cannot be muted (an hour is sent). A delay within the duration makes
        /// the ad muteable, and a muteable ad is never skippable.
        /// </summary>
        public long? MuteDelayMs { get; set; }

        public float VolumeThreshold { get; set; }

        public int EcpmMicros { get; set; }

        public string Currency { get; set; } = "USD";

        public bool CachingEnabled { get; set; }

        /// <summary>
        /// False answers every ad request for the unit with 204 (no fill).
        /// </summary>
        public bool Available { get; set; } = true;

        /// <summary>
        /// A request whose counter for the unit is at or past this gets 429; 0 means no cap.
        /// </summary>
        public int FrequencyCap { get; set; }

        /// <summary>
        /// Banner width and height from BannerSize.
        /// </summary>
        public (int Width, int Height) BannerDimensions
        {
            get
            {
                switch (BannerSize)
                {
                    case "300x250":
                        return (300, 250);
                    case "320x50":
                        return (320, 50);
                }
                throw new InvalidDataException($"Unit {Id}: banner_size must be 300x250 or 320x50, not {BannerSize}.");
            }
        }

        /// <summary>
        /// The plug-in's name of the banner slot.
        /// </summary>
        public string BannerSlot => BannerDimensions.Width == 300 ? "MEDIUM_RECTANGLE" : "MOBILE_LEADERBOARD";
    }

    public static class Inventory
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        /// <summary>
        /// Reads a JSON array of units; a unit with an unknown banner size or kind is refused here
        /// rather than when it is requested.
        /// </summary>
        public static IReadOnlyList<InventoryUnit> Load(string path)
        {
            var units = JsonSerializer.Deserialize<List<InventoryUnit>>(File.ReadAllText(path), Options)
                        ?? throw new InvalidDataException($"{path}: no units.");
            foreach (var unit in units)
            {
                _ = unit.BannerDimensions;
                if (unit.BannerKind != "PNG" && unit.BannerKind != "GIF" && unit.BannerKind != "HTML")
                {
                    throw new InvalidDataException($"Unit {unit.Id}: banner_kind must be PNG, GIF or HTML, not {unit.BannerKind}.");
                }
            }
            return units;
        }
    }
}
