/*
 * Hands actions to the main thread or to a new thread, with OnUpdate as its per-update hook.
 */
using System;

namespace Calrora.Internal.Utility
{
    public interface IRuntimeThreadDispatcher
    {
        void OnUpdate();
        void ExecuteOnMainThread(Action task);
        void ExecuteOnNewThread(Action task);
    }
}
