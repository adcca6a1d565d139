/*
 * Adapts Unity's Input.location to ILocationService, translating the engine's status into
 * GeoStatus.
 */
using UnityEngine;

namespace Calrora.Internal
{
    /// <summary>
    /// The engine's location service, started once the settings ask for location.
    /// </summary>
    public class EngineLocationService : ILocationService
    {
        private readonly ICalroraSettings calroraSettings;

        public EngineLocationService(ICalroraSettings calroraSettings)
        {
            this.calroraSettings = calroraSettings;
        }

        public bool IsEnabledByUser => Input.location.isEnabledByUser;

        public GeoStatus Status
        {
            get
            {
                // Reading Status is what starts the service: while UseLocation is on and the
                // engine reports Stopped, each read calls Start, so no location is sought until
                // the settings allow it and a caller polls.
                if (calroraSettings.UseLocation && Input.location.status == LocationServiceStatus.Stopped)
                {
                    Input.location.Start();
                }

                // Initializing, Running and Failed map one to one; Stopped and any other status
                // fall through to GeoStatus.Stopped.
                switch (Input.location.status)
                {
                    case LocationServiceStatus.Initializing:
                        return GeoStatus.Initializing;
                    case LocationServiceStatus.Running:
                        return GeoStatus.Running;
                    case LocationServiceStatus.Failed:
                        return GeoStatus.Failed;
                }

                return GeoStatus.Stopped;
            }
        }

        public LocationInfo LastData => Input.location.lastData;
    }
}
