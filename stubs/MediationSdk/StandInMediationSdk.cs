// Stand-in for a mediation SDK's adapter: hands the plug-in an IMediationAdapterSdk and prints what it is given.
using System;
using Calrora;
using Calrora.Internal;

namespace MediationSdk
{
    public class StandInMediationSdk : IMediationAdapterSdk
    {
        public event Action OnAdRequested;

        public void Initialize() => Console.WriteLine("[Mediation] Initialize");

        public void RecordAdRequestResult(AdRequestResult adRequestResult) =>
            Console.WriteLine($"[Mediation] RecordAdRequestResult {adRequestResult}");

        public void RecordEvent(TrackingEvent trackingEvent) => Console.WriteLine($"[Mediation] RecordEvent {trackingEvent}");

        /// <summary>
        /// The mediation SDK asks its adapter for an ad.
        /// </summary>
        public void RequestAd()
        {
            Console.WriteLine("[Mediation] OnAdRequested");
            OnAdRequested?.Invoke();
        }
    }
}
