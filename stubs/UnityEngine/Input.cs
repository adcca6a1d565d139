// Stand-in for the Unity engine: Input, fed by EngineHost.Tap and the UNITY_LOCATION setting.
using System;
using System.Globalization;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    /// <summary>
    /// Carries only a phase, which GetTouch always sets to Began; Unity's Touch also has position,
    /// fingerId and more.
    /// </summary>
    public struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static volatile bool tapQueued;
        private static bool tapThisFrame;

        public static LocationService location { get; } = new LocationService();

        public static int touchCount => tapThisFrame ? 1 : 0;

        /// <summary>
        /// Only button 0 can read as down, and only in a frame with a queued tap; no real mouse is
        /// read, unlike Unity.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && tapThisFrame;

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchCount)
            {
                throw new ArgumentException("Index out of bounds.");
            }

            return new Touch { phase = TouchPhase.Began };
        }

        internal static void QueueTap() => tapQueued = true;

        /// <summary>A queued tap is pressed during the frame that starts now, and that frame only.</summary>
        internal static void BeginFrame()
        {
            tapThisFrame = tapQueued;
            tapQueued = false;
        }
    }

    public enum LocationServiceStatus
    {
        Stopped = 0,
        Initializing = 1,
        Running = 2,
        Failed = 3
    }

    public struct LocationInfo
    {
        public float latitude { get; internal set; }

        public float longitude { get; internal set; }
    }

    /// <summary>
    /// The device's position comes from the environment variable UNITY_LOCATION="latitude,longitude";
    /// without it the user has not allowed location and Start fails.
    /// </summary>
    public class LocationService
    {
        internal LocationService()
        {
        }

        public bool isEnabledByUser => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_LOCATION"));

        public LocationServiceStatus status { get; private set; }

        public LocationInfo lastData { get; private set; }

        /// <summary>
        /// Settles at once as Running or Failed; Unity's Start first reports Initializing before
        /// the service runs.
        /// </summary>
        public void Start()
        {
            var parts = (Environment.GetEnvironmentVariable("UNITY_LOCATION") ?? string.Empty).Split(',');
            if (parts.Length == 2
                && float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            {
                lastData = new LocationInfo { latitude = latitude, longitude = longitude };
                status = LocationServiceStatus.Running;
                return;
            }

            status = LocationServiceStatus.Failed;
        }

        public void Stop() => status = LocationServiceStatus.Stopped;
    }
}
