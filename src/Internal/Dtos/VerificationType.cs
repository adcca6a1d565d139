namespace Calrora.Internal.Dtos
{
    /// <summary>
    /// Cast to int for the native web view.
    /// </summary>
    public enum VerificationType
    {
        AUDIO,
        HTML_DISPLAY,
        VAST
    }
}
