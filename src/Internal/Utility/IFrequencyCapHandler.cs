/*
 * Counts ad impressions in total and per unit, and raises an event when its timer resets.
 */
using System;

namespace Calrora.Internal.Utility
{
    public interface IFrequencyCapHandler
    {
        event Action OnFrequencyCapTimerReset;
        void UpdateImpressions(string unitId);
        int GetTotalAdCounts();
        int GetAdCountForUnit(string unitId);
    }
}
