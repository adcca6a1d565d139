/*
 * Identifies an ad unit within a request, together with its frequency-cap counter.
 */
using System;

namespace Calrora.Internal.Dtos.AdRequest
{
    [Serializable]
    public class AdRequestAdUnitDto
    {
        public string id;
        public FrequencyCapDto frequency_cap;
    }
}
