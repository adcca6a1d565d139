/*
 * Defines the shapes nested inside an ad creative: lists of tracking URLs for audio playback
 * events and for banner events, plus the companion banner's content, size and click target.
 */
using System;
using JetBrains.Annotations;

namespace Calrora.Internal.Dtos
{
    /// <summary>
    /// Each field is a list of URLs for one playback event, such as start, a quartile point, skip
    /// or a mute change.
    /// </summary>
    [Serializable]
    public class AudioTrackingEventsDto
    {
        public string[] impression;
        public string[] start;
        public string[] first_quartile;
        public string[] midpoint;
        public string[] third_quartile;
        public string[] complete;
        public string[] pause;
        public string[] resume;
        public string[] cancel;
        public string[] skip;
        public string[] stop;
        public string[] attempt_start;
        public string[] mute;
        public string[] unmute;
    }
    
    /// <summary>
    /// A banner supplies its content through either url or markup, and each of these, along with
    /// the click target and MIME type, may be null.
    /// </summary>
    [Serializable]
    public class AdCompanionBannerDto
    {
        [CanBeNull]
        public string url;
        [CanBeNull]
        public string markup;
        [CanBeNull]
        public string clickthrough_url;
        [CanBeNull]
        public string mime_type;
        public BannerDimensionsDto size;
        public BannerTrackingEventsDto tracking_events;
    }
    
    [Serializable]
    public class BannerTrackingEventsDto
    {
        public string[] impression;
        public string[] click;
    }
}
