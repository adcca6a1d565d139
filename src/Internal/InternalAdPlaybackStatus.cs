/*
 * Lists every outcome of an ad's request or playback, from failure through start and pause to its
 * end.
 */
namespace Calrora.Internal
{
    public enum InternalAdPlaybackStatus
    {
        RequestFailed,
        PlaybackFailed,
        Started,
        Paused,
        Resumed,
        Skipped,
        Stopped,
        Canceled,
        Finished,
        FinishedMuted
    }
}
