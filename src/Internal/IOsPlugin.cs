using System;
using Calrora.Internal.Utility;
using UnityEngine;

namespace Calrora.Internal
{
    /// <summary>
    /// The device's native side: audio state, web view, open measurement, shared preferences and
    /// device facts. One implementation per platform is handed to CalroraPluginController.Init.
    /// </summary>
    public interface IOsPlugin
    {
        /// <summary>
        /// Properties rather than events, because the debug panel raises them from outside.
        /// </summary>
        Action OnVolumeChanged { get; set; }
        Action OnSilentModeChanged { get; set; }
        event Action OnAudioInterruptionBegan;
        event Action OnHeadphonesStateChanged;
        event Action OnWebViewImpressionRecorded;
        event Action OnWebViewClickthroughPerformed;
        event Action OnWebViewReportAdPressed;
        event Action OnWebViewSkipAdPressed;
        event Action OnWebViewMuteAdPressed;
        event Action OnWebViewUnmuteAdPressed;
        event Action OnWebViewFailureRecorded;

        void SetAudioFocus(bool focus);
        void UpdateAudioCategory(bool muteOtherAudioSources);
        float GetSystemAudioVolume();
        float GetCachedAudioVolume();
        bool SilentModeIsActivated();
        bool HeadphonesAreConnected();
        void SetSystemVolume(float volume);
        bool StartOpenMeasurementSDK();
        void StartMeasurement(IInternalAudioAd audioAd, float skipOffset, int omImpressionDelay);
        bool RecordEvent(TrackingEvent trackingEvent);
        void StopMeasurement();
        string ReadSharedPreferenceStringValue(string key);
        int? ReadSharedPreferenceIntValue(string key);
        /// <summary>
        /// Must call the callback exactly once, also on denial or time-out.
        /// </summary>
        void FetchAdvertisingIdAsync(Action<bool, string> callback, MonoBehaviour coroutineExecutor, float timeout, ICoroutineUtility coroutineUtility);
        string GetPrimaryLanguage();
        string[] GetSecondaryLanguages();
        string GetDeviceModel();
        Bandwidth? GetNetworkType();
        string GetCarrierName();
        string GetUserAgent();
        void OnAdCountdownUpdated(int countdownTime, float progressBarValue);
        void PerformClickthrough(string url);
        void SetWebViewNativeIcons(UnityEngine.UI.Image info, UnityEngine.UI.Image skip, UnityEngine.UI.Image mute, UnityEngine.UI.Image unmute);
        void ShowWebView(string markup, int verificationType, WebViewCoordinates coordinates, string reportAdButtonText);
        void HideWebView();
        void ShowWebViewSkipButton();
        void ShowWebViewMuteButton();
        void ShowWebViewUnmuteButton();
    }
}
