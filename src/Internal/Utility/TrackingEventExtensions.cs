/*
 * Maps TrackingEvent values to the event-type strings used for tracking, and sorts events into
 * classes: which may repeat for one ad, which may repeat back to back, and which Open Measurement
 * supports. For native formats, ten events count as supported, from Impression through Clicked;
 * Stopped, Canceled, Muted and Unmuted do not. For web view ads, only Impression is supported.
 */
#nullable enable

namespace Calrora.Internal.Utility
{
    public static class TrackingEventExtensions
    {
        private const string Impression = "impression";
        private const string BannerView = "banner_view";
        private const string Start = "start";
        private const string FirstQuartile = "first_quartile";
        private const string Midpoint = "midpoint";
        private const string ThirdQuartile = "third_quartile";
        private const string Finished = "complete";
        private const string Paused = "pause";
        private const string Resumed = "resume";
        private const string Skipped = "skip";
        private const string Stopped = "stopped";
        private const string Clicked = "clickthrough";
        private const string Canceled = "canceled";
        private const string Muted = "mute";
        private const string Unmuted = "unmute";
        private const string Exception = "error";
        private const string Unknown = "unknown";

        /// <summary>
        /// Events that may be reported more than once for a single ad. All three events accepted by
        /// IsRepeatableWithinAdSequentially are also in this set.
        /// </summary>
        public static bool IsRepeatablePerAd(this TrackingEvent trackingEvent) =>
            trackingEvent is  TrackingEvent.Paused or TrackingEvent.Resumed or
                TrackingEvent.Clicked or
                TrackingEvent.Acknowledged or TrackingEvent.AttemptStart or
                TrackingEvent.Muted or TrackingEvent.Unmuted;
        
        /// <summary>
        /// The stricter subset that may fire again right after itself: Clicked, Acknowledged and
        /// AttemptStart.
        /// </summary>
        public static bool IsRepeatableWithinAdSequentially(this TrackingEvent trackingEvent) =>
            trackingEvent == TrackingEvent.Clicked ||
            trackingEvent == TrackingEvent.Acknowledged ||
            trackingEvent == TrackingEvent.AttemptStart;
        
        /// <summary>
        /// Events with no case, such as Acknowledged and AttemptStart, map to "unknown".
        /// </summary>
        public static string ToEventType(this TrackingEvent trackingEvent) => trackingEvent switch
        {
            TrackingEvent.Impression     => Impression,
            TrackingEvent.BannerView     => BannerView,
            TrackingEvent.Start          => Start,
            TrackingEvent.FirstQuartile  => FirstQuartile,
            TrackingEvent.Midpoint       => Midpoint,
            TrackingEvent.ThirdQuartile  => ThirdQuartile,
            TrackingEvent.Finished       => Finished,
            TrackingEvent.Paused         => Paused,
            TrackingEvent.Resumed        => Resumed,
            TrackingEvent.Skipped        => Skipped,
            TrackingEvent.Stopped        => Stopped,
            TrackingEvent.Clicked        => Clicked,
            TrackingEvent.Canceled       => Canceled,
            TrackingEvent.Muted          => Muted,
            TrackingEvent.Unmuted        => Unmuted,
            
            _ => Unknown
        };
        
        // For interactive and display formats, both Audio and Video
        public static bool SupportedByOpenMeasurement(this TrackingEvent trackingEvent) => trackingEvent switch
        {
            TrackingEvent.Impression    => true,
            TrackingEvent.Start         => true,
            TrackingEvent.FirstQuartile => true,
            TrackingEvent.Midpoint      => true,
            TrackingEvent.ThirdQuartile => true,
            TrackingEvent.Finished      => true,
            TrackingEvent.Paused        => true,
            TrackingEvent.Resumed       => true,
            TrackingEvent.Skipped       => true,
            TrackingEvent.Clicked       => true,
            _                        => false,
        };

        // For webview ad ContainerType.WebView - audio and visual
        public static bool SupportedByOpenMeasurementWebViewAd(this TrackingEvent trackingEvent) => trackingEvent switch
        {
            TrackingEvent.Impression => true,
            _                        => false,
        };
    }
}
