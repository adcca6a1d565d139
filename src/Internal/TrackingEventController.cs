/*
 * Turns ad lifecycle signals from the request, playback, UI, clickthrough, ad and caching
 * controllers into tracking calls. Every handler except the reset goes through FireTrackingEvent,
 * which removes duplicates for the current ad and then starts a coroutine that sends one web
 * request per tracking URL. URLs come either with the signal itself (cached-ad acknowledgement and
 * attempt-start) or from the current audio ad, looked up by event type. All handlers share the
 * duplicate-tracking state: a list of fired one-shot events and the last repeatable event. That
 * state is cleared when a new ad request starts or an ad finishes its cycle, and subscriptions
 * made in the constructor are removed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Calrora.Internal.Utility;
using JetBrains.Annotations;
using UnityEngine;

namespace Calrora.Internal
{
    /// <summary>
    /// Holds duplicate-tracking state for one ad at a time, so it must receive the same reset
    /// signals as the ad whose events it fires; otherwise one-shot events left from a previous ad
    /// would block the next ad.
    /// </summary>
    internal class TrackingEventController : ITrackingEventController
    {
        private const string AudioIdNotAvailable = "AD_ID_NOT_AVAILABLE";
        /// <summary>
        /// Unity object that hosts the send coroutines, so requests run over several frames instead
        /// of blocking the handler that raised the event.
        /// </summary>
        private readonly MonoBehaviour coroutineExecutor;
        private readonly IWebRequestFactory webRequestFactory;
        private readonly IRequestController requestController;
        private readonly IPlaybackController playbackController;
        private readonly IAdController adController;
        private readonly IUIController uiController;
        private readonly IClickthroughController clickthroughController;
        private readonly ICalroraSettings calroraSettings;
        private readonly IExceptionHandler exceptionHandler;
        private readonly IApplicationUtility applicationUtility;
        private readonly ICoroutineUtility coroutineUtility;
        private readonly IAdCachingController adCachingController;
        /// <summary>
        /// Events whose IsRepeatablePerAd is false that have already been accepted for the current
        /// ad; a second call for any of them is dropped until ResetTrackingEvent clears the list.
        /// </summary>
        private readonly List<TrackingEvent> firedTrackingEvents = new List<TrackingEvent>();
        /// <summary>
        /// These delegates are kept in fields so OnDestroy can remove the same instances; removing
        /// a fresh lambda would not match the one that was added, and nothing would be
        /// unsubscribed.
        /// </summary>
        private System.Action OnAdResumedAction;
        private System.Action<string> OnClickthroughPerformedAction;
        /// <summary>
        /// Last repeatable event accepted; null after a reset, so the first repeatable event for an
        /// ad always passes the consecutive check.
        /// </summary>
        private TrackingEvent? currentRepeatableTrackingEvent = null;

        /// <summary>
        /// Raised once per accepted event, just before its URLs are sent, and only when the device
        /// reports a connection; events dropped as duplicates never raise it.
        /// </summary>
        public event Action<TrackingEvent> OnTrackingEventFired;

        internal TrackingEventController(MonoBehaviour coroutineExecutor,
            IWebRequestFactory webRequestFactory,
            IRequestController requestController,
            IPlaybackController playbackController, IAdController adController, IUIController uiController,
            IClickthroughController clickthroughController, ICalroraSettings calroraSettings,
            IExceptionHandler exceptionHandler, IApplicationUtility applicationUtility, ICoroutineUtility coroutineUtility,
            IAdCachingController adCachingController)
        {
            this.coroutineExecutor = coroutineExecutor;
            this.webRequestFactory = webRequestFactory;
            this.requestController = requestController;
            this.playbackController = playbackController;
            this.uiController = uiController;
            this.clickthroughController = clickthroughController;
            this.calroraSettings = calroraSettings;
            this.exceptionHandler = exceptionHandler;
            this.applicationUtility = applicationUtility;
            this.coroutineUtility = coroutineUtility;
            this.adController = adController;
            this.adCachingController = adCachingController;
            // A new ad request clears the duplicate state so the next ad can fire its one-shot
            // events again.
            requestController.OnAdRequestStarted += ResetTrackingEvent;
            // Registered without a progress value; Impression is queued before Start, so its send
            // coroutine is started first.
            playbackController.RegisterPlaybackCallback(() =>
            {
                FireTrackingEvent(TrackingEvent.Impression);
                FireTrackingEvent(TrackingEvent.Start);
            });
            uiController.OnBannerImageDisplayed += OnBannerImageDisplayed;
            playbackController.OnAdPaused += FireAdPausedTrackingEvent;
            playbackController.OnAdMuted += FireAdMutedTrackingEvent;
            playbackController.OnAdUnmuted += FireAdUnmutedTrackingEvent;
            OnAdResumedAction = () => FireTrackingEvent(TrackingEvent.Resumed);
            OnClickthroughPerformedAction = _ => FireTrackingEvent(TrackingEvent.Clicked);
            playbackController.OnAdResumed += OnAdResumedAction;
            clickthroughController.OnClickthroughPerformed += OnClickthroughPerformedAction;
            // Each quartile callback receives the playback fraction that matches its name: 0.25,
            // 0.5 and 0.75.
            playbackController.RegisterPlaybackCallback(() => FireTrackingEvent(TrackingEvent.FirstQuartile), 0.25f);
            playbackController.RegisterPlaybackCallback(() => FireTrackingEvent(TrackingEvent.Midpoint), 0.5f);
            playbackController.RegisterPlaybackCallback(() => FireTrackingEvent(TrackingEvent.ThirdQuartile), 0.75f);
            // The two cached-ad signals carry their own URL arrays, which FireTrackingEvent uses
            // instead of looking them up on the current ad.
            adController.OnAdInCycleCompleted += OnAdInCycleCompleted;
            adController.OnAttemptStartCachedAd += OnAttemptStartCachedAd;
            adCachingController.OnCachedAdDownloaded += OnCachedAdDownloaded;
        }

        /// <summary>
        /// For audio ads, audio is paused/destroyed, so Pause tracking event is fired
        /// For companion ads, the playback only stops and the ExternalAdPlayer continues to play,
        /// so this tracking event is never fired
        /// </summary>
        private void FireAdPausedTrackingEvent(AdPauseReason adPauseReason)
        {
            // The null checks throw into the catch below, so a destroyed plugin or ad is logged
            // and recorded instead of escaping into the code that raised the pause event.
            try
            {
                if (playbackController == null)
                {
                    throw new NullReferenceException(
                        $"{nameof(playbackController)} is null, which means the CalroraPlugin object has been destroyed.");
                }

                if (playbackController.AudioAd == null)
                {
                    throw new NullReferenceException(
                        $"{nameof(playbackController.AudioAd)} is null, which means the Audio Ad object has been destroyed.");
                }

                // Only these two device-driven reasons can suppress the event; any other reason,
                // or any ad that is not standard, always reaches FireTrackingEvent.
                var expectedPauseBehaviourForDeviceMute = adPauseReason == AdPauseReason.PhoneMuted ||
                                                          adPauseReason == AdPauseReason.PhoneVolumeLowered;
                if (playbackController.AudioAd.IsStandardAd && expectedPauseBehaviourForDeviceMute)
                {
                    // When phone is muted or phone volume is low, on standard ads,
                    // tracking event for pausing should not be fired because ad is not being paused in a normal way
                    // (ad is not paused at all)
                    return;
                }

                FireTrackingEvent(TrackingEvent.Paused);
            }
            catch (Exception e)
            {
                AMDebug.Log($"Failed to send pause tracking event: {e.Message}");
                // Whatever the original exception type, it is recorded as
                // TrackingEventUnexpectedResponseException, so only its message is kept.
                exceptionHandler.RecordException(
                    new TrackingEventUnexpectedResponseException($"Failed to send pause tracking event: {e.Message}"));
            }
        }

        /// <summary>
        /// Uses the same guard and recording pattern as the pause handler, without reason
        /// filtering: every mute signal reaches FireTrackingEvent, which decides whether anything
        /// is sent.
        /// </summary>
        private void FireAdMutedTrackingEvent()
        {
            try
            {
                if (playbackController == null)
                {
                    throw new NullReferenceException(
                        $"{nameof(playbackController)} is null, which means the CalroraPlugin object has been destroyed.");
                }

                if (playbackController.AudioAd == null)
                {
                    throw new NullReferenceException(
                        $"{nameof(playbackController.AudioAd)} is null, which means the Audio Ad object has been destroyed.");
                }

                FireTrackingEvent(TrackingEvent.Muted);
            }
            catch (Exception e)
            {
                AMDebug.Log($"Failed to send mute tracking event: {e.Message}");
                exceptionHandler.RecordException(
                    new TrackingEventUnexpectedResponseException($"Failed to send mute tracking event: {e.Message}"));
            }
        }

        /// <summary>
        /// Mirror of the mute handler for Unmuted; the duplicate rules in FireTrackingEvent decide
        /// whether repeated unmutes are sent.
        /// </summary>
        private void FireAdUnmutedTrackingEvent()
        {
            try
            {
                if (playbackController == null)
                {
                    throw new NullReferenceException(
                        $"{nameof(playbackController)} is null, which means the CalroraPlugin object has been destroyed.");
                }

                if (playbackController.AudioAd == null)
                {
                    throw new NullReferenceException(
                        $"{nameof(playbackController.AudioAd)} is null, which means the Audio Ad object has been destroyed.");
                }

                FireTrackingEvent(TrackingEvent.Unmuted);
            }
            catch (Exception e)
            {
                AMDebug.Log($"Failed to send unmute tracking event: {e.Message}");
                exceptionHandler.RecordException(
                    new TrackingEventUnexpectedResponseException(
                        $"Failed to send unmuteunmute tracking event: {e.Message}"));
            }
        }

        private void OnBannerImageDisplayed(bool isBackupBannerDisplayed)
        {
            if (isBackupBannerDisplayed)
            {
                // Backup banner Ads (non-Calrora as well as Calrora)
                // DON'T fire BannerView Tracking Events,
                // because the backup banner is something that does not belong to Calrora and it's actual Ad is not playing
                return;
            }

            // Only a real companion banner reaches here; its URLs come from the banner's own
            // impression tracking list.
            FireTrackingEvent(TrackingEvent.BannerView);
        }

        private void OnAttemptStartCachedAd(string[] attemptStartedUrls)
        {
            // Because a non-null array is passed in, these URLs are used even when the ad
            // controller has no current audio ad.
            FireTrackingEvent(TrackingEvent.AttemptStart, attemptStartedUrls);
        }

        private void OnCachedAdDownloaded(string[] acknowledgedUrls)
        {
            FireTrackingEvent(TrackingEvent.Acknowledged, acknowledgedUrls);
        }
        
        /// <summary>
        /// Finished and FinishedMuted both map to Finished; any other status fires nothing, but the
        /// state is still reset.
        /// </summary>
        private void OnAdInCycleCompleted(InternalAdPlaybackStatus adPlaybackStatus)
        {
            switch (adPlaybackStatus)
            {
                case InternalAdPlaybackStatus.Finished:
                case InternalAdPlaybackStatus.FinishedMuted:
                    FireTrackingEvent(TrackingEvent.Finished);
                    break;
                case InternalAdPlaybackStatus.Skipped:
                    FireTrackingEvent(TrackingEvent.Skipped);
                    break;
                case InternalAdPlaybackStatus.Stopped:
                    FireTrackingEvent(TrackingEvent.Stopped);
                    break;
                case InternalAdPlaybackStatus.Canceled:
                    FireTrackingEvent(TrackingEvent.Canceled);
                    break;
            }

            // The reset runs after the terminal event has been checked and queued, so that event
            // is still compared against this ad's history before the history is cleared.
            ResetTrackingEvent();
        }

        /// <summary>
        /// Also subscribed to OnAdRequestStarted, so state is cleared both at the start of each
        /// request and at the end of each ad cycle.
        /// </summary>
        private void ResetTrackingEvent()
        {
            firedTrackingEvents.Clear();
            currentRepeatableTrackingEvent = null;
        }

        /// <summary>
        /// Decides synchronously whether the event may fire, records it, then starts the send. A
        /// dropped event never reaches the coroutine or OnTrackingEventFired. A non-null
        /// trackingUrls replaces the per-type lookup.
        /// </summary>
        private void FireTrackingEvent(TrackingEvent trackingEvent, [CanBeNull] string[] trackingUrls = null)
        {
            if (!trackingEvent.IsRepeatablePerAd())
            {
                // Example: if the midpoint callback runs a second time for the same ad, this check
                // logs a warning and returns without sending.
                if (firedTrackingEvents.Contains(trackingEvent))
                {
                    AMDebug.LogWarning($"Can't fire {trackingEvent} tracking event twice.");
                    return;
                }

                // The event is recorded before any send, so it still counts as fired for this ad
                // even when the device is offline and nothing goes out.
                firedTrackingEvents.Add(trackingEvent);
            }
            else
            {
                // Only the immediately previous repeatable event is compared, and one-shot events
                // do not update it. So Paused, FirstQuartile, Paused still counts as two Pauses in
                // a row, and the second is dropped unless Paused is sequentially repeatable.
                if (currentRepeatableTrackingEvent == trackingEvent)
                {
                    if (!trackingEvent.IsRepeatableWithinAdSequentially())
                    {
                        // Don't send consecutively - e.g. Pause is repeatable, but it MUST NOT be fired consecutively more than once.
                        return;
                    }
                }

                // Updated for every accepted repeatable event, so it always holds the last one
                // sent, whether or not that event may repeat in a row.
                currentRepeatableTrackingEvent = trackingEvent;
            }

            // A non-null empty array passed in is used as it is and sends nothing; only null
            // triggers the lookup on the current ad.
            var urls = trackingUrls ?? GetTrackingEventUrlsPerType(trackingEvent);
            // Each event gets its own coroutine, so sends for different events can overlap and
            // complete in any order.
            coroutineUtility.StartSafeCoroutine(coroutineExecutor, DoFireTrackingEvent(trackingEvent, urls));
        }

        /// <summary>
        /// Checks connectivity, raises OnTrackingEventFired, then sends the URLs one after another,
        /// waiting for each response before starting the next.
        /// </summary>
        private IEnumerator DoFireTrackingEvent(TrackingEvent trackingEvent, string[] eventUrls)
        {
            // Connectivity is checked only once, before the first URL; an event skipped here stays
            // marked as fired in FireTrackingEvent's state.
            if (!applicationUtility.Connected)
            {
                AMDebug.LogWarning($"Can't fire tracking event: the internet is not reachable.");
                yield break;
            }

            OnTrackingEventFired?.Invoke(trackingEvent);

            IDeviceIdUtility deviceIdUtility = new DeviceIdUtility(calroraSettings.OnlySendContextualSignals,
                calroraSettings.DoNotSendAnyDeviceIdsForNonConsentedUsers, AdvertisingIdUtility.HasConsent);

            foreach (var url in eventUrls)
            {
                var eventWebRequest = webRequestFactory.CreateEventWebRequest(url, calroraSettings.ApiKey);
                // The coroutine pauses here until the yielded send operation completes, then reads
                // the result.
                yield return eventWebRequest.Send();

                var status = eventWebRequest.GetRequestResult();
                // A failure on one URL does not stop the loop; the remaining URLs are still sent.
                if (status != RequestResult.Success)
                {
                    try
                    {
                        // Most failure kinds make HandleNonSuccessfulResponse throw; the catch
                        // passes the exception to the exception handler instead of ending the
                        // coroutine.
                        HandleNonSuccessfulResponse(status, eventWebRequest);
                    }
                    catch (Exception exception)
                    {
                        eventWebRequest.Dispose();
                        exceptionHandler.RecordException(exception);
                    }
                }

                eventWebRequest.Dispose();
            }
        }

        /// <summary>
        /// Maps a non-success result to a log line and, for every listed case except
        /// IncorrectApiKey, a typed exception. The API key case only logs an error and returns
        /// normally, so nothing is recorded for it.
        /// </summary>
        private void HandleNonSuccessfulResponse(RequestResult status, IWebRequest eventWebRequest)
        {
            switch (status)
            {
                case RequestResult.IncorrectApiKey:
                    AMDebug.LogError(
                        "Tracking event failed: authentication error, please check that you have added your asset to the dashboard and your API key is correct.");
                    break;
                case RequestResult.Timeout:
                    AMDebug.Log("Tracking event failed: " + eventWebRequest.GetTimeoutErrorString());
                    throw(new TrackingEventTimeoutException("Tracking event failed: " + eventWebRequest.GetTimeoutErrorString()));
                case RequestResult.InvalidBody:
                    AMDebug.Log("Tracking event failed: Invalid body.");
                    throw(new TrackingEventInvalidBodyException());
                case RequestResult.Failed:
                    AMDebug.Log("Tracking event failed.");
                    throw(new TrackingEventInternalException("Tracking event failed: " + eventWebRequest.GetRequestErrorString()));
                case RequestResult.NotFound:
                    AMDebug.Log("Tracking event failed: Not found.");
                    throw (new TrackingEventNotFoundException());
                // Any result not listed above ends here, with the response code and error text put
                // into the exception message.
                default:
                    AMDebug.Log("Tracking event failed: error.");
                    throw(new TrackingEventUnexpectedResponseException(
                        "Tracking event failed: Response code: " + eventWebRequest.GetRequestResponseCode() +
                        " Error: " + eventWebRequest.GetRequestErrorString()));
            }
        }

        /// <summary>
        /// Reads the ad the ad controller holds at the moment the event is accepted. With no
        /// current ad, every event type gets an empty array, so nothing is sent.
        /// </summary>
        private string[] GetTrackingEventUrlsPerType(TrackingEvent trackingEventType)
        {
            if (adController.CurrentAudioAd == null)
            {
                return Array.Empty<string>();
            }

            switch (trackingEventType)
            {
                case TrackingEvent.Impression:
                    return adController.CurrentAudioAd.TrackingEvents.Impression;
                case TrackingEvent.Start:
                    return adController.CurrentAudioAd.TrackingEvents.Start;
                case TrackingEvent.FirstQuartile:
                    return adController.CurrentAudioAd.TrackingEvents.FirstQuartile;
                case TrackingEvent.Midpoint:
                    return adController.CurrentAudioAd.TrackingEvents.Midpoint;
                case TrackingEvent.ThirdQuartile:
                    return adController.CurrentAudioAd.TrackingEvents.ThirdQuartile;
                // Event names do not always match the ad's field names: Finished reads Complete,
                // Paused reads Pause and Canceled reads Cancel.
                case TrackingEvent.Finished:
                    return adController.CurrentAudioAd.TrackingEvents.Complete;
                case TrackingEvent.Paused:
                    return adController.CurrentAudioAd.TrackingEvents.Pause;
                case TrackingEvent.Resumed:
                    return adController.CurrentAudioAd.TrackingEvents.Resume;
                case TrackingEvent.Canceled:
                    return adController.CurrentAudioAd.TrackingEvents.Cancel;
                case TrackingEvent.Skipped:
                    return adController.CurrentAudioAd.TrackingEvents.Skip;
                case TrackingEvent.Stopped:
                    return adController.CurrentAudioAd.TrackingEvents.Stop;
                case TrackingEvent.Clicked:
                    // Clicked and BannerView use the companion banner's own tracking URLs, not the
                    // audio ad's. They are empty when the ad has no companion banner or its banner
                    // has none.
                    return adController.CurrentAudioAd.CompanionBanner != null
                        ? adController.CurrentAudioAd.CompanionBanner.AdCompanionBannerDto?.tracking_events?.click ?? new string[] { }
                        : new string[] { };
                case TrackingEvent.BannerView:
                    return adController.CurrentAudioAd.CompanionBanner != null
                        ? adController.CurrentAudioAd.CompanionBanner.AdCompanionBannerDto?.tracking_events?.impression ?? new string[] { }
                        : new string[] { };
                case TrackingEvent.Acknowledged:
                    return adController.CurrentAudioAd.TrackingEvents.Acknowledged;
                case TrackingEvent.AttemptStart:
                    return adController.CurrentAudioAd.TrackingEvents.AttemptStart;
                case TrackingEvent.Muted:
                    return adController.CurrentAudioAd.TrackingEvents.Mute;
                case TrackingEvent.Unmuted:
                    return adController.CurrentAudioAd.TrackingEvents.Unmute;
            }

            return null;
        }

        /// <summary>
        /// Removes the handlers added in the constructor, checking each controller for null before
        /// touching its events.
        /// </summary>
        public void OnDestroy()
        {
            if (playbackController != null)
            {
                playbackController.OnAdResumed -= this.OnAdResumedAction;
                adController.OnAdInCycleCompleted -= OnAdInCycleCompleted;
                playbackController.OnAdPaused -= FireAdPausedTrackingEvent;
                playbackController.OnAdMuted -= FireAdMutedTrackingEvent;
                playbackController.OnAdUnmuted -= FireAdUnmutedTrackingEvent;
            }

            if (requestController != null)
            {
                requestController.OnAdRequestStarted -= ResetTrackingEvent;
            }

            if (uiController != null)
            {
                uiController.OnBannerImageDisplayed -= OnBannerImageDisplayed;
            }

            if (clickthroughController != null)
            {
                this.clickthroughController.OnClickthroughPerformed -= OnClickthroughPerformedAction;
            }

            if (adCachingController != null)
            {
                adCachingController.OnCachedAdDownloaded -= OnCachedAdDownloaded;
            }

            if (adController != null)
            {
                adController.OnAdInCycleCompleted -= OnAdInCycleCompleted;
                adController.OnAttemptStartCachedAd -= OnAttemptStartCachedAd;
            }
        }
    }
}
