namespace Calrora
{
    /// <summary>
    /// This enum is used to represent the media type in Banner.
    /// </summary>
    public enum MediaType
    {
        /// <summary>
        /// None is zero, so default(MediaType) means no media.
        /// </summary>
        None,
        Image,
        Gif,
        WebView
    }
}
