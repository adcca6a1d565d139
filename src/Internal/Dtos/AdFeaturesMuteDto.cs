/*
 * Holds the mute feature's delay as a time/unit pair and reports it in milliseconds, via
 * TimeUtility.ToMilliseconds, for IAdFeaturesWithDelayDto.
 */
using System;
using Calrora.Internal.Utility;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class AdFeaturesMuteDto : IAdFeaturesWithDelayDto
    {

        public TimeDto delay;

        public long Delay
        {
            get
            {
                return TimeUtility.ToMilliseconds(delay);
            }
        }
    }
}
