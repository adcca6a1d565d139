/*
 * Turns native plugin signals about volume, silent mode, headphones, audio interruptions, app
 * focus and web view actions into pause reasons, playback calls and events of its own. Volume,
 * silent mode, interruption, headphone and impression callbacks are moved to the main thread
 * through runtimeThreadDispatcher, while the other web view callbacks are forwarded on the thread
 * they arrive on. AdUpdated sets the shared volume threshold and whether audibility is ignored.
 * UpdateDeviceVolumeConditions and SilentModeChanged then add or remove the PhoneVolumeLowered and
 * PhoneMuted reasons against that threshold. Backgrounding adds the AppInBackground reason, which
 * suspends volume checks until the app returns.
 */
using System;
using Calrora.Internal.Utility;
using UnityEngine;

namespace Calrora.Internal
{
    internal class OsPluginController : IOsPluginController
    {
        /// <summary>
        /// Used by the Util.cs to determine audibility of Placement where
        /// volume threshold is specified in the placement.
        /// </summary>
        internal static float? VolumeThresholdForSelectedPlacement { get; private set; }
        /// <summary>
        /// Each of these events is raised by a matching Handle method that catches and logs
        /// anything a subscriber throws, so a failing subscriber does not propagate back into the
        /// plugin callback.
        /// </summary>
        public event Action OnWebViewClickthroughPerformed;
        public event Action OnWebViewImpressionRecorded;
        public event Action OnWebViewReportAdPerformed;
        public event Action OnWebViewSkipAdPerformed;
        public event Action OnWebViewMuteAdPerformed;
        public event Action OnWebViewUnmuteAdPerformed;
        public event Action OnWebViewFailureRecorded;

        /// <summary>
        /// Audio Events
        /// </summary>
        private float volume = 1.0f;
        /// <summary>
        /// Refreshed from the plugin whenever silent mode or the headphone state is checked.
        /// </summary>
        private bool isSilentModeEnabled;
        private bool areHeadphonesConnected;
        private bool deviceAudibleForSelectedPlacement = true;
        /// <summary>
        /// Records which side of the threshold the volume was last seen on, so PhoneVolumeLowered
        /// is added once when the volume drops below it and removed once when the volume climbs
        /// back.
        /// </summary>
        private bool volumeBelowPlayingAdThreshold;
        private bool volumeBelowSelectedPlacementThreshold;

        // If app is in background we do not want to trigger audio interrupt
        private bool isApplicationInBackground = false;
        
        /// <summary>
        /// Copied from the ad's IsMuteable; while true, UpdateDeviceVolumeConditions and
        /// SilentModeChanged add no audibility reasons and clear the ones they own.
        /// </summary>
        private bool ignoreAudibility = false;

        private readonly IPauseController pauseController;
        private readonly IPlaybackController playbackController;
        private readonly IOsPlugin osPlugin;
        private readonly ICalroraSettings calroraSettings;
        private readonly IRuntimeThreadDispatcher runtimeThreadDispatcher;
        private readonly IApplicationUtility applicationUtility;
        private readonly ISessionRepository sessionRepository;

        internal OsPluginController(
            IPauseController pauseController,
            IPlaybackController playbackController,
            IOsPlugin osPlugin,
            ICalroraSettings calroraSettings, 
            IApplicationUtility applicationUtility,
            IRuntimeThreadDispatcher runtimeThreadDispatcher,
            ISessionRepository sessionRepository)
        {
            this.pauseController = pauseController;
            this.playbackController = playbackController;
            this.osPlugin = osPlugin;
            this.calroraSettings = calroraSettings;
            this.runtimeThreadDispatcher = runtimeThreadDispatcher;
            this.applicationUtility = applicationUtility;
            this.sessionRepository = sessionRepository;

            // Evaluated before subscribing so the starting device state is applied; with no
            // threshold set yet the volume check returns early, and silent mode adds no reason
            // because a null threshold fails the > 0 test.
            UpdateDeviceVolumeConditions();
            SilentModeChanged();

            this.osPlugin.OnVolumeChanged += UpdateDeviceVolumeConditionsOnMainThread;
            this.osPlugin.OnSilentModeChanged += SilentModeChangedOnMainThread;
            this.osPlugin.OnAudioInterruptionBegan += HandleAudioSessionInterruptionOnMainThread;
            this.osPlugin.OnHeadphonesStateChanged += HandleHeadphonesStateChangedOnMainThread;
            // Among the web view events only the impression is routed through the dispatcher; the
            // handlers subscribed below are invoked directly.
            this.osPlugin.OnWebViewImpressionRecorded += HandleWebViewImpressionRecordedOnMainThread;
            this.osPlugin.OnWebViewClickthroughPerformed += HandleWebViewClickthrough;
            this.osPlugin.OnWebViewReportAdPressed += HandleWebViewReportAdButton;
            this.osPlugin.OnWebViewSkipAdPressed += HandleWebViewSkipAdPressed;
            this.osPlugin.OnWebViewMuteAdPressed += HandleWebViewMuteAdPressed;
            this.osPlugin.OnWebViewUnmuteAdPressed += HandleWebViewUnmuteAdPressed;
            this.osPlugin.OnWebViewFailureRecorded += HandleWebViewFailure;
        }

        public void AdUpdated(IInternalAudioAd ad)
        {
            if (ad != null)
            {
                // Stored in a static property, so it is shared with every reader and is not reset
                // by OnDestroy; only the next AdUpdated call replaces it.
                VolumeThresholdForSelectedPlacement = ad.Features.PlaybackVolumeThreshold;
                ignoreAudibility = ad.IsMuteable;
            }
            else
            {
                // A null ad clears the threshold, which turns off the volume check and silent-mode
                // pausing until the next ad arrives.
                VolumeThresholdForSelectedPlacement = null;
                ignoreAudibility = false;
            }

            // Re-evaluated at once so a new threshold or mute setting takes effect without waiting
            // for a volume change.
            UpdateDeviceVolumeConditions();
        }

        public void OnApplicationPause(bool pauseStatus)
        {
            OnAppFocusChanged(pauseStatus);
        }

        public void OnApplicationFocus(bool hasFocus)
        {
            // Losing focus counts as backgrounding; when both the pause and focus callbacks fire,
            // AddPauseReason and RemovePauseReason ignore the repeat, so a single AppInBackground
            // reason results.
            OnAppFocusChanged(!hasFocus);
        }

        private void OnAppFocusChanged(bool appInBackground)
        {
            try
            {
                // In the editor nothing below runs, the pause reason included, so backgrounding
                // there never pauses an ad.
                if (applicationUtility.IsEditor) return;
                // These checks throw into the catch below, so a call after teardown becomes a log
                // entry instead of an exception that reaches the caller.
                if (pauseController == null)
                    throw new NullReferenceException(
                        "pauseController is null, which means the CalroraPlugin object has been destroyed.");

                if (osPlugin == null)
                    throw new NullReferenceException(
                        "osPlugin is null, which means the CalroraPlugin object has been destroyed.");

                if (playbackController == null)
                    throw new NullReferenceException(
                        "playbackController is null, which means the CalroraPlugin has been destroyed.");

                // Set before the plugin calls so HandleAudioSessionInterruption and
                // HandleHeadphonesStateChanged see the new state even if a later step throws.
                isApplicationInBackground = appInBackground;
                
                // Update audio category to match setting that game set.
                osPlugin.UpdateAudioCategory(calroraSettings.MuteOtherAudioSources);

                if (appInBackground)
                {
                    // While this reason is present, UpdateDeviceVolumeConditions returns early, so
                    // volume changes cannot pause or resume the ad in the background.
                    pauseController.AddPauseReason(AdPauseReason.AppInBackground);

                    if (playbackController.AdHasBegunPlaying &&
                        (!calroraSettings.MuteOtherAudioSources || Application.platform != RuntimePlatform.Android))
                        // On Android, if MuteOtherAudioSources == true (enabled) we shouldn't set Audio Focus here,
                        // otherwise game's music will start playing unexpectedly.
                        // We won't get restart request from Calrora ad if the game audio is muted when the ad starts.
                        // We need to handle this edge case so that other audio sources aren't played unexpectedly.
                        osPlugin.SetAudioFocus(false);
                }
                else
                {
                    // Removed before UpdateDeviceVolumeConditions runs below, since that method
                    // returns at once while AppInBackground is still present.
                    pauseController.RemovePauseReason(AdPauseReason.AppInBackground);

                    if (playbackController.AdHasBegunPlaying &&
                        (!calroraSettings.MuteOtherAudioSources || Application.platform != RuntimePlatform.Android))
                        // On Android, if MuteOtherAudioSources == true (enabled) we shouldn't set Audio Focus here,
                        // otherwise game's music will start playing unexpectedly.
                        // We won't get restart request from Calrora ad if the game audio is muted when the ad starts.
                        // We need to handle this edge case so that other audio sources aren't played unexpectedly.
                        osPlugin.SetAudioFocus(true);

                    /*
                     * UpdateDeviceVolumeConditions() updates pausing or resuming due to low volume when the app
                     * is backgrounded. Here, we must update device volume conditions when the app is resumed
                     * from the background because we stop listening for volume changes when the app is backgrounded.
                     */
                    UpdateDeviceVolumeConditions();
                }
            }
            catch (Exception e)
            {
                AMDebug.Log($"Failed to handle app focus change: {e.Message}");
            }
        }

        public void UpdateDeviceVolumeConditions()
        {
            try
            {
                if (pauseController == null)
                    throw new NullReferenceException(
                        "pauseController is null, which means the CalroraPlugin object has been destroyed.");

                // With no threshold there is nothing to compare against, so neither volume reason
                // changes and SilentModeChanged is not reached from here.
                if (pauseController.HasPauseReason(AdPauseReason.AppInBackground) ||
                    !VolumeThresholdForSelectedPlacement.HasValue) return;

                // For a muteable ad both audibility reasons are cleared and the flag is reset, so
                // a later non-muteable ad starts from a clean state.
                if (ignoreAudibility)
                {
                    pauseController?.RemovePauseReason(AdPauseReason.PhoneVolumeLowered);
                    volumeBelowPlayingAdThreshold = false;
                    pauseController?.RemovePauseReason(AdPauseReason.PhoneMuted);
                    return;
                }

                // The volume is read only after both early returns, so the plugin is not queried
                // in the background or without a threshold.
                volume = osPlugin.GetSystemAudioVolume();
                
                // With a threshold of 0.3, a volume of 0.2 adds PhoneVolumeLowered and sets the
                // flag; 0.25 then matches neither branch; a volume of 0.3 or more removes the
                // reason and clears the flag.
                if (volume < VolumeThresholdForSelectedPlacement &&
                    VolumeThresholdForSelectedPlacement.HasValue &&
                    !volumeBelowPlayingAdThreshold)
                {
                    pauseController?.AddPauseReason(AdPauseReason.PhoneVolumeLowered);
                    volumeBelowPlayingAdThreshold = true;
                }
                else if (volume >= VolumeThresholdForSelectedPlacement && 
                         VolumeThresholdForSelectedPlacement.HasValue &&
                         volumeBelowPlayingAdThreshold)
                {
                    pauseController?.RemovePauseReason(AdPauseReason.PhoneVolumeLowered);
                    volumeBelowPlayingAdThreshold = false;
                }

                // Silent mode is rechecked after every volume evaluation because PhoneMuted
                // depends on the same threshold.
                SilentModeChanged();
            }
            catch (Exception e)
            {
                AMDebug.Log($"Failed to handle volume change: {e.Message}");
            }
        }

        private void SilentModeChanged()
        {
            try
            {
                if (pauseController == null)
                    throw new NullReferenceException(
                        $"pauseController is null, which means the CalroraPlugin object has been destroyed.");

                if (ignoreAudibility)
                {
                    pauseController?.RemovePauseReason(AdPauseReason.PhoneMuted);
                    return;
                }

                // With headphones connected PhoneMuted is left unchanged here;
                // HandleHeadphonesStateChanged is what removes it when headphones connect.
                if (osPlugin.HeadphonesAreConnected()) return; // If the headphones are connected, there is nothing further for us to do
                isSilentModeEnabled = osPlugin.SilentModeIsActivated();

                // Headphones disconnected, add a pause reason if the placement's volume threshold is above zero
                if (isSilentModeEnabled)
                {
                    // A null or zero threshold fails the lifted > 0 comparison, so silent mode
                    // pauses only placements that require some volume.
                    if (!osPlugin.HeadphonesAreConnected() && 
                        VolumeThresholdForSelectedPlacement > 0)
                        pauseController?.AddPauseReason(AdPauseReason.PhoneMuted);
                }
                else
                {
                    pauseController?.RemovePauseReason(AdPauseReason.PhoneMuted);
                }
            }
            catch (Exception e)
            {
                AMDebug.Log($"Failed to handle silent mode change: {e.Message}");
            }
        }

        private void HandleWebViewClickthrough()
        {
            try
            {
                OnWebViewClickthroughPerformed?.Invoke();
            }
            catch (Exception e)
            {
                AMDebug.Log($"Failed to initiate web view clickthrough: {e.Message}");
            }
        }

        private void HandleWebViewImpressionRecorded()
        {
            try
            {
                // Raised on the main thread through the dispatcher; OpenMeasurementController
                // listens to this event to start measurement for HTML_DISPLAY ads.
                OnWebViewImpressionRecorded?.Invoke();
            }
            catch (Exception e)
            {
                AMDebug.Log($"Failed to record a web view impression event: {e.Message}");
            }
        }

        private void HandleWebViewImpressionRecordedOnMainThread()
        {
            runtimeThreadDispatcher.ExecuteOnMainThread(HandleWebViewImpressionRecorded);
        }

        private void HandleWebViewReportAdButton()
        {
            try
            {
                OnWebViewReportAdPerformed?.Invoke();
            }
            catch (Exception e)
            {
                AMDebug.Log($"Failed to report web view ad: {e.Message}");
            }
        }

        private void HandleWebViewSkipAdPressed()
        {
            try
            {
                OnWebViewSkipAdPerformed?.Invoke();
            }
            catch (Exception e)
            {
                AMDebug.Log($"Failed to skip web view ad: {e.Message}");
            }
        }

        private void HandleWebViewMuteAdPressed()
        {
            try
            {
                OnWebViewMuteAdPerformed?.Invoke();
            }
            catch (Exception e)
            {
                AMDebug.Log($"Failed to mute web view ad: {e.Message}");
            }
        }

        private void HandleWebViewUnmuteAdPressed()
        {
            try
            {
                OnWebViewUnmuteAdPerformed?.Invoke();
            }
            catch (Exception e)
            {
                AMDebug.Log($"Failed to unmute web view ad: {e.Message}");
            }
        }

        private void HandleWebViewFailure()
        {
            try
            {
                OnWebViewFailureRecorded?.Invoke();
            }
            catch (Exception e)
            {
                AMDebug.Log($"Failed to record web view failure: {e.Message}");
            }
        }

        public void HandleAudioSessionInterruption()
        {
            try
            {
                // Ignored while the app is in the background. Otherwise an ad already playing is
                // stopped, one loaded but not yet begun is cancelled, and with no ad this does
                // nothing.
                if (isApplicationInBackground)
                {
                    return;
                }

                if (playbackController.AdHasBegunPlaying)
                {
                    AMDebug.Log("Stopping ad due to audio interruption.");
                    playbackController.StopAd();
                }
                else if (playbackController.AudioAd != null)
                {
                    AMDebug.Log("Cancelling ad due to audio interruption.");
                    playbackController.CancelAd();
                }
            }
            catch (Exception e)
            {
                AMDebug.Log($"Failed to handle audio interruption: {e.Message}");
            }
        }

        public void HandleHeadphonesStateChanged()
        {
            try
            {
                if (pauseController == null)
                    throw new NullReferenceException(
                        "pauseController is null, which means the CalroraPlugin object has been destroyed.");

                // Both readings are refreshed here; unlike SilentModeChanged, this path also
                // removes PhoneMuted when headphones are connected.
                areHeadphonesConnected = osPlugin.HeadphonesAreConnected();
                isSilentModeEnabled = osPlugin.SilentModeIsActivated();

                if (!areHeadphonesConnected && isSilentModeEnabled)
                {
                    // A backgrounded app does not gain PhoneMuted here, and a null or zero
                    // threshold never adds it.
                    if (!isApplicationInBackground && VolumeThresholdForSelectedPlacement > 0)
                        pauseController?.AddPauseReason(AdPauseReason.PhoneMuted);
                }
                else
                {
                    pauseController?.RemovePauseReason(AdPauseReason.PhoneMuted);
                }
            }
            catch (Exception e)
            {
                AMDebug.Log($"Failed to handle headphones state change: {e.Message}");
            }
        }

        public void OnDestroy()
        {
            // Each handler is removed with the same method group it was added with, so the plugin
            // stops calling into this instance; the static threshold is left as it is.
            osPlugin.OnVolumeChanged -= UpdateDeviceVolumeConditionsOnMainThread;
            osPlugin.OnSilentModeChanged -= SilentModeChangedOnMainThread;
            osPlugin.OnAudioInterruptionBegan -= HandleAudioSessionInterruptionOnMainThread;
            osPlugin.OnHeadphonesStateChanged -= HandleHeadphonesStateChangedOnMainThread;
            osPlugin.OnWebViewImpressionRecorded -= HandleWebViewImpressionRecordedOnMainThread;
            osPlugin.OnWebViewClickthroughPerformed -= HandleWebViewClickthrough;
            osPlugin.OnWebViewReportAdPressed -= HandleWebViewReportAdButton;
            osPlugin.OnWebViewSkipAdPressed -= HandleWebViewSkipAdPressed;
            osPlugin.OnWebViewMuteAdPressed -= HandleWebViewMuteAdPressed;
            osPlugin.OnWebViewUnmuteAdPressed -= HandleWebViewUnmuteAdPressed;
            osPlugin.OnWebViewFailureRecorded -= HandleWebViewFailure;
        }

        /// OS plugins events are dispatched on native threads so we need to make sure that we call
        /// any API calls on the main thread.

        private void UpdateDeviceVolumeConditionsOnMainThread()
        {
            runtimeThreadDispatcher.ExecuteOnMainThread(UpdateDeviceVolumeConditions);
        }

        private void SilentModeChangedOnMainThread()
        {
            runtimeThreadDispatcher.ExecuteOnMainThread(SilentModeChanged);
        }

        /// <summary>
        /// Interruptions are handled on the main thread, where playbackController's StopAd and
        /// CancelAd run.
        /// </summary>
        private void HandleAudioSessionInterruptionOnMainThread()
        {
            runtimeThreadDispatcher.ExecuteOnMainThread(HandleAudioSessionInterruption);
        }

        private void HandleHeadphonesStateChangedOnMainThread()
        {
            runtimeThreadDispatcher.ExecuteOnMainThread(HandleHeadphonesStateChanged);
        }
    }
}
