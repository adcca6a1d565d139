/*
 * Carries a single frequency-cap counter, set once through the constructor.
 */
using System;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class FrequencyCapDto
    {
        public int counter;

        public FrequencyCapDto(int counter)
        {
            this.counter = counter;
        }
    }
}
