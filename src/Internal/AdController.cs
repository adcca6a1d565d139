/*
 * Plays one requested ad sequence at a time on a given AudioSource and reports its progress
 * through events. RequestAndPlayAd marks a request as in progress and asks the retrieval service.
 * The retrieved sequence is stored, and playback starts once a per-ad completion finds the whole
 * sequence loaded. Playback controller events then drive the cycle: each finished ad advances to
 * the next filled slot until none remain or the status ends the cycle. Ending a cycle, whether by
 * completion or failure, raises OnAdCycleCompleted and returns the playback state to idle through
 * ResetState, while a countdown listener reports remaining cycle time during playback.
 */
using System;
using System.Linq;
using Calrora.Internal.Utility;
using JetBrains.Annotations;
using UnityEngine;

namespace Calrora.Internal
{
    internal class AdController : IAdController, IDisposable
    {
        private readonly IPlaybackController playbackController;
        private readonly IAdRetrievalService adRetrievalService;
        private readonly ICoroutineUtility coroutineUtility;
        private readonly MonoBehaviour coroutineExecutor;
        private readonly IOsPlugin osPlugin;

        /// <summary>
        /// The sequence being played. It is null while idle, which also makes CurrentAudioAd null.
        /// </summary>
        private IInternalAdSequence currentAudioAdCycle;
        /// <summary>
        /// Index of the slot being played. Slots may be null, and FindAndAssignNextValidAdIndex
        /// skips them.
        /// </summary>
        private int currentAdIndex = 0;
        private AudioSource targetAudioSource;
        /// <summary>
        /// Kept so a failure before any sequence arrives can still name the requested unit in
        /// GetAdSequence.
        /// </summary>
        private string requestedAdUnitId;
        private readonly IFrequencyCapHandler frequencyCapHandler;
        private readonly IOsPluginController osPluginController;
        private readonly bool unmutePromptElementProvided;
        private ITimer adCycleTimer;
        /// <summary>
        /// Countdown for the current cycle. SetupAdCycleTimer replaces it per cycle and ResetState
        /// stops it.
        /// </summary>
        private TimerListener timerListener;

        /// <summary>
        /// True after the first ad of the cycle starts, so cycle-level start work happens only
        /// once.
        /// </summary>
        private bool adCycleStarted = false;
        /// <summary>
        /// Only the first ad of a cycle plays with a chime. The flag is cleared after that ad
        /// starts and restored by ResetState.
        /// </summary>
        private bool playChime = true;
        public event Action<AdSequence> OnAdCycleStarted;
        public event Action<AdSequence, InternalAdPlaybackStatus> OnAdCycleCompleted;
        public event Action<IInternalAudioAd> OnAdInCycleStarted;
        public event Action<InternalAdPlaybackStatus> OnAdInCycleCompleted;
        public event Action<string[]> OnAttemptStartCachedAd;
        public event Action<AdSequence, AdPauseReason> OnAdPaused;
        public event Action<AdSequence> OnAdResumed;
        [CanBeNull] public IInternalAudioAd CurrentAudioAd => this.currentAudioAdCycle?.GetAd(currentAdIndex);

        public event Action<float, float> OnAdCycleTimeRemainingChanged;
        /// <summary>
        /// Guards RequestAndPlayAd. It is set when a request starts and cleared by ResetState, or
        /// when an ad completion arrives with no stored sequence.
        /// </summary>
        public bool AdRequestInProgress { get; private set; }

        internal AdController(IAdRetrievalService adRetrievalService,
            IPlaybackController playbackController,
            ICoroutineUtility coroutineUtility,
            MonoBehaviour coroutineExecutor,
            IOsPlugin osPlugin,
            IOsPluginController osPluginController,
            IFrequencyCapHandler frequencyCapHandler,
            ITimer timer,
            bool unmutePromptElementProvided)
        {
            this.adRetrievalService = adRetrievalService;
            this.playbackController = playbackController;
            this.coroutineUtility = coroutineUtility;
            this.coroutineExecutor = coroutineExecutor;
            this.osPlugin = osPlugin;

            this.adRetrievalService.OnAdCycleRetrievalCompleted += OnAdCycleRetrievalCompleted;
            this.adRetrievalService.OnAdInCycleRequestCompleted += OnAdInCycleRequestCompleted;
            this.adRetrievalService.OnAdRetrievalFailed += OnAdRetrievalFailed;

            this.playbackController.OnAdPlaybackStarted += OnAdPlaybackStarted;
            this.playbackController.OnAdPaused += OnAdPausedInvoked;
            this.playbackController.OnAdResumed += OnAdResumedInvoked;
            this.playbackController.OnAdPlaybackCompleted += OnAdPlaybackCompleted;
            this.frequencyCapHandler = frequencyCapHandler;
            this.osPluginController = osPluginController;
            this.unmutePromptElementProvided = unmutePromptElementProvided;
            adCycleTimer = timer;
        }

        public void RequestAndPlayAd(AudioSource audioSource, string adUnitId, Moment moment = null)
        {
            // While a request is in progress, new requests are dropped with a warning and raise no
            // events.
            if (AdRequestInProgress)
            {
                AMDebug.LogWarning("An ad request is already in progress. Ignoring new request.");
                return;
            }

            try
            {
                this.targetAudioSource = audioSource;
                AdRequestInProgress = true;
                requestedAdUnitId = adUnitId;
                this.adRetrievalService.GetAdSequence(adUnitId, moment);
            }
            catch (Exception e)
            {
                AMDebug.LogError("An exception occurred while requesting an ad: " + e.Message);
                // Reports the requested unit as RequestFailed before the state resets, so
                // listeners still get a completion for the request.
                this.OnAdCycleCompleted?.Invoke(new AdSequence(adUnitId), InternalAdPlaybackStatus.RequestFailed);
                ResetState();
            }
        }

        private void OnAdCycleRetrievalCompleted(IInternalAdSequence sequence)
        {
            this.currentAudioAdCycle = sequence;
        }

        /// <summary>
        /// Called for each ad of a sequence. Playback starts on the first call that finds the
        /// sequence fully loaded with nothing playing or assigned yet; later calls return early.
        /// </summary>
        private void OnAdInCycleRequestCompleted(IInternalAudioAd audioAd, int adIndex)
        {
            if (this.currentAudioAdCycle == null)
            {
                // With no stored sequence, only the flag is cleared and no cycle event is raised.
                AdRequestInProgress = false;
                return;
            }

            if (this.playbackController.AdHasBegunPlaying || this.playbackController.AudioAd != null)
            {
                return;
            }

            if (this.currentAudioAdCycle.HasLoaded)
            {
                StartPlaybackSequence();
            }
        }

        private void StartPlaybackSequence()
        {
            // Example: slots [null, A, B] give index 1, so A plays first.
            currentAdIndex = 0;
            if (FindAndAssignNextValidAdIndex() == false)
            {
                AMDebug.Log("Ad cycle playback failed: No valid ads were retrieved.");
                CompleteAdCyclePlayback(InternalAdPlaybackStatus.RequestFailed);
                return;
            }

            var nextAd = currentAudioAdCycle.GetAd(currentAdIndex);

            if (nextAd == null)
            {
                AMDebug.LogError("Ad in sequence is null");
                CompleteAdCyclePlayback(InternalAdPlaybackStatus.PlaybackFailed);
                return;
            }

            osPluginController.AdUpdated(nextAd);

            // Rewarded ads need an unmute prompt element. Without one, the cycle ends as
            // PlaybackFailed before any audio plays.
            if (nextAd.AdFormat == AudioTypeSelected.Rewarded && unmutePromptElementProvided == false)
            {
                AMDebug.LogError("Can not play a rewarded ad without an unmute prompt element.");
                CompleteAdCyclePlayback(InternalAdPlaybackStatus.PlaybackFailed);
                return;
            }

            // Volume gate for skippable ads with a threshold above 0. Example: with a threshold of
            // 0.3, a volume of 0.2 cancels the cycle, while 0.5 passes unless silent mode is on
            // with no headphones. These checks run only for the first ad; OnAdPlaybackCompleted
            // does not repeat them.
            if (nextAd.IsSkippable && nextAd.Features.PlaybackVolumeThreshold > 0f)
            {
                if ((this.osPlugin.SilentModeIsActivated() && this.osPlugin.HeadphonesAreConnected() == false) ||
                    this.osPlugin.GetSystemAudioVolume() < nextAd.Features.PlaybackVolumeThreshold)
                {
                    AMDebug.LogWarning("The standard ad request was aborted as the device volume is not audible.");
                    CompleteAdCyclePlayback(InternalAdPlaybackStatus.Canceled);
                    return;
                }
            }

            // Cached ads raise their attempt-start tracking events before playback.
            if (nextAd.Cached)
            {
                OnAttemptStartCachedAd?.Invoke(nextAd.TrackingEvents.AttemptStart);
            }

            // The countdown is built here but only started when OnAdPlaybackStarted reports audio.
            SetupAdCycleTimer();
            this.coroutineUtility.StartSafeCoroutine(this.coroutineExecutor,
                this.playbackController.PlayAd(nextAd, this.targetAudioSource, playChime));
        }

        private void SetupAdCycleTimer()
        {
            if (currentAudioAdCycle == null) return;
            timerListener?.Stop();
            // The duration is truncated to an int, so 30.9 becomes 30.
            timerListener = new TimerListener(adCycleTimer, 1, (int)currentAudioAdCycle.Duration,
                coroutineExecutor);
            // Adds the event's current subscriber list to the listener. Handlers added to
            // OnAdCycleTimeRemainingChanged later are reached only from the next cycle's listener.
            timerListener.onUpdate += OnAdCycleTimeRemainingChanged;
        }

        /// <summary>
        /// With no sequence stored, GetAdSequence reports the requested unit id.
        /// </summary>
        private void OnAdRetrievalFailed()
        {
            OnAdCycleCompleted?.Invoke(GetAdSequence(), InternalAdPlaybackStatus.RequestFailed);
            ResetState();
        }

        private void OnAdPlaybackStarted(IInternalAudioAd audioAd)
        {
            // Later ads in the cycle only raise the per-ad event.
            if (adCycleStarted)
            {
                OnAdInCycleStarted?.Invoke(audioAd);
                return;
            }

            adCycleStarted = true;
            OnAdCycleStarted?.Invoke(GetAdSequence());
            OnAdInCycleStarted?.Invoke(audioAd);
            // One impression is recorded per cycle, on its first ad, for that ad's unit.
            this.frequencyCapHandler.UpdateImpressions(audioAd.AdUnitId);
            playChime = false;
            timerListener?.Start();
        }

        private void OnAdPausedInvoked(AdPauseReason adPauseReason)
        {
            // Pausing the countdown along with playback keeps the reported remaining time in step
            // with the audio.
            timerListener?.Pause();
            OnAdPaused?.Invoke(GetAdSequence(), adPauseReason);
        }

        private void OnAdResumedInvoked()
        {
            timerListener?.Resume();
            OnAdResumed?.Invoke(GetAdSequence());
        }

        private void OnAdPlaybackCompleted(InternalAdPlaybackStatus internalAdPlaybackStatus)
        {
            this.OnAdInCycleCompleted?.Invoke(internalAdPlaybackStatus);

            // Moves past the finished slot, then skips null slots. Example: with slots [A, null,
            // C], finishing A moves the index to 2.
            this.currentAdIndex++;
            var hasMoreAds = FindAndAssignNextValidAdIndex();

            // FinishedMuted, Skipped, Stopped and Canceled end the whole cycle even when more ads
            // remain; other statuses move on to the next ad.
            if (!hasMoreAds || internalAdPlaybackStatus == InternalAdPlaybackStatus.FinishedMuted ||
                internalAdPlaybackStatus == InternalAdPlaybackStatus.Skipped ||
                internalAdPlaybackStatus == InternalAdPlaybackStatus.Stopped || internalAdPlaybackStatus == InternalAdPlaybackStatus.Canceled)
            {
                CompleteAdCyclePlayback(internalAdPlaybackStatus);
            }
            else
            {
                var nextAd = this.currentAudioAdCycle.GetAd(currentAdIndex);
                osPluginController.AdUpdated(nextAd);

                if (nextAd.Cached)
                {
                    OnAttemptStartCachedAd?.Invoke(nextAd.TrackingEvents.AttemptStart);
                }

                // playChime is already false here because the first ad has started, so later ads
                // play without the chime.
                coroutineUtility.StartSafeCoroutine(coroutineExecutor,
                    this.playbackController.PlayAd(nextAd, this.targetAudioSource, playChime));
            }
        }

        private void CompleteAdCyclePlayback(InternalAdPlaybackStatus internalAdPlaybackStatus)
        {
            var audioAdCycle = GetAdSequence();
            // Raised before ResetState, so GetAdSequence still sees the sequence. AdUpdated(null)
            // then clears the plugin's current ad.
            this.OnAdCycleCompleted?.Invoke(audioAdCycle, internalAdPlaybackStatus);
            osPluginController.AdUpdated(null);
            ResetState();
        }

        private void ResetState()
        {
            adCycleStarted = false;
            currentAdIndex = 0;
            currentAudioAdCycle = null;
            timerListener?.Stop();
            playChime = true;
            AdRequestInProgress = false;
        }

        /// <summary>
        /// Scans from currentAdIndex for the first non-null slot and moves the index only on
        /// success. It returns false when the sequence is missing or every remaining slot is null.
        /// </summary>
        private bool FindAndAssignNextValidAdIndex()
        {
            if (this.currentAudioAdCycle == null) return false;

            for (var i = currentAdIndex; i < currentAudioAdCycle.NumAdSlots; i++)
            {
                if (currentAudioAdCycle.GetAd(i) == null) continue;
                this.currentAdIndex = i;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Without a sequence, returns the requested unit id once and blanks it, so a second call
        /// yields an empty id. With a sequence, it lists the ids of its ads.
        /// </summary>
        private AdSequence GetAdSequence()
        {
            if (this.currentAudioAdCycle == null)
            {
                var adCycle = new AdSequence(requestedAdUnitId);
                requestedAdUnitId = "";
                return adCycle;
            }

            var adUnitId = this.currentAudioAdCycle.AdUnitId;
            var ads = this.currentAudioAdCycle.Ads.Select(a => a.Id).ToArray();
            return new AdSequence(adUnitId, ads);
        }

        /// <summary>
        /// Detaches from the retrieval and playback events. The listener only loses the
        /// time-remaining handlers.
        /// </summary>
        public void Dispose()
        {
            this.adRetrievalService.OnAdCycleRetrievalCompleted -= OnAdCycleRetrievalCompleted;
            this.adRetrievalService.OnAdInCycleRequestCompleted -= OnAdInCycleRequestCompleted;
            this.adRetrievalService.OnAdRetrievalFailed -= OnAdRetrievalFailed;

            this.playbackController.OnAdPlaybackStarted -= OnAdPlaybackStarted;
            this.playbackController.OnAdPaused -= OnAdPausedInvoked;
            this.playbackController.OnAdResumed -= OnAdResumedInvoked;
            this.playbackController.OnAdPlaybackCompleted -= OnAdPlaybackCompleted;
            if (timerListener != null)
            {
                timerListener.onUpdate -= OnAdCycleTimeRemainingChanged;
            }
        }
    }
}
