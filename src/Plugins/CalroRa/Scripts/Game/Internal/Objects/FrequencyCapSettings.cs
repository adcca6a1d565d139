/*
 * Holds a frequency cap duration in seconds, given either directly by a caller or taken from a
 * frequency cap setting dto by dividing its duration by 1000.
 */
using Calrora.Internal;
using Calrora.Internal.Dtos;
using JetBrains.Annotations;

namespace Plugins.Calrora.Scripts.Game.Internal.Objects
{
    [PublicAPI]
    public class FrequencyCapSettings : IFrequencyCapSettings
    {
        /// <inheritdoc />
        [PublicAPI]
        public float durationInSeconds { get; }
        
        /// <inheritdoc />
        [PublicAPI]
        public FrequencyCapSettings(float durationInSeconds)
        {
            // No range check is made, so zero or negative values are kept as given.
            this.durationInSeconds = durationInSeconds;
        }

        internal FrequencyCapSettings(FrequencyCapSettingDto frequencyCapSettingDto)
        {
            // The duration arrives in milliseconds, e.g. 1500 gives 1.5 seconds.
            durationInSeconds = frequencyCapSettingDto.duration / 1000;
        }
    }
}
