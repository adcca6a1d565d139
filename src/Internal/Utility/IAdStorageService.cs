/*
 * Keeps cached ad sequences keyed by ad unit id: SetCachedAdUnits names the units that are cached,
 * and each unit's sequence is updated and read by that id.
 */
using System.Collections.Generic;

namespace Calrora.Internal.Utility
{
    internal interface IAdStorageService
    {
        Dictionary<string, IInternalAdSequence> CachedAdSequences { get; }
        void SetCachedAdUnits(string[] cachedAdUnits);
        void UpdateCachedAdUnit(string adUnitId, IInternalAdSequence adSequence);
        IInternalAdSequence GetCachedAdSequence(string adUnitId);
    }
}
