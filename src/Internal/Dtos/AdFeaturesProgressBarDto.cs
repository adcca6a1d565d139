/*
 * Holds the progress bar's duration and starting value as time/unit pairs. Both getters convert to
 * milliseconds through TimeUtility.ToMilliseconds, and the conversion is repeated on every read.
 */
using System;
using Calrora.Internal.Utility;
using JetBrains.Annotations;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class AdFeaturesProgressBarDto : IAdFeaturesProgressBarDto
    {
        public TimeDto duration;
        public TimeDto initial_value;

        public long Duration
        {
            get
            {
                return TimeUtility.ToMilliseconds(duration);
            }
        }

        public long InitialValue
        {
            get
            {
                return TimeUtility.ToMilliseconds(initial_value);
            }
        }
    }
}
