/*
 * Plain serializable data for one ad's audio creative: its media URL and MIME type, playback
 * duration, audio tracking URL lists and companion banner.
 */
using System;
using Calrora.Internal.Utility;

namespace Calrora.Internal.Dtos
{
   [Serializable]
    public class AdCreativeDto
    {
        public string url;
        public string mime_type;
        public float duration;
        public AudioTrackingEventsDto tracking_events;
        public AdCompanionBannerDto companion_banner;
    }
}
