using System;

namespace Calrora.Internal
{
    /// <summary>
    /// Implemented by a mediation SDK's adapter, which hands it to CalroraPluginController.Init.
    /// </summary>
    public interface IMediationAdapterSdk
    {
        event Action OnAdRequested;
        void Initialize();
        void RecordAdRequestResult(AdRequestResult adRequestResult);
        void RecordEvent(TrackingEvent trackingEvent);
    }
}
