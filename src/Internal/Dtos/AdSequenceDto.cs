/*
 * Wraps the feature settings object of an ad sequence.
 */
using System;

namespace Calrora.Internal.Dtos
{

    [Serializable]
    public class AdSequenceDto
    {
        public AdSequenceFeaturesDto features;
    }
}
