/*
 * Serializable session part of an ad request, taking the static session id current at construction
 * and a frequency cap built from the interval ad count.
 */
using System;
using Calrora.Internal;
using Calrora.Internal.Dtos;

namespace Plugins.CalroRa.Scripts.Game.Internal.Objects.Dtos.AdRequest
{
    [Serializable]
    public class AdRequestSessionDto
    {
        public string id;
        public FrequencyCapDto frequency_cap;

        public AdRequestSessionDto(int intervalAdCount, bool backgroundMode)
        {
            id = SessionController.SessionId;
            frequency_cap = new FrequencyCapDto(intervalAdCount);
        }
    }
}
