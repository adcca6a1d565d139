/*
 * Maps internal playback statuses onto the public AdPlaybackStatus set, folding FinishedMuted into
 * Finished.
 */
#nullable enable

namespace Calrora.Internal.Utility
{
    public static class InternalAdPlaybackStatusExtensions
    {
        // Some statuses are for library internal use only, and some are for public use.
        public static AdPlaybackStatus ToPublicPlaybackStatus(this InternalAdPlaybackStatus playbackStatus)
        {
            switch (playbackStatus)
            {
                case InternalAdPlaybackStatus.RequestFailed:
                    return AdPlaybackStatus.RequestFailed;
                case InternalAdPlaybackStatus.PlaybackFailed:
                    return AdPlaybackStatus.PlaybackFailed;
                case InternalAdPlaybackStatus.Started:
                    return AdPlaybackStatus.Started;
                case InternalAdPlaybackStatus.Paused:
                    return AdPlaybackStatus.Paused;
                case InternalAdPlaybackStatus.Resumed:
                    return AdPlaybackStatus.Resumed;
                case InternalAdPlaybackStatus.Skipped:
                    return AdPlaybackStatus.Skipped;
                case InternalAdPlaybackStatus.Stopped:
                    return AdPlaybackStatus.Stopped;
                case InternalAdPlaybackStatus.Canceled:
                    return AdPlaybackStatus.Canceled;
                case InternalAdPlaybackStatus.Finished:
                // Public callers cannot tell a muted finish apart from a normal one.
                case InternalAdPlaybackStatus.FinishedMuted:
                    return AdPlaybackStatus.Finished;
                // Any internal status without a case is logged as an error and reported as
                // PlaybackFailed. New internal values therefore show up as failures until they are
                // mapped here.
                default:
                    AMDebug.LogError($"Unknown InternalAdPlaybackStatus: {playbackStatus}.");
            
                    return AdPlaybackStatus.PlaybackFailed;
            }
        }
    }
}
