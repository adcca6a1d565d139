/*
 * Drives an Open Measurement session for each ad cycle through the native plugin and forwards
 * tracking events to it. The constructor starts the SDK and subscribes to ad start and completion,
 * tracking events, and the web view impression signal. When an ad cycle starts, a non-HTML_DISPLAY
 * ad with verification nodes starts measurement at once, while an HTML_DISPLAY ad waits for the
 * web view impression. Tracking events that arrive before a session is active are queued and
 * replayed once StartMeasurement succeeds. Ad completion stops the session, forgets the ad and
 * drops anything still queued.
 */
using System;
using Calrora.Internal.Dtos;
using Calrora.Internal.Utility;

namespace Calrora.Internal
{
    internal class OpenMeasurementController : IOpenMeasurementController
    {
        private readonly ITrackingEventController trackingEventController;
        private readonly ISessionRepository sessionRepository;
        private readonly IExceptionHandler exceptionHandler;
        private readonly IOsPlugin osPlugin;
        /// <summary>
        /// Stays false in the editor and whenever the SDK start returns false or throws, which
        /// makes the start, record and stop paths return early.
        /// </summary>
        private readonly bool sdkStarted;

        /// <summary>
        /// True only between a successful osPlugin.StartMeasurement and the next stop or ad start;
        /// it decides whether an event is recorded at once or queued.
        /// </summary>
        private bool measurementSessionActive;
        private IInternalAudioAd audioAd;
        /// <summary>
        /// Created only after the SDK starts, so it is null in the editor and after a failed start;
        /// every use goes through ?. for that reason.
        /// </summary>
        private readonly OpenMeasurementQueue openMeasurementQueue;

        /// <summary>
        /// Creates a new instance of the OpenMeasurementController.
        /// </summary>
        /// <param name="adController">Ad controller to listen for ad start and stop events.</param>
        /// <param name="trackingEventController">Tracking event controller to listen for tracking events.</param>
        /// <param name="exceptionHandler">Module which handles exceptions.</param>
        /// <param name="sessionRepository">Repository which persists session data.</param>
        /// <param name="osPlugin">Plugin which communicates with native code.</param>
        /// <param name="osPluginController">Controller which handles OS plugin interactions.</param>
        /// <param name="applicationUtility">Provides information about the app.</param>
        internal OpenMeasurementController(
            IAdController adController,
            ITrackingEventController trackingEventController,
            IExceptionHandler exceptionHandler,
            ISessionRepository sessionRepository,
            IOsPlugin osPlugin, 
            IOsPluginController osPluginController, 
            IApplicationUtility applicationUtility)
        {
            this.exceptionHandler = exceptionHandler;
            this.sessionRepository = sessionRepository;
            this.osPlugin = osPlugin;
            trackingEventController.OnTrackingEventFired += OnTrackingEventFired;
            
            adController.OnAdInCycleStarted += OnAdInCycleStarted;
            adController.OnAdInCycleCompleted += OnAdInCycleCompleted;
            osPluginController.OnWebViewImpressionRecorded += OnWebViewAdFinishLoaded;

            try
            {
                if (applicationUtility.IsEditor) return;

                sdkStarted = osPlugin.StartOpenMeasurementSDK();
                if (!sdkStarted)
                {
                    AMDebug.LogWarning("Failed to start Calrora Open Measurement due to an error.");
                    this.exceptionHandler.RecordException(
                        new OpenMeasurementInitialisationException());
                    return;
                }

                // Built only when the start call returned true; an exception from the plugin lands
                // in the catch below, where it is recorded rather than rethrown, so construction
                // still completes.
                openMeasurementQueue = new OpenMeasurementQueue();
            }
            catch (Exception e)
            {
                AMDebug.LogWarning("Failed to start Calrora Open Measurement due to an error.");
                this.exceptionHandler.RecordException(
                    new OpenMeasurementInitialisationException(
                        $"Failed to start Calrora Open Measurement due to an error: {e.Message}"));
            }
        }

        /// <summary>
        /// Called when the Calrora plugin is destroyed.
        /// Forcibly calls StopMeasurement in case the ad did not complete.
        /// </summary>
        public void OnDestroy()
        {
            StopMeasurement();
        }

        private void OnAdInCycleStarted(IInternalAudioAd audioAd)
        {
            // Reset without calling the plugin, so events for the new ad are queued until its own
            // measurement starts.
            measurementSessionActive = false;
            this.audioAd = audioAd;

            if (!sdkStarted) return;

            // HTML_DISPLAY ads start measurement later, from OnWebViewAdFinishLoaded, once the web
            // view reports its impression.
            if (this.audioAd.VerificationType == VerificationType.HTML_DISPLAY) return;
            // Only start measurement if this audio ad has verification nodes
            if (audioAd.VerificationNodes == null || audioAd.VerificationNodes.Count == 0)
                return;

            StartMeasurement();
        }

        private void StartMeasurement()
        {
            // Divided by 1000 before it is passed to the plugin, so a SkipDelay of 5000 becomes
            // 5.0f.
            float skipOffset = audioAd.Features.SkipDelay / 1000.0f;
            int omImpressionDelay = sessionRepository.GetOmImpressionDelay();

            try
            {
                osPlugin.StartMeasurement(audioAd, skipOffset, omImpressionDelay); 
                // Set only after the plugin call returns; if that call throws, the flag stays
                // false and queued events are not replayed.
                measurementSessionActive = true;

                // Replays the events that arrived while no session was active, now that the
                // session is active.
                openMeasurementQueue?.ExecuteAll();
            }
            catch (Exception e)
            {
                AMDebug.LogWarning("Failed to start Calrora Open Measurement measuring due to an error.");
                exceptionHandler.RecordException(new OpenMeasurementStartException(
                    $"Failed to start Calrora Open Measurement measuring due to an error: {e.Message}"));
            }
        }

        private void OnWebViewAdFinishLoaded()
        {
            // A null audioAd compares unequal to HTML_DISPLAY, so this also returns when no ad is
            // in its cycle.
            if (!sdkStarted || !(audioAd?.VerificationType == VerificationType.HTML_DISPLAY)) return;
            StartMeasurement();
        }

        private void OnTrackingEventFired(TrackingEvent trackingEvent)
        {
            if (audioAd == null)
                return;

            // VAST ads use the event set from SupportedByOpenMeasurement; any other verification
            // type, HTML_DISPLAY included, uses the web view set.
            var supported = audioAd.VerificationType == VerificationType.VAST
                ? trackingEvent.SupportedByOpenMeasurement()
                : trackingEvent.SupportedByOpenMeasurementWebViewAd();

            if (!sdkStarted || !supported)
                return;

            try
            {
                // A false result from RecordEvent is reported here; an exception thrown on the
                // direct path reaches the outer catch instead.
                void RecordOpenMeasurementEvent()
                {
                    var recordEventSuccess = osPlugin.RecordEvent(trackingEvent);
                    if (!recordEventSuccess)
                    {
                        AMDebug.LogWarning(
                            $"Failed to record Calrora Open Measurement event {trackingEvent} due to an error.");
                        exceptionHandler.RecordException(new OpenMeasurementRecordException(
                            $"Failed to record Calrora Open Measurement event {trackingEvent} due to an error."));
                    }
                }

                if (measurementSessionActive)
                    RecordOpenMeasurementEvent();
                else
                    openMeasurementQueue?.EnqueueTask(finish =>
                    {
                        RecordOpenMeasurementEvent();
                        finish();
                    });
            }
            catch (Exception e)
            {
                AMDebug.LogWarning(
                    $"Failed to record Calrora Open Measurement event {trackingEvent} due to an error.");
                exceptionHandler.RecordException(new OpenMeasurementRecordException(
                    $"Failed to record Calrora Open Measurement event {trackingEvent} due to an error: {e.Message}"));
            }
        }

        private void OnAdInCycleCompleted(InternalAdPlaybackStatus adPlaybackStatus)
        {
            // Stop before clearing audioAd, because StopMeasurement returns early once audioAd is
            // null. Events still deferred belong to this ad, so none is replayed for the next.
            StopMeasurement();
            audioAd = null;
            openMeasurementQueue?.Clear();
        }

        private void StopMeasurement()
        {
            // Only an active session for a current ad is stopped, so a call after ad completion,
            // as from OnDestroy, does nothing.
            if (!sdkStarted || !measurementSessionActive || audioAd == null)
                return;

            try
            {
                osPlugin.StopMeasurement();
                // If the stop call throws, the flag stays true until the next OnAdInCycleStarted
                // resets it.
                measurementSessionActive = false;
            }
            catch (Exception e)
            {
                AMDebug.LogWarning("Failed to stop Calrora Open Measurement measuring due to an error.");
                exceptionHandler.RecordException(
                    new OpenMeasurementStopException(
                        $"Failed to stop Calrora Open Measurement measuring due to an error: {e.Message}"));
            }
        }
    }
}
