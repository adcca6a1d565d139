/*
 * Measures real time since Start with Time.realtimeSinceStartup, so it keeps counting when
 * Time.timeScale is 0, and leaves paused spans out of the result. Pause notes when a pause began,
 * and Resume adds that span to a running total. Stop clears the state, so elapsed time reads 0
 * until Start runs again.
 */
using UnityEngine;
using Calrora.Internal.Interfaces;

namespace Calrora.Internal.Utility
{
    /// <summary>
    /// This class is responsible for measuring elapsed time since it was started.
    /// </summary>
    public class Timer : ITimer
    {
        private float timeOfCountingStarted;
        private bool isCounting;
        private bool isPaused;
        /// <summary>
        /// Total of finished pauses since the last Start.
        /// </summary>
        private float timeInPausedState;
        /// <summary>
        /// Nonzero only while paused; Resume does nothing if it is zero or less.
        /// </summary>
        private float timeOfCountingPaused;

        /// <inheritdoc/>
        public bool IsPaused => isPaused;

        /// <inheritdoc/>
        public void Start()
        {
            timeOfCountingStarted = Time.realtimeSinceStartup;
            isCounting = true;
            timeInPausedState = 0f;
            timeOfCountingPaused = 0f;
            isPaused = false;
        }

        /// <inheritdoc/>
        public void Stop()
        {
            isCounting = false;
            timeInPausedState = 0f;
            timeOfCountingPaused = 0f;
            isPaused = false;
        }

        /// <inheritdoc/>
        public void Pause()
        {
            if (isPaused)
            {
                return;
            }
         
            // A Pause before Start, or a second Pause, is ignored, so the first pause time is
            // kept.
            if (!isCounting)
            {
                return;
            }
            timeOfCountingPaused = Time.realtimeSinceStartup;           
            isPaused = true;
        }

        /// <inheritdoc/>
        public void Resume()
        {
            if (!isPaused)
            {
                return;
            }

            if (!isCounting)
            {
                return;
            }
         
            if (timeOfCountingPaused <= 0)
            {
                return;
            }
         
            isPaused = false;
            // Started at 10 s, paused at 15 s and resumed at 18 s, this adds 3, so at 20 s elapsed
            // is 20 - 10 - 3 = 7.
            timeInPausedState += Time.realtimeSinceStartup - timeOfCountingPaused;
            timeOfCountingPaused = 0f;
        }

        /// <inheritdoc/>
        public float GetElapsedTime()
        {
            if (!isCounting)
            {
                return 0f;
            }

            if (isPaused)
            {
                // While paused, the time stands where the pause began.
                return Mathf.Max(timeOfCountingPaused - timeOfCountingStarted - timeInPausedState, 0f);
            }

            return Mathf.Max(Time.realtimeSinceStartup - timeOfCountingStarted - timeInPausedState, 0f);
        }
    }
}
