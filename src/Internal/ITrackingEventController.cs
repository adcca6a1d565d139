/*
 * Reports each tracking event it fires, and has a teardown hook.
 */
using System;

namespace Calrora.Internal
{
    public interface ITrackingEventController
    {
        event Action<TrackingEvent> OnTrackingEventFired;
        void OnDestroy();
    }
}
