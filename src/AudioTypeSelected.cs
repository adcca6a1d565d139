namespace Calrora
{
    /// <summary>
    /// This enum is used to represent what type of posted advertisement can be matched to the request.
    /// </summary>
    public enum AudioTypeSelected
    {
        /// Represents a rewarded ad.
        Rewarded,
        /// Represents a skippable ad.
        Skippable,
    }
}
