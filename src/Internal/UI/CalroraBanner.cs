/*
 * Shows an ad banner image and switches its on-screen controls as the ad runs: a countdown at
 * first, then a skip button or a mute/unmute pair, plus a two-step report control. Awake wires
 * each button's click to a private handler, and most handlers just raise the matching event from
 * the Banner base class, which also supplies the countdown field. Show sets the texture and the
 * report label, then lays out the starting controls once until Hide clears isGameObjectsStateSet.
 * The public Show methods check their references first and, if one is missing, only log an error
 * and leave the UI unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using Calrora.Internal.Utility;

namespace Calrora.Internal.UI
{
    [AddComponentMenu("Calrora/UI/Banner")]
    public sealed class CalroraBanner : Banner
    {
        /// <summary>
        /// Used when Show gets a null label; an empty string is not replaced and shows as an empty
        /// button.
        /// </summary>
        private const string ReportAdButtonDefaultText = "Report Ad";
        /// <summary>
        /// All references are set in the Inspector; Awake asserts each one, and later methods check
        /// again and log instead of throwing.
        /// </summary>
        [SerializeField] private RawImage bannerImage = default;
        [SerializeField] private Button bannerButton = default;
        [SerializeField] private Button skipButton = default;
        [SerializeField] private Button muteButton = default;
        [SerializeField] private Button unmuteButton = default;
        [SerializeField] private Button showReportAdButton = default;
        [SerializeField] private Button reportAdButton = default;
        [SerializeField] private Text reportAdButtonText = default;

        /// <summary>
        /// True once the starting layout has been applied. While it is set, repeated Show calls
        /// only swap the texture and label. Hide clears it, so the next Show resets the controls.
        /// </summary>
        private bool isGameObjectsStateSet;

        /// <summary>
        /// The button image accessors read the button reference directly, so they need the matching
        /// button assigned.
        /// </summary>
        internal RawImage BannerImage => bannerImage;
        internal Image InfoButtonImage => showReportAdButton.image;
        internal Image SkipButtonImage => skipButton.image;
        internal Image MuteButtonImage => muteButton.image;
        internal Image UnmuteButtonImage => unmuteButton.image;

        private void Awake()
        {
            AMDebug.Assert(bannerImage, "CalroraBanner.bannerImage reference is null.");
            AMDebug.Assert(bannerButton, "CalroraBanner.bannerButton reference is null.");
            
            AMDebug.Assert(skipButton, "CalroraBanner.skipButton reference is null.");
            AMDebug.Assert(muteButton, "CalroraBanner.muteButton reference is null.");
            AMDebug.Assert(unmuteButton, "CalroraBanner.unmuteButton reference is null.");
            AMDebug.Assert(showReportAdButton, "CalroraBanner.showReportAdButton reference is null.");
            AMDebug.Assert(reportAdButton, "CalroraBanner.reportAdButton reference is null.");
            AMDebug.Assert(reportAdButtonText, "CalroraBanner.reportAdButtonText reference is null.");
            AMDebug.Assert(countdown, "CalroraBanner.countdown reference is null.");

            // Cleared here so the first Show always applies the starting layout.
            isGameObjectsStateSet = false;

            bannerButton.onClick.AddListener(OnBannerButtonPressed);
            skipButton.onClick.AddListener(OnSkipButtonPressed);
            muteButton.onClick.AddListener(OnMuteButtonPressed);
            unmuteButton.onClick.AddListener(OnUnmuteButtonPressed);

            // The report buttons are wired only when assigned, unlike the four buttons above.
            if (showReportAdButton)
            {
                showReportAdButton.onClick.AddListener(OnShowReportAdButtonPressed);
            }
            
            if (reportAdButton)
            {
                reportAdButton.onClick.AddListener(OnReportAdButtonPressed);
            }
        }

        /// <summary>
        /// Logs and returns if the label or image is missing. Otherwise the label falls back to the
        /// default, so Show(tex) gives "Report Ad". The texture is applied, and SetGameObjectsState
        /// activates the banner with its starting controls.
        /// </summary>
        public sealed override void Show(Texture2D bannerTexture, string reportAdButtonString = null)
        {
            if (reportAdButtonText == null)
            {
                AMDebug.LogError("CalroraBanner: reportAdButtonText is null.");
            }
            else if (bannerImage == null)
            {
                AMDebug.LogError("CalroraBanner: bannerImage is null.");
            }
            else
            {
                reportAdButtonText.text = reportAdButtonString ?? ReportAdButtonDefaultText;
                bannerImage.texture = bannerTexture;
                SetGameObjectsState();
            }
        }

        public sealed override void Hide()
        {
            // Cleared before deactivating so the next Show rebuilds the starting layout instead of
            // keeping the last skip or mute state.
            isGameObjectsStateSet = false;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Replaces the countdown with the skip button; the mute and unmute buttons keep their
        /// current state.
        /// </summary>
        public override void ShowSkipButton()
        {
            if (skipButton == null)
            {
                AMDebug.LogError("CalroraBanner: skipButton is null.");
            }
            else if (countdown == null)
            {
                AMDebug.LogError("CalroraBanner: countdown is null.");
            }
            else
            {
                if (countdown)
                {
                    countdown.Hide();
                }

                skipButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the countdown and keeps mute and unmute exclusive by turning unmute off before
        /// turning mute on; the skip button is left as it is.
        /// </summary>
        public override void ShowMuteButton()
        {
            if (muteButton == null)
            {
                AMDebug.LogError("CalroraBanner: muteButton is null.");
            }
            else if (unmuteButton == null)
            {
                AMDebug.LogError("CalroraBanner: unmuteButton is null.");
            }
            else if (countdown == null)
            {
                AMDebug.LogError("CalroraBanner: countdown is null.");
            }
            else
            {
                if (countdown)
                {
                    countdown.Hide();
                }

                if (unmuteButton)
                {
                    unmuteButton.gameObject.SetActive(false);
                }

                muteButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Mirror of ShowMuteButton: hides mute and shows unmute, so only one of the pair is
        /// visible.
        /// </summary>
        public override void ShowUnmuteButton()
        {
            if (unmuteButton == null)
            {
                AMDebug.LogError("CalroraBanner: unmuteButton is null.");
            }
            else if (muteButton == null)
            {
                AMDebug.LogError("CalroraBanner: muteButton is null.");
            }
            else if (countdown == null)
            {
                AMDebug.LogError("CalroraBanner: countdown is null.");
            }
            else
            {
                if (countdown)
                {
                    countdown.Hide();
                }

                if (muteButton)
                {
                    muteButton.gameObject.SetActive(false);
                }

                unmuteButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Returns to the countdown view by hiding skip, mute and unmute together; the report
        /// buttons are left as they are.
        /// </summary>
        public override void ShowCountdownTimer()
        {
            if (skipButton == null)
            {
                AMDebug.LogError("CalroraBanner: skipButton is null.");

            }
            else if (muteButton == null)
            {
                AMDebug.LogError("CalroraBanner: muteButton is null.");
            }
            else if (unmuteButton == null)
            {
                AMDebug.LogError("CalroraBanner: unmuteButton is null.");

            }
            else if (countdown == null)
            {
                AMDebug.LogError("CalroraBanner: countdown is null.");
            }
            else
            {
                skipButton.gameObject.SetActive(false);
                muteButton.gameObject.SetActive(false);
                unmuteButton.gameObject.SetActive(false);

                if (countdown)
                {
                    countdown.Show();
                }
            }

        }

        /// <summary>
        /// Needs the countdown, skip, mute, unmute and show-report references, while reportAdButton
        /// is optional here. On the first call after Awake or Hide it shows the countdown and hides
        /// the three action buttons. It then activates the banner and shows the first report step
        /// with the confirm button hidden.
        /// </summary>
        private void SetGameObjectsState()
        {
            if (countdown == null)
            {
                Debug.LogError("CalroraBanner: countdown is null.");
            }
            else if (skipButton == null)
            {
                Debug.LogError("CalroraBanner: skipButton is null.");
            }
            else if (muteButton == null)
            {
                Debug.LogError("CalroraBanner: muteButton is null.");
            }
            else if (unmuteButton == null)
            {
                Debug.LogError("CalroraBanner: unmuteButton is null.");
            }
            else if (showReportAdButton == null)
            {
                Debug.LogError("CalroraBanner: showReportAdButton is null.");
            }
            else if (!isGameObjectsStateSet)
            {
                if (countdown)
                {
                    countdown.Show();
                }

                skipButton.gameObject.SetActive(false);
                muteButton.gameObject.SetActive(false);
                unmuteButton.gameObject.SetActive(false);

                // This is the only place the banner object is activated; Hide is what deactivates
                // it.
                gameObject.SetActive(true);
                
                if (showReportAdButton)
                {
                    showReportAdButton.gameObject.SetActive(true);
                }

                if (reportAdButton)
                {
                    reportAdButton.gameObject.SetActive(false);
                }

                // Set last, so a later Show keeps any control changes made since this layout.
                isGameObjectsStateSet = true;
            }
        }    

        /// <summary>
        /// Each click handler re-raises a base-class event; with no subscriber the null-conditional
        /// call does nothing.
        /// </summary>
        private void OnBannerButtonPressed()
        {
            OnBannerPressed?.Invoke();
        }

        private void OnSkipButtonPressed()
        {
            OnSkipPressed?.Invoke();
        }

        private void OnMuteButtonPressed()
        {
            OnMutePressed?.Invoke();
        }

        private void OnUnmuteButtonPressed()
        {
            OnUnmutePressed?.Invoke();
        }

        /// <summary>
        /// First report step: swaps the show-report button for the report button, which the user
        /// must press to confirm; no event is raised yet.
        /// </summary>
        private void OnShowReportAdButtonPressed()
        {
            if (showReportAdButton == null)
            {
                Debug.LogError("CalroraBanner: showReportAdButton is null.");
            }
            else if (reportAdButton == null)
            {
                Debug.LogError("CalroraBanner: reportAdButton is null.");
            }
            else
            {
                showReportAdButton.gameObject.SetActive(false);

                if (reportAdButton)
                {
                    reportAdButton.gameObject.SetActive(true);
                }
            }
        }

        private void OnReportAdButtonPressed()
        {
            if (showReportAdButton == null)
            {
                Debug.LogError("CalroraBanner: showReportAdButton is null.");
            }
            else if (reportAdButton == null)
            {
                Debug.LogError("CalroraBanner: reportAdButton is null.");
            }
            else
            {
                // Raised before the buttons swap back, then the first step reappears so another
                // report can be started.
                OnReportAdPressed?.Invoke();
                
                if (reportAdButton)
                {
                    reportAdButton.gameObject.SetActive(false);
                    showReportAdButton.gameObject.SetActive(true);
                }
            }
        }
    }
}
