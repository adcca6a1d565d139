using System;

namespace Calrora
{
    /// <summary>
    /// Enum for ads' status.
    /// </summary>
    public enum AdStatus
    {
        /// Represents that the ad is idle.
        Idle,
        
        /// Represents that the ad is playing.
        Playing,
        
        /// Represents that the ad is paused.
        Paused
    }
}
