/*
 * Carries an ad's playback volume threshold as a float, without any conversion.
 */
using System;
using JetBrains.Annotations;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class AdFeaturesPlaybackDto
    {

        public float volume_threshold;
    }
}
