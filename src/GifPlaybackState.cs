namespace Calrora
{
    /// <summary>
    /// This enum is used to represent the state of gif playback of companion banner.
    /// </summary>
    public enum GifPlaybackState
    {
        /// <summary>
        /// None is zero, the state before any GIF data is given.
        /// </summary>
        None, 
        Loading, 
        InitialFrameDecoded, 
        Ready,
        Playing,
        Failed
    }
}
