/*
 * Read-only ad feature settings: countdown start, skip and mute delays, and a playback volume
 * threshold.
 */
namespace Calrora.Internal
{
    internal interface IAdFeaturesDto
    {
        long CountdownInitialValue { get; }
        long SkipDelay { get; }
        long MuteDelay { get; }
        float PlaybackVolumeThreshold { get; }
    }
}
