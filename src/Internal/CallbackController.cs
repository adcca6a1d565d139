/*
 * Turns events raised by the ad, playback and clickthrough controllers into the host's public
 * callbacks. The constructor attaches one private handler to each of six events, and each handler
 * passes its data on to the matching delegate in the callbacks object, skipping any delegate that
 * is unassigned. Every handler wraps that call in a try/catch that only logs, so an exception
 * thrown by host code never travels back into the controller that raised the event. OnDestroy
 * detaches the same six handlers.
 */
using System;
using Calrora.Internal.Utility;

namespace Calrora.Internal
{
    internal class CallbackController
    {
        /// <summary>
        /// Holds the host delegates; any of them may be unassigned, which is why each one is
        /// invoked through a null-conditional call.
        /// </summary>
        private readonly Callbacks callbacks;
        private readonly IPlaybackController playbackController;
        private readonly IAdController adController;
        private readonly IClickthroughController clickthroughController;

        internal CallbackController(IPlaybackController playbackController, Callbacks callbacks, IAdController adController, IClickthroughController clickthroughController)
        {
            this.callbacks = callbacks;
            this.playbackController = playbackController;
            this.adController = adController;
            this.clickthroughController = clickthroughController;
            // None of the controllers is null-checked here, so a null one throws at its
            // subscription line.
            clickthroughController.OnClickthroughPerformed += FireAdClickthroughPerformed;
            adController.OnAdCycleStarted += FireAdPlaybackStartedCallback;
            adController.OnAdCycleCompleted += FireAdPlaybackCompletedCallback;
            adController.OnAdPaused += FireAdPausedCallback;
            adController.OnAdResumed += FireAdResumedCallback;
            playbackController.OnAdPlaybackStarted += FireAdPaidCallback;
        }

        private void FireAdClickthroughPerformed(string adUnitId)
        {
            try
            {
                // The id comes from the clickthrough controller, which reads it from the current
                // audio ad and passes null when no ad is loaded.
                callbacks.onAdClicked?.Invoke(adUnitId);
            }
            catch (Exception ex)
            {
                AMDebug.Log($"Caught error while invoking {nameof(callbacks.onAdClicked)}: {ex}");
            }
        }

        private void FireAdPlaybackStartedCallback(AdSequence adSequence)
        {
            try
            {
                callbacks.onAdPlaybackStatusChanged?.Invoke(adSequence, AdPlaybackStatus.Started);
            }
            catch (Exception ex)
            {
                AMDebug.Log($"Caught error while invoking {nameof(callbacks.onAdPlaybackStatusChanged)}: {ex}");
            }
        }

        private void FireAdPlaybackCompletedCallback(AdSequence adSequence, InternalAdPlaybackStatus internalAdPlaybackStatus)
        {
            try
            {
                // Request and playback failures go only to onAdFailed with the ad unit id. The
                // five end states are mapped by ToPublicPlaybackStatus and sent as a status
                // change. Any other status value matches no case and fires nothing.
                switch (internalAdPlaybackStatus)
                {
                    case InternalAdPlaybackStatus.RequestFailed:
                        callbacks.onAdFailed?.Invoke(adSequence.AdUnitId, AdFailureReason.RequestFailed);
                        break;

                    case InternalAdPlaybackStatus.PlaybackFailed:
                        callbacks.onAdFailed?.Invoke(adSequence.AdUnitId, AdFailureReason.PlaybackFailed);
                        break;

                    case InternalAdPlaybackStatus.Skipped:
                    case InternalAdPlaybackStatus.Stopped:
                    case InternalAdPlaybackStatus.Canceled:
                    case InternalAdPlaybackStatus.Finished:
                    case InternalAdPlaybackStatus.FinishedMuted:
                        callbacks.onAdPlaybackStatusChanged?.Invoke(adSequence,
                            internalAdPlaybackStatus.ToPublicPlaybackStatus());
                        break;
                }
            }
            catch (Exception ex)
            {
                // The same message is logged whichever of the two delegates threw.
                AMDebug.Log($"Caught error while invoking {nameof(callbacks.onAdPlaybackStatusChanged)}: {ex}");
            }
        }

        private void FireAdPaidCallback(IAudioAd audioAd)
        {
            try
            {
                // Bound to playback start rather than ad cycle start. It fires only for a non-null
                // ad whose Ecpm is above zero, so an ad with an Ecpm of 0 plays without a paid
                // callback.
                if (audioAd is { Ecpm: > 0 }) callbacks.onAdPaid?.Invoke(audioAd);
            }
            catch (Exception ex)
            {
                AMDebug.Log($"Caught error while invoking {nameof(callbacks.onAdPaid)}: {ex}");
            }
        }

        private void FireAdPausedCallback(AdSequence adSequence, AdPauseReason pauseReason)
        {
            try
            {
                // Both calls share one try block, so if onAdPaused throws, the Paused status
                // change for this pause is never sent.
                callbacks.onAdPaused?.Invoke(pauseReason);
                callbacks.onAdPlaybackStatusChanged?.Invoke(adSequence, AdPlaybackStatus.Paused);
            }
            catch (Exception ex)
            {
                AMDebug.Log($"Caught error while invoking {nameof(callbacks.onAdPlaybackStatusChanged)}: {ex}");
            }
        }

        private void FireAdResumedCallback(AdSequence adSequence)
        {
            try
            {
                callbacks.onAdPlaybackStatusChanged?.Invoke(adSequence, AdPlaybackStatus.Resumed);
            }
            catch (Exception ex)
            {
                AMDebug.Log($"Caught error while invoking {nameof(callbacks.onAdPlaybackStatusChanged)}: {ex}");
            }
        }

        /// <summary>
        /// Each handler is removed with the same method group it was added with, so the delegates
        /// compare equal and are taken off the event.
        /// </summary>
        public void OnDestroy() {
            if (adController != null) {
                adController.OnAdCycleStarted -= FireAdPlaybackStartedCallback;
                adController.OnAdCycleCompleted -= FireAdPlaybackCompletedCallback;
                adController.OnAdPaused -= FireAdPausedCallback;
                adController.OnAdResumed -= FireAdResumedCallback;
            }

            if (playbackController != null) {
                playbackController.OnAdPlaybackStarted -= FireAdPaidCallback;
            }

            if (clickthroughController != null) {
                clickthroughController.OnClickthroughPerformed -= FireAdClickthroughPerformed;
            }
        }
    }
}
