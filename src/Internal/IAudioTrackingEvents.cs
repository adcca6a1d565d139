/*
 * Per-event string arrays for ad tracking. There is one property for each playback milestone
 * (impression, start, quartiles, complete) and one for each control or user action, such as pause,
 * resume, skip, stop, cancel, mute and unmute.
 */
namespace Calrora.Internal
{
    public interface IAudioTrackingEvents
    {
        string[] Impression { get; }
        string[] Start { get; }
        string[] FirstQuartile { get; }
        string[] Midpoint { get; }
        string[] ThirdQuartile { get; }
        string[] Complete { get; }
        string[] Pause { get; }
        string[] Resume { get; }
        string[] Cancel { get; }
        string[] Skip { get; }
        string[] Stop { get; }
        string[] Acknowledged { get; }
        string[] AttemptStart { get; }
        string[] Mute { get; }
        string[] Unmute { get; }
    }
}
