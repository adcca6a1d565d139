/*
 * Drives the ad UI: companion banners, web view banners drawn by the OS plugin, and the unmute
 * prompt. It reacts to events from the playback, pause, ad, GIF and OS plugin controllers, all
 * subscribed in the constructor. When playback starts, it picks a banner slot by size, then either
 * shows a texture there or asks the plugin to overlay a web view at that slot's screen rectangle,
 * and starts the countdown and progress animation. Presses on banners, the web view or the prompt
 * are routed back to the playback and clickthrough controllers. At the end of each ad cycle it
 * detaches banner handlers, drops the target banner and hides everything; targetBanner and
 * currentlyDisplayedMediaType are shared by all these handlers.
 */
using System;
using Calrora.Internal.Dtos;
using Calrora.Internal.UI;
using Calrora.Internal.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Calrora.Internal
{
    internal class UIController : IUIController
    {
        /// <summary>
        /// Placeholder in the report URL template. OnReportAdButtonPressed replaces it with the
        /// playing ad's id.
        /// </summary>
        private const string AdIdFormatKey = "{{AD_ID}}";
        /// <summary>
        /// Lower bound for the system volume set by the prompt's turn-up-volume button.
        /// </summary>
        private const float MinimumVolumeLevelToRaiseTo = 0.1f;
        
        private readonly IPlaybackController playbackController;
        private readonly IPauseController pauseController;
        private readonly IClickthroughController clickthroughController;
        private readonly IOsPlugin osPlugin;
        private readonly UiElements uiElements;
        private readonly IExceptionHandler exceptionHandler;
        private readonly IGifHandler gifHandler;
        private readonly IAdController adController;
        private readonly IOsPluginController osPluginController;
        private readonly ISessionRepository sessionRepository;

        /// <summary>
        /// Slot chosen by the latest ShowBanner call. It is null between ad cycles and is used by
        /// the button, GIF and web view fallback handlers.
        /// </summary>
        private Banner targetBanner;
        /// <summary>
        /// A value of WebView here decides whether the skip, mute, unmute and hide calls also go to
        /// the plugin overlay.
        /// </summary>
        private MediaType currentlyDisplayedMediaType = MediaType.None;
        /// <summary>
        /// Media type of the previous banner in the current cycle, used to hide an old web view
        /// before a texture banner is shown. It is cleared at cycle end.
        /// </summary>
        private MediaType? lastDisplayedAdType = null;
        /// <summary>
        /// Passed along with OnBannerImageDisplayed to tell listeners whether a backup banner is
        /// showing.
        /// </summary>
        private bool backupBannerDisplayed = false;
        
        /// <summary>
        /// Cached on the first web view placement so that later placements skip the parent search.
        /// </summary>
        private CanvasScaler canvasScalerReference;
        
        /// <summary>
        /// Raised when a texture banner is shown or a web view impression is recorded; the argument
        /// is the backup banner flag.
        /// </summary>
        public event Action<bool> OnBannerImageDisplayed;
        
        private readonly IBannerAnimationService animator;

        internal UIController(IAdController adController, IPlaybackController playbackController,
            IPauseController pauseController,
            IClickthroughController clickthroughController, IOsPlugin osPlugin, UiElements uiElements,
            IExceptionHandler exceptionHandler, IGifHandler gifHandler, ISessionRepository sessionRepository,
            IOsPluginController osPluginController,
            IBannerAnimationService animator)
        {
            this.adController = adController;
            this.playbackController = playbackController;
            this.pauseController = pauseController;
            this.clickthroughController = clickthroughController;
            this.uiElements = uiElements;
            this.osPlugin = osPlugin;
            this.exceptionHandler = exceptionHandler;
            this.gifHandler = gifHandler;
            this.sessionRepository = sessionRepository;
            this.osPluginController = osPluginController;
            this.animator = animator;

            // Each UI element is optional, so handlers are attached only to the elements that are
            // present.
            if (uiElements.unmutePrompt)
            {
                uiElements.unmutePrompt.onClosePressed += OnUnmutePromptCloseButtonPressed;
                uiElements.unmutePrompt.onTurnUpVolumePressed += OnUnmutePromptTurnUpVolumePressed;
            }
            
            if (this.uiElements.mediumRectangleBanner)
            {
                this.uiElements.mediumRectangleBanner.OnReportAdPressed += OnReportAdButtonPressed;
            }

            if (this.uiElements.mobileLeaderboardBanner)
            {
                this.uiElements.mobileLeaderboardBanner.OnReportAdPressed += OnReportAdButtonPressed;
            }

            // Playback, pause and ad cycle events drive the banner and prompt lifecycle for every
            // ad.
            playbackController.OnAdReadyToPlay += OnAdReadyToPlay;
            playbackController.OnAdPlaybackStarted += OnAdPlaybackStarted;
            playbackController.OnSkipButtonAvailable += OnSkipButtonAvailable;
            playbackController.OnMuteButtonAvailable += OnMuteButtonAvailable;

            adController.OnAdCycleCompleted += OnAdCyclePlaybackCompleted;
            pauseController.OnAdPauseReasonAdded += OnPauseReasonAdded;
            pauseController.OnAdPauseReasonRemoved += OnAdPauseReasonRemoved;

            gifHandler.OnNextGifFrameReady += OnNextGifFrameReady;
            
            // Web view buttons route to the same handlers as the built-in banner buttons, so both
            // paths behave alike.
            osPluginController.OnWebViewClickthroughPerformed += clickthroughController.PerformClickthrough;
            osPluginController.OnWebViewReportAdPerformed += OnReportAdButtonPressed;
            osPluginController.OnWebViewSkipAdPerformed += OnSkipButtonPressed;
            osPluginController.OnWebViewMuteAdPerformed += OnMuteButtonPressed;
            osPluginController.OnWebViewUnmuteAdPerformed += OnUnmuteButtonPressed;
            osPluginController.OnWebViewFailureRecorded += OnWebViewBannerFailedToLoad;
            // Web view banners report their display here rather than in ShowBanner, with the same
            // backup flag.
            osPluginController.OnWebViewImpressionRecorded += () =>
            {
                OnBannerImageDisplayed?.Invoke(backupBannerDisplayed);
            };
            
            // Everything starts hidden until an ad begins playing.
            HideAll();
        }

        /// <summary>
        /// True if either slot holds something other than the built-in CalroraBanner. Web views can
        /// only be shown in built-in banners.
        /// </summary>
        public bool IsCustomBannerUsed()
        {
            // An unset slot also counts as custom, since the is test fails on null.
            return !(uiElements.mediumRectangleBanner is CalroraBanner)
                   || !(uiElements.mobileLeaderboardBanner is CalroraBanner);
        }

        private void OnReportAdButtonPressed()
        {
            // The playing ad's id is required to fill in the report URL template.
            if (playbackController.AudioAd == null || string.IsNullOrEmpty(playbackController.AudioAd.Id))
            {
                AMDebug.LogWarning("User ad report failed, no ad is playing.");
                return;
            }
            
            AMDebug.Log("User is reporting this ad.");
            // string.Replace substitutes every occurrence of the placeholder with the ad id.
            var adSpecificReportUrl =
                sessionRepository.GetReportAdUrl().Replace(AdIdFormatKey, playbackController.AudioAd.Id);
            // The report page is opened through the same plugin call as a clickthrough.
            osPlugin?.PerformClickthrough(adSpecificReportUrl);
        }

        private void OnAdReadyToPlay(IInternalAudioAd audioAd)
        {
            // The prompt is refreshed as soon as an ad is ready, so it reflects the new ad's state
            // before playback begins.
            UpdateUnmutePrompt();
        }

        private void OnAdPlaybackStarted(IInternalAudioAd audioAd)
        {
            // Ads without a companion banner leave the slots untouched.
            if (audioAd.CompanionBanner != null)
            {
                ShowBanner(audioAd.CompanionBanner);
            }
        }

        private void ShowBanner(IInternalCompanionBanner companionBanner)
        {
            // The mobile leaderboard size selects that slot; every other size falls back to the
            // medium rectangle slot.
            targetBanner = companionBanner.BannerSize == 
                           BannerSize.MobileLeaderboard ? uiElements.mobileLeaderboardBanner : uiElements.mediumRectangleBanner;
            
            // Recorded before the slot check, so the other handlers see the media type even when
            // the chosen slot is unset.
            currentlyDisplayedMediaType = companionBanner.MediaType;
            backupBannerDisplayed = companionBanner.BackupBanner;

            if (targetBanner)
            {
                if (companionBanner.MediaType == MediaType.WebView)
                {
                    // A web view is placed over a built-in banner's image; custom banners get only
                    // a warning and show nothing.
                    if (targetBanner is CalroraBanner builtInBanner)
                    {
                        // Native icons are sent to the plugin only when all four button images are
                        // set.
                        if(builtInBanner.InfoButtonImage != null && builtInBanner.SkipButtonImage != null && builtInBanner.MuteButtonImage != null && builtInBanner.UnmuteButtonImage != null) {
                            osPlugin.SetWebViewNativeIcons(builtInBanner.InfoButtonImage, builtInBanner.SkipButtonImage, builtInBanner.MuteButtonImage, builtInBanner.UnmuteButtonImage);
                        }
                        // The banner image's screen rectangle tells the plugin where to draw the
                        // web view.
                        var coordinates = GetWebViewCoordinates(builtInBanner.BannerImage);
                        var reportAdButtonText = sessionRepository.GetUiLabels().ReportAdButtonText;
                        // The verification type enum crosses the plugin boundary as its integer
                        // value.
                        osPlugin.ShowWebView(companionBanner.AdCompanionBannerDto.markup, (int)adController.CurrentAudioAd.VerificationType, coordinates, reportAdButtonText);
                    }
                    else
                    {
                        AMDebug.LogWarning("Web view cannot be loaded. Custom UI is being used.");
                    }
                }
                else
                {
                    // A web view left over from the previous banner in this cycle is hidden before
                    // a texture banner takes the slot.
                    if (lastDisplayedAdType == MediaType.WebView)
                    {
                        osPlugin?.HideWebView();
                    }
                    // Detaches this slot's handlers first, so showing the same slot again does not
                    // attach them twice.
                    ResetTargetBanner();
                    targetBanner.Show(companionBanner.Texture, sessionRepository.GetUiLabels().ReportAdButtonText);
                    targetBanner.OnSkipPressed += OnSkipButtonPressed;
                    targetBanner.OnMutePressed += OnMuteButtonPressed;
                    targetBanner.OnUnmutePressed += OnUnmuteButtonPressed;
                    targetBanner.OnBannerPressed += OnBannerImagePressed;
                    OnBannerImageDisplayed?.Invoke(backupBannerDisplayed);
                }

                // Runs for both texture and web view banners whenever an ad is playing.
                if (playbackController.AudioAd != null)
                {
                    var adData = playbackController.AudioAd;

                    // The countdown is handled in whole seconds and both terms truncate. For
                    // example, CountdownInitialValue 30500 and Duration 20.7 give a start of 30
                    // and a minimum of 10.
                    var countdownMinimum =
                        (int)(adData.Features.CountdownInitialValue / 1000) - (int)adData.Duration;

                    // For example, ProgressBarInitialValue 30000 and Duration 20 give a progress
                    // bar floor of 10000.
                    var progressBarMinimum =
                        adData.Features.ProgressBarInitialValue - (long)(adData.Duration * 1000);

                    // An animation failure is recorded as an exception and does not stop the
                    // banner from being shown.
                    try
                    {
                        animator.Animate(
                            targetBanner,
                            currentlyDisplayedMediaType,
                            adData.Features.ProgressBarDuration,
                            adData.Features.ProgressBarInitialValue,
                            progressBarMinimum,
                            (int)(adData.Features.CountdownInitialValue / 1000),
                            countdownMinimum
                        );
                    }
                    catch (Exception e)
                    {
                        exceptionHandler.RecordException(new CountdownUpdateBlockedException("Animation failed: " + e.Message));
                    }
                }
            }

            // Updated even when no slot was found, so the next banner compares against this one.
            lastDisplayedAdType = currentlyDisplayedMediaType;
        }

        private void OnSkipButtonAvailable()
        {
            // The skip button ends the countdown animation before it appears in the banner and,
            // for web views, in the plugin overlay.
            animator.Stop();
            if (targetBanner)
            {
                targetBanner.ShowSkipButton();
            }
            if (currentlyDisplayedMediaType == MediaType.WebView)
            {
                osPlugin.ShowWebViewSkipButton();
            }
        }

        private void OnMuteButtonAvailable()
        {
            // Mute becoming available also stops the countdown animation.
            animator.Stop();
            if (targetBanner)
            {
                targetBanner.ShowMuteButton();
            }
            if (currentlyDisplayedMediaType == MediaType.WebView)
            {
                osPlugin.ShowWebViewMuteButton();
            }
        }

        /// <summary>
        /// Tears the UI down so the next cycle starts hidden, with no target banner and no
        /// remembered media type.
        /// </summary>
        private void OnAdCyclePlaybackCompleted(AdSequence adSequence, InternalAdPlaybackStatus adPlaybackStatus)
        {
            if (currentlyDisplayedMediaType == MediaType.WebView)
            {
                osPlugin.HideWebView();
            }
            animator.Stop();
            lastDisplayedAdType = null;
            // Handlers are detached before the reference is dropped; otherwise the old slot would
            // stay subscribed to this controller.
            ResetTargetBanner();
            targetBanner = null;
            HideAll();
        }

        private void ResetTargetBanner()
        {
            if (targetBanner)
            {
                targetBanner.ShowCountdownTimer();
                // Removing a handler that is not attached leaves the event unchanged.
                if(targetBanner.OnSkipPressed != null) targetBanner.OnSkipPressed -= OnSkipButtonPressed;
                if(targetBanner.OnMutePressed != null) targetBanner.OnMutePressed -= OnMuteButtonPressed;
                if(targetBanner.OnUnmutePressed != null) targetBanner.OnUnmutePressed -= OnUnmuteButtonPressed;
                if(targetBanner.OnBannerPressed != null) targetBanner.OnBannerPressed -= OnBannerImagePressed;
            }
        }

        private void OnPauseReasonAdded(AdPauseReason adPauseReason)
        {
            UpdateUnmutePrompt();
        }

        private void OnAdPauseReasonRemoved(AdPauseReason adPauseReason)
        {
            UpdateUnmutePrompt();
        }

        /// <summary>
        /// Each GIF frame replaces the current slot's texture, with null passed in place of the
        /// report button text.
        /// </summary>
        private void OnNextGifFrameReady(Texture2D nextFrameTexture)
        {
            if (targetBanner != null)
            {
                targetBanner.Show(nextFrameTexture, null);
            }
            else
            {
                AMDebug.Log("GIF Frame Update Failed: Banner reference is null.");
            }
        }

        /// <summary>
        /// Checks run in a fixed order. With no prompt, nothing happens. With no ad, the prompt is
        /// hidden. A standard ad leaves the prompt as it is. Otherwise the muted reason is checked
        /// before lowered volume, and the prompt is hidden if neither applies.
        /// </summary>
        private void UpdateUnmutePrompt()
        {
            if (!uiElements.unmutePrompt)
            {
                return;
            }

            if (playbackController.AudioAd == null)
            {
                uiElements.unmutePrompt.Hide();
                return;
            }

            // Standard ads return without touching the prompt, so any earlier state stays visible.
            if (playbackController.AudioAd.IsStandardAd)
            {
                return;
            }

            // When both pause reasons are present, the muted message wins.
            if (pauseController.HasPauseReason(AdPauseReason.PhoneMuted))
            {
                // The third argument is true while the ad has not yet begun playing.
                uiElements.unmutePrompt.Show(
                    playbackController.AudioAd.AdFormat,
                    UnmutePromptShowReason.PhoneMuted,
                    !playbackController.AdHasBegunPlaying,
                    sessionRepository.GetUiLabels());
            }
            else if (pauseController.HasPauseReason(AdPauseReason.PhoneVolumeLowered))
            {
                uiElements.unmutePrompt.Show(
                    playbackController.AudioAd.AdFormat,
                    UnmutePromptShowReason.PhoneVolumeLowered,
                    !playbackController.AdHasBegunPlaying,
                    sessionRepository.GetUiLabels());
            }
            else
            {
                uiElements.unmutePrompt.Hide();
            }
        }

        private void HideAll()
        {
            // The animation is stopped along with the hiding, so no countdown keeps updating
            // hidden slots.
            animator.Stop();

            if (uiElements.mediumRectangleBanner)
            {
                uiElements.mediumRectangleBanner.Hide();
            }

            if (uiElements.mobileLeaderboardBanner)
            {
                uiElements.mobileLeaderboardBanner.Hide();
            }

            if (uiElements.unmutePrompt)
            {
                uiElements.unmutePrompt.Hide();
            }
        }

        private void OnBannerImagePressed()
        {
            if (playbackController.AudioAd == null)
            {
                return;
            }

            // Backup banners, and a banner left from an earlier ad with none, do not open a
            // clickthrough.
            if (playbackController.AudioAd.CompanionBanner == null || playbackController.AudioAd.CompanionBanner.BackupBanner)
            {
                return;   
            }
            
            // The clickthrough target is resolved by the clickthrough controller, not here.
            clickthroughController.PerformClickthrough();
        }

        private void OnSkipButtonPressed()
        {
            playbackController.SkipAd();
        }

        private void OnMuteButtonPressed()
        {
            // The banner's button switches to unmute before playback is muted; a web view overlay
            // gets the same switch through the plugin.
            targetBanner.ShowUnmuteButton();
            playbackController.MuteAd();
            if (currentlyDisplayedMediaType == MediaType.WebView)
            {
                osPlugin.ShowWebViewUnmuteButton();
            }
        }

        private void OnUnmuteButtonPressed()
        {
            // Mirrors the mute handler: the banner shows mute again, playback is unmuted, and a
            // web view overlay is updated.
            targetBanner.ShowMuteButton();
            playbackController.UnmuteAd();
            if (currentlyDisplayedMediaType == MediaType.WebView)
            {
                osPlugin.ShowWebViewMuteButton();
            }
        }

        private void OnUnmutePromptCloseButtonPressed()
        {
            // Closing the prompt cancels the whole ad rather than only hiding the prompt.
            playbackController.CancelAd();
        }

        private void OnUnmutePromptTurnUpVolumePressed()
        {
            if (playbackController.AudioAd == null)
            {
                return;
            }

            var thresholdPercentage = playbackController.AudioAd.Features.PlaybackVolumeThreshold;
            // The ad's volume threshold is raised to at least the minimum. For example, a
            // threshold of 0.05 becomes 0.1.
            var raiseToValue = Math.Max(thresholdPercentage, MinimumVolumeLevelToRaiseTo);

            // A value within a millionth of the minimum sets exactly the minimum. Higher values
            // round up to the next tenth; for example, 0.33 gives ceil(3.3) / 10 = 0.4.
            if (raiseToValue <= (MinimumVolumeLevelToRaiseTo + 0.000001f))
            {
                osPlugin.SetSystemVolume(MinimumVolumeLevelToRaiseTo);
            }
            else
            {
                var unityValue = ((float)Math.Ceiling(raiseToValue * 10)) / 10;
                osPlugin.SetSystemVolume(unityValue);
            }
        }
        
        private void OnWebViewBannerFailedToLoad()
        {
            // The fallback applies only while a web view is the displayed media and an ad is
            // playing.
            if (currentlyDisplayedMediaType != MediaType.WebView || playbackController.AudioAd == null)
            {
                return;
            }
            
            // The companion banner's texture is shown in the same slot in place of the failed web
            // view.
            targetBanner.Show(playbackController.AudioAd.CompanionBanner.Texture, null);
            // Detached first, so a repeated failure does not attach them twice.
            targetBanner.OnSkipPressed -= OnSkipButtonPressed;
            targetBanner.OnMutePressed -= OnMuteButtonPressed;
            targetBanner.OnUnmutePressed -= OnUnmuteButtonPressed;
            targetBanner.OnSkipPressed += OnSkipButtonPressed;
            targetBanner.OnMutePressed += OnMuteButtonPressed;
            targetBanner.OnUnmutePressed += OnUnmuteButtonPressed;
        }
        
        public void OnDestroy()
        {
            // The web view is drawn by the plugin, so it is hidden explicitly when the controller
            // is destroyed.
            if (currentlyDisplayedMediaType == MediaType.WebView)
            {
                osPlugin?.HideWebView();
            }
        }
        
        /// <summary>
        /// Converts a RawImage's rectangle into a top-left-origin position and size, plus reference
        /// resolution and scale, for the plugin.
        /// </summary>
        private WebViewCoordinates GetWebViewCoordinates(RawImage targetImage)
        {
            var rectTransform = targetImage.rectTransform;
            var targetArea = new Vector3[4];
            // Unity fills the corners as bottom-left, top-left, top-right, bottom-right, so index
            // 0 is bottom-left and index 2 is top-right.
            rectTransform.GetWorldCorners(targetArea);

            if (canvasScalerReference == null)
            {
                canvasScalerReference = rectTransform.GetComponentInParent<CanvasScaler>();
            }

            float scaleFactor = 1;
            if (canvasScalerReference != null)
            {
                // The scale is screen width over the scaler's reference width; for example, a 1080
                // wide screen with a 720 reference gives 1.5. The reference width is clamped to 1
                // to avoid division by zero.
                scaleFactor = Screen.width / Mathf.Max(canvasScalerReference.referenceResolution.x, 1f);
            }

            float coordinateTopLeftX = Mathf.Max(targetArea[0].x, 1f);
            // Y is flipped to a top-left origin; on a 1920 high screen, a top edge at 1800 becomes
            // 120. Position and size are each clamped to at least 1.
            float coordinateTopLeftY = Mathf.Max(Screen.height - targetArea[2].y, 1f);
            float bannerWidth = Mathf.Max(targetArea[2].x - targetArea[0].x, 1f);
            float bannerHeight = Mathf.Max(targetArea[2].y - targetArea[0].y, 1f);
            // Without a scaler, the screen size is used as the reference resolution and the scale
            // stays 1.
            float referenceResolutionX = canvasScalerReference != null 
                ? Mathf.Max(canvasScalerReference.referenceResolution.x, 1f) 
                : Mathf.Max(Screen.width, 1f);
            float referenceResolutionY = canvasScalerReference != null 
                ? Mathf.Max(canvasScalerReference.referenceResolution.y, 1f) 
                : Mathf.Max(Screen.height, 1f);

            return new WebViewCoordinates
            {
                positionX = coordinateTopLeftX,
                positionY = coordinateTopLeftY,
                width = bannerWidth,
                height = bannerHeight,
                referenceResolutionWidth = referenceResolutionX,
                referenceResolutionHeight = referenceResolutionY,
                scaleFactor = scaleFactor,
            };
        }
    }
}
