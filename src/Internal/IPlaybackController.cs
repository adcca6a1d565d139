/*
 * Plays one ad: PlayAd is a coroutine that plays the ad on the given AudioSource, optionally with
 * a chime, and the events report readiness, start, completion status, pause with its reason,
 * resume, mute and unmute, and when the skip and mute buttons become available.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Calrora.Internal
{
    public interface IPlaybackController
    {
        event Action<IInternalAudioAd> OnAdPlaybackStarted;
        event Action<IInternalAudioAd> OnAdReadyToPlay;
        event Action<InternalAdPlaybackStatus> OnAdPlaybackCompleted;
        event Action OnSkipButtonAvailable;
        event Action OnMuteButtonAvailable;
        event Action<AdPauseReason> OnAdPaused;
        event Action OnAdResumed;
        event Action OnAdMuted;
        event Action OnAdUnmuted;
        bool AdHasBegunPlaying { get; }
        IInternalAudioAd AudioAd { get; }
        IEnumerator PlayAd(IInternalAudioAd audioAd, AudioSource audioSource, bool playChime = false);
        void CancelAd();
        void SkipAd();
        void MuteAd();
        void UnmuteAd();
        void StopAd();
        void OnDestroy();
        /// <summary>
        /// Calls back once the ad's progress reaches adProgress (0 to 1).
        /// </summary>
        void RegisterPlaybackCallback(Action callback, float adProgress = 0f, bool setByDeveloper = false);
    }
}
