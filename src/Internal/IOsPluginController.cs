/*
 * Connects to the native OS plug-in: events report clicks, reports, skips, mutes and unmutes in
 * its web view and the failures and impressions it records, while the methods pass in the current
 * ad and application pause, focus and teardown.
 */
using System;

namespace Calrora.Internal
{
    public interface IOsPluginController
    {
        event Action OnWebViewClickthroughPerformed;
        event Action OnWebViewReportAdPerformed;
        event Action OnWebViewSkipAdPerformed;
        event Action OnWebViewMuteAdPerformed;
        event Action OnWebViewUnmuteAdPerformed;
        event Action OnWebViewFailureRecorded;
        event Action OnWebViewImpressionRecorded;
        void AdUpdated(IInternalAudioAd ad);
        void OnApplicationPause(bool pauseStatus);
        void OnApplicationFocus(bool hasFocus);
        void OnDestroy();
    }
}
