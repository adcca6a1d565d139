/*
 * An editor-only debug panel that drives the game volume, a simulated silent mode and two
 * simulated request failures from UI controls. Awake keeps a single instance, destroys the panel
 * outside the editor, then wires the controls and applies a silent mode stored in PlayerPrefs. The
 * slider and AudioListener.volume are kept in step both ways, with a small tolerance so a write in
 * one direction is not echoed back. Changes are passed on through the static OsPlugin callbacks,
 * and the failure toggles live in static RequestController flags that OnDestroy clears.
 */
using System;
using Calrora.Internal;
using UnityEngine;
using UnityEngine.UI;

namespace Calrora
{
    public sealed class CalroraDebugPanel : MonoBehaviour
    {
        [SerializeField] [Tooltip("Colour used to represent enabled.")]
        private Color enabledColour = Color.green;

        [SerializeField] [Tooltip("Colour used to represent disabled.")]
        private Color disabledColour = Color.red;

        [SerializeField]
        [Tooltip("The slider that is used to control the game volume in the editor.")]
        private Slider volumeSlider = null;

        [SerializeField]
        [Tooltip("The button pressed to simulate the iOS silent mode switch.")]
        private Button silentModeButton = null;

        [SerializeField]
        [Tooltip("The text that displays the simulated silent mode state.")]
        private Text silentModeText = null;

        [SerializeField]
        [Tooltip("The button pressed to simulate a failed bid request.")]
        private Button adBidButton = null;

        [SerializeField]
        [Tooltip("The text that displays the fail state of the next bid request.")]
        private Text adBidText = null;

        [SerializeField]
        [Tooltip("The button pressed to simulate an ad without a banner.")]
        private Button bannerButton = null;

        [SerializeField]
        [Tooltip("The text that displays whether a banner will come with the next ad or not.")]
        private Text bannerText = null;

        [SerializeField]
        [Tooltip("If true, this GameObject will persist across scene changes.")]
        private bool dontDestroyOnLoad;

        private const string OffString = "OFF";
        private const string OnString = "ON";
        private const string SuccessString = "SUCCESS";
        private const string FailString = "FAIL";
        private const string YesString = "YES";
        private const string NoString = "NO";

        /// <summary>
        /// Set from outside and only read here; every call through it is null-conditional, so an
        /// unset plugin just means no notification is sent.
        /// </summary>
        public static IOsPlugin OsPlugin { private get; set; }

        /// <summary>
        /// PlayerPrefs key holding 1 while simulated silent mode is on, so the setting persists
        /// between editor runs and is read by GetEditorSilentMode.
        /// </summary>
        public const string PlayerPrefEditorSilentModeDebuggingKey = "AM_Editor_SilentMode";

        private static CalroraDebugPanel instance;

        /// <summary>
        /// Largest difference treated as equal, e.g. a slider at 0.5 against a volume of 0.503
        /// differs by 0.003 and is ignored.
        /// </summary>
        private const float VolumeTolerance = 0.005f;

        private void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            // Registered before the editor check, so a panel destroyed outside the editor still
            // counts as the instance and its OnDestroy clears the RequestController flags.
            instance = this;
            
            if (!Application.isEditor)
            {
                Destroy(gameObject);
                return;
            }
            
            // AttachUi must run before ConfigureSilentMode, which overwrites the default OFF label
            // with the stored state.
            SetupDontDestroyOnLoad();
            AttachUi();
            ConfigureSilentMode();
        }
        
        private void Update()
        {
            UpdateVolumeSlider();
        }
        
        private void SetupDontDestroyOnLoad()
        {
            if (dontDestroyOnLoad)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        private void AttachUi()
        {
            volumeSlider.onValueChanged.AddListener(OnVolumeChanged);
            silentModeButton.onClick.AddListener(SilentModeButtonPressed);
            adBidButton.onClick.AddListener(AdBidButtonPressed);
            bannerButton.onClick.AddListener(BannerButtonPressed);
            silentModeText.text = OffString;
            silentModeText.color = enabledColour;
            
            adBidText.text = SuccessString;
            adBidText.color = enabledColour;
            
            bannerText.text = YesString;
            bannerText.color = enabledColour;
        }

        private void ConfigureSilentMode()
        {
            var enabled = GetEditorSilentMode();
            silentModeText.text = enabled ? OnString : OffString;
            silentModeText.color = enabled ? disabledColour : enabledColour;
            // A stored ON is applied as a press applies it.
            if (enabled)
            {
                AudioListener.pause = true;
                OsPlugin?.OnSilentModeChanged?.Invoke();
            }
        }

        private void OnVolumeChanged(float value)
        {
            // Setting the slider from UpdateVolumeSlider fires this listener too; since the slider
            // then equals the volume, this early return keeps that write from being echoed back as
            // a volume change.
            if (!(Math.Abs(value - AudioListener.volume) > VolumeTolerance))
                return;
            
            AudioListener.volume = value;
            OsPlugin?.OnVolumeChanged?.Invoke();
        }

        private void UpdateVolumeSlider()
        {
            // A slider resting above zero but at most 0.001 while the volume is not yet 0 is
            // snapped down, e.g. 0.0008 becomes exactly 0 for both slider and volume.
            if (AudioListener.volume != 0f && volumeSlider.value != 0 && volumeSlider.value <= 0.001)
            {
                volumeSlider.value = 0;
                AudioListener.volume = 0;
            }

            // Otherwise the slider follows AudioListener.volume when they differ by more than the
            // tolerance, picking up volume changes made elsewhere.
            if (Math.Abs(volumeSlider.value - AudioListener.volume) > VolumeTolerance)
            {
                volumeSlider.value = AudioListener.volume;
            }
        }

        private void SilentModeButtonPressed()
        {
            var enabled = !GetEditorSilentMode();
            PlayerPrefs.SetInt(PlayerPrefEditorSilentModeDebuggingKey, enabled ? 1 : 0);
            silentModeText.text = enabled ? OnString : OffString;
            silentModeText.color = enabled ? disabledColour : enabledColour;
            AudioListener.pause = enabled;
            OsPlugin?.OnSilentModeChanged?.Invoke();
        }

        private void AdBidButtonPressed()
        {
            // Flips the static flag read by RequestController; the label shows FAIL in the
            // disabled colour while the flag is set.
            RequestController.FailAdBid = !RequestController.FailAdBid;
            adBidText.text = RequestController.FailAdBid ? FailString : SuccessString;
            adBidText.color = RequestController.FailAdBid ? disabledColour : enabledColour;
        }

        private void BannerButtonPressed()
        {
            RequestController.FailToLoadBanner = !RequestController.FailToLoadBanner;
            bannerText.text = RequestController.FailToLoadBanner ? NoString : YesString;
            bannerText.color = RequestController.FailToLoadBanner ? disabledColour : enabledColour;
        }

        internal static bool GetEditorSilentMode()
        {
            return PlayerPrefs.HasKey(PlayerPrefEditorSilentModeDebuggingKey) &&
                   PlayerPrefs.GetInt(PlayerPrefEditorSilentModeDebuggingKey) == 1;
        }

        private void OnDestroy()
        {
            // A copy removed in Awake leaves the flags to the panel that stays.
            if (instance != this)
                return;

            // The flags are static, so they are cleared here to keep simulated failures from
            // outliving the panel.
            RequestController.FailAdBid = false;
            RequestController.FailToLoadBanner = false;
        }
    }
}
