/*
 * Drives a banner's countdown number and progress bar from per-frame coroutines run on a supplied
 * MonoBehaviour, holding both still while the pause controller reports pause reasons. Animate
 * either starts a fresh run (Reset, mark active, Continue, then launch both coroutines) or, if a
 * run is already active, only re-bases the timing fields through Continue. The two loops share
 * timing state: only the progress-bar loop measures pauses into timePaused, which the countdown
 * loop also relies on. Only the progress-bar loop and Continue push values out to the banner and,
 * for web views, the OS plugin.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Calrora.Internal
{
    internal class BannerAnimationService : IBannerAnimationService
    {
        private Banner banner;
        /// <summary>
        /// Total bar span in milliseconds, since elapsed seconds are multiplied by 1000 before
        /// being divided by it; it must be above 0.
        /// </summary>
        private float progressBarDuration;
        private float initialProgressbarUpdateTime;
        private float lastProgressbarUpdateTime;
        /// <summary>
        /// Floor for the bar as a fraction of progressBarDuration, e.g. a minimum of 1000 over a
        /// duration of 10000 gives 0.1.
        /// </summary>
        private float progressbarMinimumValue;
        private float currentProgressbarValue;
        private int initialCountdownTime;
        private int currentCountdownTime;
        /// <summary>
        /// Seconds spent paused since the last Continue; both coroutines subtract it, so time spent
        /// paused does not use up bar or countdown time.
        /// </summary>
        private float timePaused;
        private int countdownMinimum;
        private bool animationActive;
        private float initialCountdownUpdateTime;
        private float lastCountdownUpdateTime;
        /// <summary>
        /// Milliseconds left on the bar at the re-base, the starting point that elapsed time is
        /// subtracted from.
        /// </summary>
        private float initialProgressbarRemainingTime;
        private float pauseStartTime;
        private bool wasPaused;
        private MediaType mediaType;

        private Coroutine progressBarUpdateCoroutine;
        private Coroutine countDownUpdateCoroutine;
        private readonly IOsPlugin osPlugin;
        private readonly MonoBehaviour coroutineExecutor;
        private readonly IPauseController pauseController;

        public bool Active => animationActive;

        internal BannerAnimationService(IOsPlugin osPlugin, MonoBehaviour coroutineExecutor, IPauseController pauseController)
        {
            this.osPlugin = osPlugin;
            this.coroutineExecutor = coroutineExecutor;
            this.pauseController = pauseController;
        }

        /// <summary>
        /// Clears the coroutine handles without stopping the coroutines; Stop halts them before
        /// calling this.
        /// </summary>
        private void Reset()
        {
            animationActive = false;
            currentProgressbarValue = 1;
            wasPaused = false;
            pauseStartTime = 0;
            timePaused = 0;
            banner = null;
            progressBarUpdateCoroutine = null;
            countDownUpdateCoroutine = null;
            initialProgressbarRemainingTime = 0;
        }

        private void Start(Banner banner, MediaType mediaType, long progressBarDuration, long progressBarTime, long progressBarMinimum, int countdownTime, int countdownMinimum)
        {
            // Rejects input that would divide by a zero or negative duration in Continue and
            // UpdateProgressbar, a negative countdown, or a banner whose Countdown check fails.
            if (banner == null || !banner.Countdown || progressBarDuration <= 0 || countdownTime < 0)
            {
                return;
            }

            Reset();
            animationActive = true;
            // Continue runs before the coroutines start, so the banner shows its first values at
            // once.
            Continue(banner, mediaType, progressBarDuration, progressBarTime, progressBarMinimum, countdownTime, countdownMinimum);

            if (countDownUpdateCoroutine != null)
            {
                coroutineExecutor.StopCoroutine(countDownUpdateCoroutine);
            }
            countDownUpdateCoroutine = coroutineExecutor.StartCoroutine(UpdateCountdown());

            if (progressBarUpdateCoroutine != null)
            {
                coroutineExecutor.StopCoroutine(progressBarUpdateCoroutine);
            }
            progressBarUpdateCoroutine = coroutineExecutor.StartCoroutine(UpdateProgressbar());
        }

        private void Continue(Banner banner, MediaType mediaType, long progressBarDuration, long progressBarTime, long progressBarMinimum, int countdownTime, int countdownMinimum)
        {
            // Also returns when no run is active, so values are only applied after Start has set
            // animationActive.
            if (banner == null || !banner.Countdown || progressBarDuration <= 0 || countdownTime < 0 || !animationActive)
            {
                return;
            }

            // Pause time gathered before the re-base is dropped, because all elapsed times are now
            // measured afresh from this moment.
            timePaused = 0;
            // A pause in effect now counts from the re-base.
            pauseStartTime = Time.time;
            this.banner = banner;
            this.mediaType = mediaType;
            this.progressBarDuration = progressBarDuration;
            progressbarMinimumValue = Math.Max(0, progressBarMinimum) / (float)progressBarDuration;
            initialProgressbarRemainingTime = progressBarTime;
            // Fraction of the bar left, e.g. 5000 of 10000 ms gives 0.5.
            currentProgressbarValue = progressBarTime == progressBarDuration ? 1 : (float)progressBarTime / progressBarDuration;
            initialProgressbarUpdateTime = Time.time;
            lastProgressbarUpdateTime = Time.time;

            this.countdownMinimum = Math.Max(0, countdownMinimum);
            initialCountdownTime = countdownTime;
            currentCountdownTime = countdownTime;
            initialCountdownUpdateTime = Time.time;
            lastCountdownUpdateTime = Time.time;
            UpdateBanner();
        }

        public void Animate(Banner banner, MediaType mediaType, long progressBarDuration, long progressBarTime, long progressBarMinimum, int countdownTime, int countdownMinimum)
        {
            // A call during an active run keeps the coroutines running and only swaps in new
            // values and timing origins.
            if (animationActive)
            {
                Continue(banner, mediaType, progressBarDuration, progressBarTime, progressBarMinimum, countdownTime, countdownMinimum);
            }
            else
            {
                Start(banner, mediaType, progressBarDuration, progressBarTime, progressBarMinimum, countdownTime, countdownMinimum);
            }
        }

        public void Stop()
        {
            // Each handle is stopped and cleared separately, and only when an executor exists.
            if (progressBarUpdateCoroutine != null && coroutineExecutor != null)
            {
                coroutineExecutor.StopCoroutine(progressBarUpdateCoroutine);
                progressBarUpdateCoroutine = null;
            }

            if (countDownUpdateCoroutine != null && coroutineExecutor != null)
            {
                coroutineExecutor.StopCoroutine(countDownUpdateCoroutine);
                countDownUpdateCoroutine = null;
            }
            Reset();
        }

        private void UpdateBanner()
        {
            if (mediaType == MediaType.WebView)
            {
                // Values are floored at 0 before they reach either display.
                osPlugin.OnAdCountdownUpdated(Math.Max(currentCountdownTime, 0), Math.Max(currentProgressbarValue, 0));
            }
            // The banner's own countdown runs for a web view too, since a failed web view falls
            // back to the banner's texture.
            banner.Countdown.UpdateCountdown(Math.Max(currentCountdownTime, 0), Math.Max(currentProgressbarValue, 0));
        }

        private IEnumerator UpdateProgressbar()
        {
            while (true)
            {
                if (animationActive)
                {
                    // While paused, the bar is frozen and the pause start is noted once; on
                    // resume, the pause length is added to timePaused.
                    if (pauseController.HasPauseReasons)
                    {
                        // pause was started; remember when
                        if (!wasPaused)
                        {
                            pauseStartTime = Time.time;
                            wasPaused = true;
                        }
                        yield return null;      // skip frame and check pause status in the next one
                        continue;
                    }
                    else
                    {
                        // pause ended; update time paused
                        if (wasPaused)
                        {
                            timePaused += Time.time - pauseStartTime;
                            wasPaused = false;
                        }
                    }
                    // Uses the previous frame's time, so the bar trails by one frame. E.g. 5000 of
                    // 10000 ms left, 2.5 s since the re-base with 0.5 s paused: elapsed is 2000 ms
                    // and the target is 0.3.
                    float elapsedMs = ((lastProgressbarUpdateTime - initialProgressbarUpdateTime - timePaused) * 1000);
                    float target = (initialProgressbarRemainingTime - elapsedMs) / progressBarDuration;
                    // Math.Min stops the bar rising within a run; only Continue can raise it.
                    currentProgressbarValue = Math.Min(currentProgressbarValue, target);
                    if (currentProgressbarValue <= progressbarMinimumValue)
                    {
                        currentProgressbarValue = progressbarMinimumValue;
                    }
                    lastProgressbarUpdateTime = Time.time;
                    UpdateBanner();
                }
                yield return null;
            }
        }

        private IEnumerator UpdateCountdown()
        {
            while (true)
            {
                // Skips whole frames while paused and relies on the progress-bar loop to add up
                // timePaused.
                if (animationActive && !pauseController.HasPauseReasons)
                {
                    /* Another approach is to use coroutine directly for countdown: WaitForSeconds(1).
                     * However, that counts only real time and not the time paused, so elapsed time is tracked manually.
                    */
                    currentCountdownTime = Math.Min(currentCountdownTime, 
                        initialCountdownTime + (int)Math.Round(timePaused) - (int)Math.Round((lastCountdownUpdateTime - initialCountdownUpdateTime)));
                    // E.g. countdown 10, 4.6 s since the re-base with 1.4 s paused: 10 + 1 - 5
                    // gives 6. The new value is shown only on the next UpdateBanner call.
                    if (currentCountdownTime <= countdownMinimum)
                    {
                        currentCountdownTime = countdownMinimum;
                    }
                    lastCountdownUpdateTime = Time.time;
                }
                yield return null;
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
