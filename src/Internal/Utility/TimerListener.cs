using System;
using System.Collections;
using UnityEngine;

namespace Calrora.Internal.Utility
{
    /// <summary>
    /// Calls onUpdate with (seconds left, fraction left) about every updateFrequency seconds until
    /// duration is reached. It runs as a coroutine on the given MonoBehaviour.
    /// </summary>
    internal class TimerListener
    {   
        private ITimer timer;
        private int updateFrequency;
        private int duration;
        private float lastElapsedTime;
        private MonoBehaviour coroutineExecutor;
        private Coroutine coroutine;

        public Action<float, float> onUpdate;

        /// <summary>
        /// This class is responsible for starting timer and calling update event periodically.
        /// </summary>
        /// <param name="timer">Dependency injection. It can not be null.</param>
        /// <param name="updateFrequency">Update frequency in seconds.</param>
        /// <param name="duration">Total timer duration in seconds.</param>
        /// <param name="coroutineExecutor">Dependency injection. It's used for executing Unity coroutine to apply wait time.</param>
        internal TimerListener(ITimer timer, int updateFrequency, int duration, MonoBehaviour coroutineExecutor)
        {
            this.timer = timer;
            this.updateFrequency = updateFrequency;
            this.duration = duration;
            this.coroutineExecutor = coroutineExecutor;
            lastElapsedTime = 0f;
        }

        /// <summary>
        /// Starts measuring passed time.
        /// </summary>
        public void Start()
        {
            timer?.Start();
            // The coroutine executor's GameObject must be active, or Unity will not start the
            // coroutine.
            coroutine = coroutineExecutor.StartCoroutine(Tick());
        }

        /// <summary>
        /// Pauses measuring passed time.
        /// </summary>
        public void Pause()
        {
            timer?.Pause();
        }

        /// <summary>
        /// Resumes measuring passed time.
        /// </summary>
        public void Resume()
        {
            timer?.Resume();
        }

        /// <summary>
        /// Stops timer.
        /// </summary>
        public void Stop()
        {
            if (coroutine != null)
            {
                coroutineExecutor.StopCoroutine(coroutine);
                coroutine = null;
            }
            
            timer?.Stop();
        }

        /// <summary>
        /// Keep calling update event periodically until timer reaches the total duration.
        /// </summary>
        /// <returns>Suspends the coroutine execution for the provided updateFrequency.</returns>
        private IEnumerator Tick()
        {
            // A duration of zero or less never reports, and Stop runs immediately.
            while (duration > 0)
            {
                if (!timer.IsPaused)
                {
                    var currentElapsedTime = timer.GetElapsedTime();
                    
                    // Math.Round rounds halves to even, so a gap of 0.5 gives 0 and 1.5 gives 2.
                    // Once elapsed time reaches duration, a report fires whatever the gap.
                    if ((int)Math.Round(currentElapsedTime - lastElapsedTime) >= updateFrequency || currentElapsedTime >= duration)
                    {
                        var timeLeft = duration - currentElapsedTime;
                        // Example: duration 30 and elapsed 12 give (18, 0.6). Past the duration
                        // both values clamp to 0, so the last report is (0, 0).
                        onUpdate?.Invoke(Math.Max(0f, timeLeft), Math.Max(0f, timeLeft / duration));
                        lastElapsedTime = currentElapsedTime;
                    }

                    // The loop ends only after a report at or past duration.
                    if (lastElapsedTime >= duration)
                    {
                        break;
                    }
                }
                
                // Waits slightly less than the interval, e.g. 5 gives about 4.83 s, so the rounded
                // gap reaches the interval on every tick. WaitForSeconds uses scaled time, so this
                // loop stalls when Time.timeScale is 0, even though Timer keeps counting.
                yield return new WaitForSeconds(updateFrequency - 1f / 6f);
            }
            
            Stop();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
