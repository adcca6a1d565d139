/*
 * Plays one audio ad at a time as a Unity coroutine. PlayAd waits until no pause reasons remain,
 * can play a chime first, then plays the ad clip and polls a timer each frame to raise progress
 * callbacks, the one-second-remaining event and skip or mute button availability. CancelAd, SkipAd
 * and StopAd only set flags that the running coroutine reads on its next frame. CompletePlayback
 * turns those flags into a final status and resets the shared state. Pause controller events pause
 * and resume the timer and AudioSource while the ad plays.
 */
using Calrora.Internal.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calrora.Internal
{
    internal class PlaybackController : IPlaybackController
    {
        /// <summary>
        /// Loaded once in the constructor with Resources.Load, which gives null if no asset is
        /// found at this path; a null chime makes PlayAd skip the chime even when one is requested.
        /// </summary>
        private const string ChimeAssetPath = "Audio/calrora-chime-soft";

        public event Action<IInternalAudioAd> OnAdPlaybackStarted;
        public event Action<IInternalAudioAd> OnAdReadyToPlay;
        public event Action<InternalAdPlaybackStatus> OnAdPlaybackCompleted;
        public event Action OnOneSecondRemainingInAd;
        public event Action OnSkipButtonAvailable;
        public event Action OnMuteButtonAvailable;
        public event Action<AdPauseReason> OnAdPaused;
        public event Action OnAdResumed;
        public event Action OnAdMuted;
        public event Action OnAdUnmuted;

        public bool AdHasBegunPlaying { get; private set; }
        public IInternalAudioAd AudioAd { get; private set; }
        public bool ChimeIsPlaying { get; private set; }

        /// <summary>
        /// True while either volume-related pause reason is active; a skippable ad is then canceled
        /// or skipped instead of waiting or pausing.
        /// </summary>
        private bool DeviceVolumeInaudible =>
            pauseController.HasPauseReason(AdPauseReason.PhoneMuted) ||
            pauseController.HasPauseReason(AdPauseReason.PhoneVolumeLowered);

        /// <summary>
        /// Entries live across ads. PlayAd resets them at its start so each one can fire again for
        /// the new ad.
        /// </summary>
        private readonly List<AdProgressCallback> adProgressCallbacks = new List<AdProgressCallback>();

        private readonly MonoBehaviour coroutineExecutor;
        private readonly IOsPlugin osPlugin;
        private readonly IPauseController pauseController;
        private readonly AudioClip chime;
        private readonly ICalroraSettings calroraSettings;
        /// <summary>
        /// Counts chime time plus ad time. It is paused with the ad, so elapsed time, progress and
        /// button delays all freeze during a pause.
        /// </summary>
        private readonly ITimer elapsedPlayback;
        private readonly IGifHandler gifHandler;
        private readonly ISessionRepository sessionRepository;
        private readonly ICoroutineUtility coroutineUtility;
        private readonly IExceptionHandler exceptionHandler;

        /// <summary>
        /// Assigned by each PlayAd call that passes the null check. CompletePlayback, MuteAd and
        /// UnmuteAd use it without a null check.
        /// </summary>
        private AudioSource audioSource;
        private bool isSkipButtonAvailable;
        private bool isMuteButtonAvailable;
        private bool adIsPaused;
        private bool adSkipped;
        private bool adMuted;
        private bool adCanceled;
        private bool adStopped;

        internal PlaybackController(
            MonoBehaviour coroutineExecutor, IOsPlugin osPlugin, IPauseController pauseController,
            ICalroraSettings calroraSettings, IGifHandler gifHandler, ISessionRepository sessionRepository,
            ICoroutineUtility coroutineUtility, IExceptionHandler exceptionHandler)
        {
            this.coroutineExecutor = coroutineExecutor;
            this.osPlugin = osPlugin;
            this.pauseController = pauseController;
            this.calroraSettings = calroraSettings;
            this.gifHandler = gifHandler;
            this.sessionRepository = sessionRepository;
            this.coroutineUtility = coroutineUtility;
            this.exceptionHandler = exceptionHandler;
            // These subscriptions are undone in OnDestroy, which does that only while an ad has
            // begun playing.
            pauseController.OnFirstPauseReasonAdded += OnFirstPauseReasonAdded;
            pauseController.OnAllPauseReasonsRemoved += OnAllPauseReasonsRemoved;
            pauseController.OnAdPauseReasonAdded += OnAdPauseReasonAdded;
            gifHandler.OnGifReady += OnGifMediaTypeReady;
            chime = Resources.Load<AudioClip>(ChimeAssetPath);
            elapsedPlayback = new Timer();
        }

        /// <summary>
        /// Must run as a coroutine. Each yield waits one frame, and all waiting and playback happen
        /// inside this single enumerator.
        /// </summary>
        public IEnumerator PlayAd(IInternalAudioAd audioAd, AudioSource audioSource, bool playChime = false)
        {
            // Cleared on entry, so a CancelAd made before this call has no effect on it.
            adCanceled = false;
            if (AdHasBegunPlaying)
            {
                AMDebug.Log("Can't play ad, ad is already playing.");
                yield break;
            }

            // Tags errors with this ad's id; CompletePlayback clears it.
            exceptionHandler.CurrentAdId = audioAd.Id;

            // The failure status is raised before the throw, so listeners learn the outcome even
            // though the coroutine ends with an exception.
            if (audioSource == null)
            {
                AMDebug.LogError("Ad failed to play, AudioSource reference is null.");
                OnAdPlaybackCompleted?.Invoke(InternalAdPlaybackStatus.PlaybackFailed);
                throw new AudioPlayerStartFailureException();
            }

            if (sessionRepository.GetDisableMixer())
            {
                // A null mixer group sends the source straight to the listener, bypassing any
                // mixer.
                audioSource.outputAudioMixerGroup = null;
            }
            // With these set, the ad keeps sounding when AudioListener.pause is true or
            // AudioListener.volume is lowered.
            audioSource.ignoreListenerPause = true;
            audioSource.ignoreListenerVolume = true;
            AudioAd = audioAd;
            this.audioSource = audioSource;
            // Starts at zero, so the first button check below treats a skip or mute delay of 0 as
            // already reached.
            var elapsedPlaybackCached = 0f;
            // Total length comes from the ad's Duration, not from the clip, and grows by the
            // chime's length if a chime plays.
            var audioClipLength = audioAd.Duration;

            ResetPercentageCompleteCallbacks();

            OnAdReadyToPlay?.Invoke(audioAd);

            // A skippable ad on a muted or quiet device is canceled before any waiting. It ends
            // with the Canceled status and never sets AdHasBegunPlaying.
            if (AudioAd.IsSkippable && DeviceVolumeInaudible)
            {
                adCanceled = true;
            }

            if (pauseController.HasPauseReasons)
            {
                pauseController.LogPauseReasonsWarningMessage();
            }

            // Checks once per frame. The loop is left when every pause reason clears, or when
            // CancelAd or OnAdPauseReasonAdded sets adCanceled.
            while (pauseController.HasPauseReasons && !adCanceled)
            {
                yield return null;
            }

            if (adCanceled)
            {
                CompletePlayback();
                yield break;
            }

            SetAudioFocus(true);

            AMDebug.Log("Ad playback started.");
            OnAdPlaybackStarted?.Invoke(audioAd);
            // Set only after the started event. From here on SkipAd, MuteAd, StopAd and the pause
            // handlers act on this ad.
            AdHasBegunPlaying = true;

            // Started before the chime so the chime's time counts toward audioClipLength.
            elapsedPlayback.Start();

            if (gifHandler.CurrentGifPlaybackState != GifPlaybackState.InitialFrameDecoded)
            {
                gifHandler.TryStartPlayback();
            }

            ShowSkipOrMuteButtonIfRequirementsMet(audioAd, elapsedPlaybackCached);

            var chimeLength = 0f;
            // Example: a 1.5 s chime and a 30 s ad make the main loop run until 31.5 s of timer
            // time have passed.
            if (chime != null & playChime)
            {
                chimeLength = chime.length;
                audioClipLength += chimeLength;

                audioSource.clip = chime;
                audioSource.Play();

                ChimeIsPlaying = true;
                // Skip or stop ends the chime early. A pause stops the timer, so this wait simply
                // lasts longer.
                while (!adSkipped && !adStopped && elapsedPlayback.GetElapsedTime() < chimeLength)
                {
                    yield return null;
                }
                ChimeIsPlaying = false;
            }

            audioSource.clip = audioAd.AudioClip;
            // If a pause arrived during the chime, the clip is assigned but not started;
            // OnAllPauseReasonsRemoved starts it later.
            if (!adIsPaused)
            {
                audioSource.Play();
            }

            bool oneSecondRemainingFired = false;
            // A pause does not leave this loop. It only skips the per-frame updates, and the
            // paused timer keeps elapsed time from reaching the end.
            while (!adSkipped && !adStopped && elapsedPlayback.GetElapsedTime() < audioClipLength)
            {
                if (!adIsPaused)
                {
                    elapsedPlaybackCached = elapsedPlayback.GetElapsedTime();
                    // Example: total 31.5 s, elapsed 30.6 s leaves 0.9 s, so the event fires once
                    // and the flag blocks repeats.
                    if (!oneSecondRemainingFired && (audioClipLength - elapsedPlaybackCached) <= 1f)
                    {
                        oneSecondRemainingFired = true;
                        OnOneSecondRemainingInAd?.Invoke();
                    }
                    // Receives total elapsed time, chime included. The button delays are therefore
                    // measured from the start of the chime.
                    ShowSkipOrMuteButtonIfRequirementsMet(audioAd, elapsedPlaybackCached);
                    // The chime is subtracted here, so progress callbacks measure only the ad
                    // itself.
                    FirePercentageCompleteCallbacksIfReachedPercentageCompleted(elapsedPlaybackCached - chimeLength);
                }

                yield return null;
            }

            // Reached when the loop ends through skip, stop or the full length. The status comes
            // from the flags set at that point.
            CompletePlayback();
        }

        /// <summary>
        /// The no-ad warning does not stop the flag being set; an ad already playing is not
        /// canceled. PlayAd only reads the flag while waiting for pause reasons to clear, before
        /// playback begins.
        /// </summary>
        public void CancelAd()
        {
            if (AudioAd == null)
            {
                AMDebug.LogWarning("Can't cancel ad, there is no ad ready to play.");
            }

            if (AdHasBegunPlaying)
            {
                AMDebug.LogWarning("Can't cancel ad, the ad is already playing.");
                return;
            }

            adCanceled = true;
        }

        /// <summary>
        /// Only sets a flag. The playback loop exits on its next frame, and the result is Skipped
        /// unless a stop was also requested.
        /// </summary>
        public void SkipAd()
        {
            if (!AdHasBegunPlaying)
            {
                AMDebug.LogWarning("Can't skip ad, there is no ad playing.");
                return;
            }

            if (!AudioAd.IsSkippable)
            {
                AMDebug.LogWarning("Can't skip a non skippable ad.");
                return;
            }

            adSkipped = true;
        }

        /// <summary>
        /// Mutes the AudioSource but leaves the timer running. The ad plays out and reports
        /// FinishedMuted unless it is skipped or stopped first.
        /// </summary>
        public void MuteAd()
        {
            if (!AdHasBegunPlaying)
            {
                AMDebug.LogWarning("Can't mute ad, there is no ad playing.");
                return;
            }

            if (!AudioAd.IsMuteable)
            {
                AMDebug.LogWarning("Can't mute a non muteable ad.");
                return;
            }

            if (adMuted)
            {
                AMDebug.LogWarning("Can't mute an ad that is already muted.");
                return;
            }

            audioSource.mute = true;
            adMuted = true;
            OnAdMuted?.Invoke();
        }

        public void UnmuteAd()
        {
            if (!AdHasBegunPlaying)
            {
                AMDebug.LogWarning("Can't unmute ad, there is no ad playing.");
                return;
            }

            if (!AudioAd.IsMuteable)
            {
                AMDebug.LogWarning("Can't unmute a non muteable ad.");
                return;
            }

            if (!adMuted)
            {
                AMDebug.LogWarning("Can't unmute an ad that is not muted.");
                return;
            }

            audioSource.mute = false;
            adMuted = false;
            OnAdUnmuted?.Invoke();
        }

        /// <summary>
        /// Stopped ranks highest in GetAdPlaybackResult, so it wins over a skip or mute in the same
        /// ad.
        /// </summary>
        public void StopAd()
        {
            if (!AdHasBegunPlaying)
            {
                AMDebug.LogWarning("Can't stop ad, there is no ad playing.");
                return;
            }
            adStopped = true;
        }

        /// <summary>
        /// Acts only mid-playback. It releases focus, drops the event subscriptions and reports
        /// Stopped without calling CompletePlayback.
        /// </summary>
        public void OnDestroy()
        {
            if (!AdHasBegunPlaying)
            {
                return;
            }

            SetAudioFocus(false);

            if (pauseController != null)
            {
                pauseController.OnFirstPauseReasonAdded -= OnFirstPauseReasonAdded;
                pauseController.OnAllPauseReasonsRemoved -= OnAllPauseReasonsRemoved;
                pauseController.OnAdPauseReasonAdded -= OnAdPauseReasonAdded;
            }
            if (gifHandler != null)
            {
                gifHandler.OnGifReady -= OnGifMediaTypeReady;
            }
            OnAdPlaybackCompleted?.Invoke(InternalAdPlaybackStatus.Stopped);
        }

        /// <summary>
        /// adProgress is a fraction of the ad's Duration and is accepted within 0 to 1 inclusive.
        /// Duplicate registrations are kept as separate entries.
        /// </summary>
        public void RegisterPlaybackCallback(Action callback, float adProgress, bool setByDeveloper)
        {
            if (callback == null)
            {
                AMDebug.Log($"Can't listen for ad progress at {adProgress}, callback is null.");
                return;
            }

            if (adProgress < 0 || adProgress > 1)
            {
                AMDebug.Log($"Can't listen for ad progress at {adProgress}, is an invalid amount.");
                return;
            }

            adProgressCallbacks.Add(new AdProgressCallback(adProgress, callback, setByDeveloper));
        }

        /// <summary>
        /// Removes every entry holding this callback, whatever progress value it was registered
        /// with.
        /// </summary>
        public void UnregisterPlaybackCallback(Action callback)
        {
            if (callback == null)
            {
                AMDebug.Log("Can't unregister playback callback, callback is null.");
                return;
            }

            adProgressCallbacks.RemoveAll(adProgressCallback => adProgressCallback.HasCallback(callback));
        }

        private void OnGifMediaTypeReady()
        {
            if (!AdHasBegunPlaying)
            {
                return;
            }
            gifHandler.TryStartPlayback();
        }

        private void FirePercentageCompleteCallbacksIfReachedPercentageCompleted(float elapsedPlayback)
        {
            // Progress is a fraction of Duration, with the chime's time left out. For example,
            // 15 s elapsed on a 30 s ad gives 0.5. A callback may register or unregister others,
            // so a copy of the list is walked.
            var percentageCompleted = elapsedPlayback / AudioAd.Duration;
            foreach (var callback in adProgressCallbacks.ToArray())
            {
                callback.FireIfReachedPercentageCompleted(percentageCompleted);
            }
        }

        /// <summary>
        /// Lets each registered callback fire again for the next ad.
        /// </summary>
        private void ResetPercentageCompleteCallbacks()
        {
            foreach (var callback in adProgressCallbacks)
            {
                callback.Reset();
            }
        }

        private void CompletePlayback()
        {
            // Computed before the flags below are cleared, because GetAdPlaybackResult reads them.
            // adCanceled is left set here; PlayAd clears it on entry.
            var result = GetAdPlaybackResult();
            AdHasBegunPlaying = false;
            AudioAd = null;
            adSkipped = false;
            adMuted = false;
            adIsPaused = false;
            adStopped = false;
            isMuteButtonAvailable = false;
            isSkipButtonAvailable = false;
            audioSource.mute = false;
            audioSource.clip = null;
            ChimeIsPlaying = false;
            audioSource.Stop();
            elapsedPlayback.Stop();
            gifHandler.ResetData();
            // Clears a pause made through the pause method, so it cannot hold up the next ad's
            // wait loop.
            pauseController.RemovePauseReason(AdPauseReason.PauseMethodCalled);
            SetAudioFocus(false);
            exceptionHandler.CurrentAdId = null;
            exceptionHandler.CurrentAdRequestId = null;
            OnAdPlaybackCompleted?.Invoke(result);
        }

        /// <summary>
        /// Checked in this priority: stopped, canceled, skipped, muted, then finished. For example,
        /// an ad muted and then skipped reports Skipped.
        /// </summary>
        private InternalAdPlaybackStatus GetAdPlaybackResult()
        {
            if (adStopped)
            {
                AMDebug.Log("Ad stopped.");
                return InternalAdPlaybackStatus.Stopped;
            }
            else if (adCanceled)
            {
                AMDebug.Log("Ad cancelled.");
                return InternalAdPlaybackStatus.Canceled;
            }
            else if (adSkipped)
            {
                AMDebug.Log("Ad skipped.");
                return InternalAdPlaybackStatus.Skipped;
            }
            else if (adMuted)
            {
                AMDebug.Log("Ad finished muted.");
                return InternalAdPlaybackStatus.FinishedMuted;
            }

            AMDebug.Log("Ad finished.");
            return InternalAdPlaybackStatus.Finished;
        }

        /// <summary>
        /// Runs only when the set of pause reasons goes from empty to non-empty, and does nothing
        /// before playback begins.
        /// </summary>
        private void OnFirstPauseReasonAdded(AdPauseReason adPauseReason)
        {
            if (!AdHasBegunPlaying)
            {
                return;
            }

            // A skippable ad is not paused while the device volume is inaudible.
            if (AudioAd.IsSkippable && DeviceVolumeInaudible)
            {
                return;
            }

            adIsPaused = true;
            elapsedPlayback.Pause();
            audioSource.Pause();
            AMDebug.Log($"Ad paused due to: {adPauseReason}.");
            OnAdPaused?.Invoke(adPauseReason);
        }

        /// <summary>
        /// Runs for every reason added, not just the first one.
        /// </summary>
        private void OnAdPauseReasonAdded(AdPauseReason adPauseReason)
        {
            if (adPauseReason == AdPauseReason.PauseMethodCalled && !AdHasBegunPlaying)
            {
                // Removed at once so this reason cannot keep a later PlayAd waiting in its pause
                // loop.
                pauseController.RemovePauseReason(AdPauseReason.PauseMethodCalled);
                AMDebug.LogWarning("Can't pause ad, no ad is playing.");
                return;
            }

            // When the volume becomes inaudible for a skippable ad, a playing ad is skipped. An ad
            // still waiting in PlayAd is canceled instead, which ends the wait loop.
            var skippableAndMute = AudioAd != null && AudioAd.IsSkippable && DeviceVolumeInaudible;
            if (skippableAndMute)
            {
                if (AdHasBegunPlaying)
                {
                    SkipAd();
                }
                else if (AudioAd != null)
                {
                    CancelAd();
                }
                return;
            }
        }

        /// <summary>
        /// Restarts the timer and audio. If the source is still not playing after Play, it tries
        /// once more on the next frame.
        /// </summary>
        private void OnAllPauseReasonsRemoved()
        {
            if (!AdHasBegunPlaying)
            {
                return;
            }

            adIsPaused = false;
            elapsedPlayback.Resume();
            audioSource.Play();
            if (!audioSource.isPlaying)
            {
                coroutineUtility.StartSafeCoroutine(coroutineExecutor, WaitAFrameThenPlayAudioSource());
            }
            // The resumed event is sent a frame later and dropped if, by then, the ad has ended,
            // been skipped or been paused again.
            coroutineUtility.StartSafeCoroutine(coroutineExecutor, WaitAFrameThenFireAdResumedEvent());
        }

        private IEnumerator WaitAFrameThenPlayAudioSource()
        {
            yield return null;

            // Plays only if the ad is still running, not paused, and the source has not already
            // started.
            if (!(AdHasBegunPlaying && !adIsPaused) || audioSource.isPlaying)
            {
                yield break;
            }
            audioSource.Play();
        }

        private IEnumerator WaitAFrameThenFireAdResumedEvent()
        {
            yield return null;

            if (!AdHasBegunPlaying)
            {
                yield break;
            }

            if (AudioAd == null)
            {
                AMDebug.Log("AudioAd is null, which means the Audio Ad object has been destroyed.");
                yield break;
            }

            if (adSkipped)
            {
                yield break;
            }

            if (adIsPaused)
            {
                yield break;
            }

            AMDebug.Log("Ad resumed.");
            OnAdResumed?.Invoke();
        }

        /// <summary>
        /// A muteable ad gets only the mute button path, even when it is also skippable.
        /// </summary>
        private void ShowSkipOrMuteButtonIfRequirementsMet(IInternalAudioAd audioAd, float elapsedPlayback)
        {
            if (AudioAd.IsMuteable)
            {
                ShowMuteButtonIfRequirementsMet(audioAd, elapsedPlayback);
            }
            else if (AudioAd.IsSkippable)
            {
                ShowSkipButtonIfRequirementsMet(audioAd, elapsedPlayback);
            }
        }

        private void ShowSkipButtonIfRequirementsMet(IInternalAudioAd audioAd, float elapsedPlayback)
        {
            if (isSkipButtonAvailable)
            {
                return;
            }

            // Delays are in milliseconds. If the ad's Duration does not exceed the delay, the
            // button is never offered. Example: SkipDelay 5000 gives 5 s, so a 30 s ad offers skip
            // once 5 s of timer time have passed.
            if (AudioAd.Duration <= (AudioAd.Features.SkipDelay / 1000f))
            {
                return;
            }

            if (elapsedPlayback >= (AudioAd.Features.SkipDelay / 1000f) && AudioAd.IsSkippable)
            {
                isSkipButtonAvailable = true;
                OnSkipButtonAvailable?.Invoke();
            }
        }

        private void ShowMuteButtonIfRequirementsMet(IInternalAudioAd audioAd, float elapsedPlayback)
        {
            if (isMuteButtonAvailable)
            {
                return;
            }

            // Same rule as the skip check. For example, a MuteDelay of 40000 on a 30 s ad means no
            // mute button for that ad.
            if (AudioAd.Duration <= (AudioAd.Features.MuteDelay / 1000f))
            {
                return;
            }

            if (elapsedPlayback >= (AudioAd.Features.MuteDelay / 1000f) && AudioAd.IsMuteable)
            {
                isMuteButtonAvailable = true;
                OnMuteButtonAvailable?.Invoke();
            }
        }

        private void SetAudioFocus(bool focus)
        {
            // On Android with MuteOtherAudioSources set, the focus call is skipped both when
            // playback starts and when it ends.
            if (calroraSettings.MuteOtherAudioSources && Application.platform == RuntimePlatform.Android)
            {
                return;
            }
            osPlugin.SetAudioFocus(focus);
        }
    }
}
