/*
 * Lists the playback events that are tracked: impression, banner view, quartiles, player actions
 * and the start attempt.
 */
namespace Calrora.Internal
{
    public enum TrackingEvent
    {
        Impression,
        BannerView,
        Start,
        FirstQuartile,
        Midpoint,
        ThirdQuartile,
        Finished,
        Paused,
        Resumed,
        Skipped,
        Stopped,
        Clicked,
        Canceled,
        Muted,
        Unmuted,
        Acknowledged,
        AttemptStart
    }
}
