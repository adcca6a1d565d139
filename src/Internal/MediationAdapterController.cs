/*
 * Links an external mediation SDK to the plugin. When the SDK asks for an ad, the controller
 * checks the playback and request state, calls the host's request delegate and, if that succeeds,
 * opens a recording window. While the window is open, ad request results and tracking events are
 * passed on to the SDK, and OnUpdate limits how long the playing ad may run. The window closes
 * when a request ends with any result other than Finished, or when the ad cycle completes. The
 * recordEvents flag and adRequestTime are set and reset together at every point where either one
 * changes.
 */
using System;
using Calrora.Internal.Utility;
using UnityEngine;

namespace Calrora.Internal
{
    public class MediationAdapterController : IMediationAdapterController
    {
        private readonly IMediationAdapterSdk mediationAdapterSdk;
        private readonly IOsPlugin osPlugin;
        private readonly IRequestController requestController;
        private readonly IPlaybackController playbackController;
        private readonly IAdController adController;

        /// <summary>
        /// Seconds of unscaled time after the mediation request beyond which a still-playing ad is
        /// skipped, or stopped when it cannot be skipped.
        /// </summary>
        private const float MediationRefreshTimeWithTolerance = 32f;
        /// <summary>
        /// True only between a successful mediation request and the end of that request or ad
        /// cycle.
        /// </summary>
        private bool recordEvents = false;
        /// <summary>
        /// Uses unscaled time, so a change to Time.timeScale does not stretch the limit.
        /// </summary>
        private float adRequestTime = 0f;
        private readonly IExceptionHandler exceptionHandler;
        private readonly ISessionRepository sessionRepository;
        private readonly Func<bool> onAdRequestedByMediationAdapter;

        internal MediationAdapterController(IMediationAdapterSdk mediationAdapterSdk, IOsPlugin osPlugin, 
            IRequestController requestController, IPlaybackController playbackController, 
            IAdController adController, ITrackingEventController trackingEventController, Func<bool> onAdRequestedByMediationAdapter,
            IExceptionHandler exceptionHandler, ISessionRepository sessionRepository)
        {
            // Null dependencies throw ArgumentException, except exceptionHandler and
            // sessionRepository, which are stored as given.
            this.mediationAdapterSdk = mediationAdapterSdk ?? throw new ArgumentException("mediationAdapterSdk reference is null.");
            this.osPlugin = osPlugin ?? throw new ArgumentException("osPlugin reference is null.");
            this.requestController = requestController ?? throw new ArgumentException("requestController reference is null.");
            this.playbackController = playbackController ?? throw new ArgumentException("playbackController reference is null.");
            this.adController = adController ?? throw new ArgumentException("adController reference is null.");
            this.exceptionHandler = exceptionHandler;
            this.sessionRepository = sessionRepository;
            this.onAdRequestedByMediationAdapter = onAdRequestedByMediationAdapter ?? throw new ArgumentException("onAdRequestedByMediationAdapter reference is null.");

            // The tracking controller is checked and subscribed to but not stored.
            if (trackingEventController is null)
            {
                throw new ArgumentException($"{nameof(trackingEventController)} reference is null.");
            }

            mediationAdapterSdk.OnAdRequested += OnAdRequestedByMediationAdapter;
            requestController.OnAdRequestCompleted += OnAdRequestCompleted;
            adController.OnAdCycleCompleted += OnAdCycleCompleted;
            trackingEventController.OnTrackingEventFired += OnTrackingEventFired;
        }

        public void OnUpdate()
        {
            if (!recordEvents)
                return;

            // Example: with a request at 100 s, at 132.5 s the difference is 32.5, which is above
            // 32, so a skippable ad is skipped and any other ad is stopped. The check repeats
            // every frame until the window closes.
            var timeDiff = UnityEngine.Time.unscaledTime - adRequestTime;

            if (playbackController.AdHasBegunPlaying && timeDiff > MediationRefreshTimeWithTolerance)
            {
                if (playbackController.AudioAd.IsSkippable)
                    playbackController.SkipAd();
                else
                    playbackController.StopAd();
            }
        }

        /// <summary>
        /// Only the SDK subscription is removed here; the handlers on the request, ad and tracking
        /// controllers stay attached.
        /// </summary>
        public void OnDestroy() {
            mediationAdapterSdk.OnAdRequested -= OnAdRequestedByMediationAdapter;
        }

        private void OnAdRequestCompleted(AdRequestResult adRequestResult)
        {
            if (!recordEvents)
                return;

            try
            {
                // Errors from the SDK are logged and swallowed, and the window check below still
                // runs.
                mediationAdapterSdk.RecordAdRequestResult(adRequestResult);
            }
            catch
            {
                AMDebug.LogWarning("Failed to send Calrora ad request result to Mediation Adapter due to an error.");
            }

            // A Finished result keeps the window open so the tracking events of the following
            // playback are still recorded; any other result closes it.
            if (adRequestResult is not AdRequestResult.Finished)
            {
                recordEvents = false;
                adRequestTime = 0f;
            }
        }

        private void OnTrackingEventFired(TrackingEvent trackingEvent)
        {
            if (!recordEvents)
                return;

            try
            {
                mediationAdapterSdk.RecordEvent(trackingEvent);
            }
            catch
            {
                AMDebug.LogWarning($"Failed to send Calrora event {trackingEvent} to Mediation Adapter due to an error.");
            }
        }

        private void OnAdCycleCompleted(AdSequence adSequence, InternalAdPlaybackStatus adPlaybackStatus)
        {
            recordEvents = false;
            adRequestTime = 0f;
        }

        private void OnAdRequestedByMediationAdapter()
        {
            AMDebug.Log("A Mediation Adapter has requested an ad from Calrora.");

            // A new mediation request stops any ad that is already playing before it goes on.
            if (playbackController.AdHasBegunPlaying)
            {
                AMDebug.LogWarning("Calrora ad stopped due to receiving another ad request.");
                playbackController.StopAd();
            }

            if (adController.AdRequestInProgress)
            {
                AMDebug.LogWarning("Calrora ad request is already in progress.");
                mediationAdapterSdk.RecordAdRequestResult(AdRequestResult.Failed);
                return;
            }

            // The threshold is read from the ad the playback controller holds at this moment. When
            // that ad is null, or its threshold is 0, the check is skipped. Example: with a
            // threshold of 0.3 and a cached volume of 0.2, the request is refused as below the
            // volume threshold, and this happens whenever silent mode is on.
            if (playbackController?.AudioAd?.Features.PlaybackVolumeThreshold > 0 && (osPlugin.SilentModeIsActivated() || osPlugin.GetCachedAudioVolume() < playbackController?.AudioAd?.Features.PlaybackVolumeThreshold))
            {
                AMDebug.LogWarning($"The Ad request from the mediation adapter was aborted as the device volume is not audible.");
                mediationAdapterSdk.RecordAdRequestResult(AdRequestResult.SkippableRequestBelowVolumeThreshold);
                return;
            }

            // The delegate is the host function passed in through the plugin controller. The
            // window opens only when it returns true, and the request time is taken now.
            if (onAdRequestedByMediationAdapter())
            {
                recordEvents = true;
                adRequestTime = UnityEngine.Time.unscaledTime;
            }
            else
            {
                AMDebug.LogWarning("The Ad request from the mediation adapter failed to be created.");
                mediationAdapterSdk.RecordAdRequestResult(AdRequestResult.Failed);
            }
        }
    }
}
