/*
 * Turns the audio ad placement type into the lowercase text label rewarded or skippable.
 */
namespace Calrora
{
    public static class AudioTypeSelectedExtensions
    {
        private const string RewardedPlacement = "rewarded";
        private const string SkippablePlacement = "skippable";
        private const string UnknownPlacement = "unknown";

        public static string GetString(this AudioTypeSelected placement)
        {
            switch (placement)
            {
                case AudioTypeSelected.Rewarded:
                    return RewardedPlacement;
                case AudioTypeSelected.Skippable:
                    return SkippablePlacement;
                default:
                    // Any other value, including an integer cast to the enum that names no member,
                    // maps to unknown.
                    return UnknownPlacement;
            }
        }
    }
}
