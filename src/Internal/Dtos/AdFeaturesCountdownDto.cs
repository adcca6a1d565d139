/*
 * Carries the countdown's starting time as a time/unit pair and exposes it in milliseconds,
 * through TimeUtility.ToMilliseconds, for IAdFeaturesCountdownDto.
 */
using System;
using Calrora.Internal.Utility;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class AdFeaturesCountdownDto : IAdFeaturesCountdownDto
    {
        public TimeDto initial_value;

        public long InitialValue
        {
            get
            {
                return TimeUtility.ToMilliseconds(initial_value);
            }
        }
    }
}
