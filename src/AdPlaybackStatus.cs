using System;

namespace Calrora
{
    /// <summary>
    /// Enum for ads' playback status.
    /// </summary>
    public enum AdPlaybackStatus
    {
        /// <summary>
        /// The first two values mirror AdFailureReason, so a failure reason casts straight to a
        /// status. Reordering AdFailureReason shifts these values and every member after them.
        /// </summary>
        RequestFailed = AdFailureReason.RequestFailed,

        PlaybackFailed = AdFailureReason.PlaybackFailed,

        /// Represents that the playback has been started.                 
        Started,
        
        /// Represents that the playback has been paused.  
        Paused,
        
        /// Represents that the playback has been resumed.  
        Resumed,
        
        /// Represents that the playback has been skipped.  
        Skipped,
        
        /// Represents that the playback has been stopped.  
        Stopped,

        /// Represents that the playback has been canceled.  
        Canceled,

        /// Represents that the playback has finished successfully.
        Finished
    }
}
