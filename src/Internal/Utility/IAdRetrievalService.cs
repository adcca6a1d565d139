/*
 * Starts retrieval of a unit's ad sequence for a moment; results arrive through events: the whole
 * cycle, each ad with an int, or a failure.
 */
using System;

namespace Calrora.Internal.Utility
{
    internal interface IAdRetrievalService
    {
        event Action<IInternalAdSequence> OnAdCycleRetrievalCompleted;
        event Action<IInternalAudioAd, int> OnAdInCycleRequestCompleted;
        event Action OnAdRetrievalFailed;
        void GetAdSequence(string adUnitId, Moment moment);
    }
}
