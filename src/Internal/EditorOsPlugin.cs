/*
 * Maps each IOsPlugin call onto Unity engine state or a fixed "none" answer. Volume reads and
 * writes go straight to AudioListener.volume, which CalroraDebugPanel also mirrors into its slider
 * every frame, and silent mode is read from the PlayerPrefs flag that the panel's button toggles.
 * CalroraPluginInitialization creates one instance and gives it to both the panel and
 * CalroraPluginController.Init, so the two share the same callbacks. Of the events, only
 * OnWebViewFailureRecorded is ever raised, and only from ShowWebView. Open measurement, shared
 * preferences and the advertising id answer with false, null or an immediate failure.
 */
using System;
using System.Globalization;
using Calrora.Internal.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Calrora.Internal
{
    /// <summary>
    /// The IOsPlugin of the editor and desktop player. There is no native side: the volume is the
    /// AudioListener's, silent mode is the debug panel's PlayerPrefs flag, and there are no
    /// headphones, web view, open measurement or advertising id.
    /// </summary>
    public class EditorOsPlugin : IOsPlugin
    {
        /// <summary>
        /// Because the panel and the controller hold this same instance, the panel's slider and
        /// silent-mode button invoke whatever handler the controller stores here.
        /// </summary>
        public Action OnVolumeChanged { get; set; }
        public Action OnSilentModeChanged { get; set; }
#pragma warning disable 67 // Nothing on a desktop raises these.
        public event Action OnAudioInterruptionBegan;
        public event Action OnHeadphonesStateChanged;
        public event Action OnWebViewImpressionRecorded;
        public event Action OnWebViewClickthroughPerformed;
        public event Action OnWebViewReportAdPressed;
        public event Action OnWebViewSkipAdPressed;
        public event Action OnWebViewMuteAdPressed;
        public event Action OnWebViewUnmuteAdPressed;
#pragma warning restore 67
        public event Action OnWebViewFailureRecorded;

        public void SetAudioFocus(bool focus) { }

        public void UpdateAudioCategory(bool muteOtherAudioSources) { }

        /// <summary>
        /// Both getters read the listener's live volume, so there is no separate cached value, and
        /// a volume set through SetSystemVolume shows up in both at once.
        /// </summary>
        public float GetSystemAudioVolume() => AudioListener.volume;

        public float GetCachedAudioVolume() => AudioListener.volume;

        /// <summary>
        /// Reads the same PlayerPrefs key that the panel writes, so a state saved in an earlier
        /// session is reported even before any panel wakes.
        /// </summary>
        public bool SilentModeIsActivated() => CalroraDebugPanel.GetEditorSilentMode();

        public bool HeadphonesAreConnected() => false;

        /// <summary>
        /// Raises OnVolumeChanged as a device does, so the unmute prompt clears.
        /// </summary>
        public void SetSystemVolume(float volume)
        {
            AudioListener.volume = volume;
            OnVolumeChanged?.Invoke();
        }

        /// <summary>
        /// Returning false reports that open measurement did not start. The measurement methods
        /// below do nothing.
        /// </summary>
        public bool StartOpenMeasurementSDK() => false;

        public void StartMeasurement(IInternalAudioAd audioAd, float skipOffset, int omImpressionDelay) { }

        public bool RecordEvent(TrackingEvent trackingEvent) => false;

        public void StopMeasurement() { }

        /// <summary>
        /// Every key reads as absent.
        /// </summary>
        public string ReadSharedPreferenceStringValue(string key) => null;

        public int? ReadSharedPreferenceIntValue(string key) => null;

        /// <summary>
        /// Fails at once and synchronously, before this method returns, so the callback still runs
        /// exactly once and the executor, timeout and coroutine utility are never used.
        /// </summary>
        public void FetchAdvertisingIdAsync(Action<bool, string> callback, MonoBehaviour coroutineExecutor, float timeout,
            ICoroutineUtility coroutineUtility) => callback(false, null);

        /// <summary>
        /// For example, an English UI culture gives "en".
        /// </summary>
        public string GetPrimaryLanguage() => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        public string[] GetSecondaryLanguages() => new string[0];

        public string GetDeviceModel() => SystemInfo.deviceModel;

        /// <summary>
        /// Only local-network reachability counts as Wifi. Carrier-data reachability and no
        /// connection both give null.
        /// </summary>
        public Bandwidth? GetNetworkType() => Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork
            ? Bandwidth.Wifi
            : (Bandwidth?)null;

        public string GetCarrierName() => null;

        /// <summary>
        /// Built from the engine version and the operating system description.
        /// </summary>
        public string GetUserAgent() => $"Unity/{Application.unityVersion} ({SystemInfo.operatingSystem})";

        public void OnAdCountdownUpdated(int countdownTime, float progressBarValue) { }

        public void PerformClickthrough(string url) => Application.OpenURL(url);

        public void SetWebViewNativeIcons(Image info, Image skip, Image mute, Image unmute) { }

        /// <summary>
        /// The editor has no web view, so the banner falls back to its texture.
        /// </summary>
        public void ShowWebView(string markup, int verificationType, WebViewCoordinates coordinates, string reportAdButtonText)
        {
            // The failure is raised synchronously inside this call, so handlers run before
            // ShowWebView returns.
            OnWebViewFailureRecorded?.Invoke();
        }

        public void HideWebView() { }

        public void ShowWebViewSkipButton() { }

        public void ShowWebViewMuteButton() { }

        public void ShowWebViewUnmuteButton() { }
    }
}
