/*
 * Caching contract: raises an event with a string array per downloaded cached ad and has a
 * teardown hook.
 */
using System;

namespace Calrora.Internal
{
    internal interface IAdCachingController
    {
        void OnDestroy();

        event Action<string[]> OnCachedAdDownloaded;
    }
}
