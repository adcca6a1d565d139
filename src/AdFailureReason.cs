namespace Calrora
{
    /// <summary>
    /// Represents a reason why ad request has failed to execute properly.
    /// </summary>
    public enum AdFailureReason
    {
        /// <summary>
        /// Request has failed, possibly due to an unknown error, or poor internet connection.
        /// </summary>
        RequestFailed,
        
        /// <summary>
        /// Ad has failed to play, possibly due to poor internet connection.
        /// </summary>
        PlaybackFailed
    }
}
