namespace Calrora
{
    /// <summary>
    /// This enum is used to represent the reason the unmute prompt is shown.
    /// </summary>
    public enum UnmutePromptShowReason
    {
        /// <summary>
        /// The names and order match the first two AdPauseReason members.
        /// </summary>
        PhoneVolumeLowered,
        PhoneMuted
    }
}
