/*
 * Keeps one cache slot per configured ad unit id, each holding at most one ad sequence. Units must
 * be registered through SetCachedAdUnits before any update or lookup has effect; unregistered ids
 * are ignored on update and read as null.
 */
using System.Collections.Generic;
using Calrora.Internal.Dtos;
using Calrora.Internal.Interfaces;

namespace Calrora.Internal.Utility
{
    internal class AdStorageService : IAdStorageService
    {
        public Dictionary<string, IInternalAdSequence> CachedAdSequences { get; private set; }

        public void SetCachedAdUnits(string[] cachedAdUnits)
        {
            // Each call replaces the whole dictionary, dropping sequences cached earlier; null or
            // empty input leaves it empty.
            CachedAdSequences = new Dictionary<string, IInternalAdSequence>();

            if (cachedAdUnits == null || cachedAdUnits.Length == 0)
            {
                AMDebug.LogDebug("Failure to set cached ad units: No cached ad units provided.");
                return;
            }
            foreach (var adUnitId in cachedAdUnits)
            {
                // Duplicate ids collapse into one slot.
                CachedAdSequences[adUnitId] = null;
            }
        }
        
        public void UpdateCachedAdUnit(string adUnitId, IInternalAdSequence adSequence)
        {
            if (CachedAdSequences == null || !CachedAdSequences.ContainsKey(adUnitId))
            {
                return;
            }

            if (adSequence != null)
            {
                // A filled slot is never overwritten by a new sequence and must be cleared with
                // null first; for example, updating A with S1 and then S2 keeps S1.
                if (CachedAdSequences[adUnitId] != null)
                {
                    return;
                }
                CachedAdSequences[adUnitId] = adSequence;
                AMDebug.LogDebug("Updated cached ad slot " + adUnitId );
            }
            else
            {
                CachedAdSequences[adUnitId] = null;
                AMDebug.LogDebug("Cleared cached ad slot " + adUnitId );
            }
        }
        
        public IInternalAdSequence GetCachedAdSequence(string adUnitId)
        {
            if (CachedAdSequences == null || !CachedAdSequences.ContainsKey(adUnitId))
            {
                return null;
            }

            return CachedAdSequences[adUnitId];
        }
    }
}
