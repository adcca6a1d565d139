using System;
using Calrora.Internal;
using UnityEngine;

namespace Calrora
{
    /// This interface represents the plugin's custom ad controller.
    public interface IAdController
    {
        /// This event will be triggered on ad cycle started.
        event Action<AdSequence> OnAdCycleStarted;

        /// This event will be triggered when the SDK invokes the SDK's start ad endpoint from cache.
        event Action<string[]> OnAttemptStartCachedAd;

        /// This event will be triggered on ad cycle completed.
        event Action<AdSequence, InternalAdPlaybackStatus> OnAdCycleCompleted;

        /// This event will be triggered on ad started in cycle.
        event Action<IInternalAudioAd> OnAdInCycleStarted;
        
        /// This event will be triggered on ad completed in cycle.
        event Action<InternalAdPlaybackStatus> OnAdInCycleCompleted;
        
        /// This event will be triggered on ad paused.
        event Action<AdSequence, AdPauseReason> OnAdPaused;
        
        /// This event will be triggered on ad resumed.
        event Action<AdSequence> OnAdResumed;
        
        /// Returns the ad that is currently playing. Null when there is no ad playing.
        IInternalAudioAd CurrentAudioAd { get; }

        /// This event will be triggered on ad cycle time change. Useful for determining ad progress. First float is time remaining (seconds),
        /// second is total duration of ad cycle (seconds)
        event Action<float, float> OnAdCycleTimeRemainingChanged;

        /// Whether there is an ad request in progress.
        bool AdRequestInProgress { get; }

        /// Starts ad request. Requires the AudioSource that will be used for playback and unit id related to the publisher's account.
        void RequestAndPlayAd(AudioSource audioSource, string adUnitId, Moment moment = null);
    }
}
