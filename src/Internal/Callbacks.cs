using System;

namespace Calrora.Internal
{
    /// <summary>
    /// Various callbacks delegates
    /// </summary>
    public class Callbacks
    {
        /// <summary>
        /// SDK has finished initialization.
        /// </summary>
        public Action onInitialized;

        /// <summary>
        /// An ad playback has been paused.
        /// </summary>
        public Action<AdPauseReason> onAdPaused;

        /// <summary>
        /// An ad is paying user due to earning Calrora Dollars.
        /// </summary>
        public Action<IAudioAd> onAdPaid;

        /// <summary>
        /// Companion banner/gif image has been clicked.
        /// </summary>
        public Action<string> onAdClicked;

        /// <summary>
        /// Calrora SDK ad failed with a reason.
        /// </summary>
        public Action<string, AdFailureReason> onAdFailed;

        /// <summary>
        /// Ad status and sequence callback
        /// </summary>
        public Action<AdSequence, AdPlaybackStatus> onAdPlaybackStatusChanged;
    }
}
