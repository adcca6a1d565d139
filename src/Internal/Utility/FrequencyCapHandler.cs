/*
 * Counts ad impressions for each unit id within a time window and clears all counts when the
 * window ends. The window length is read from the session repository's frequency cap settings. The
 * first impression counted while no window is running starts a coroutine on the supplied
 * MonoBehaviour, which polls the timer once per frame. When the elapsed time reaches the duration,
 * the timer stops, the counts are cleared, the coroutine handle is set to null so the next
 * impression opens a new window, and OnFrequencyCapTimerReset fires. Dispose stops a running
 * coroutine and clears the counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Calrora.Internal.Utility
{
    public class FrequencyCapHandler : IFrequencyCapHandler, IDisposable
    { 
        private readonly ISessionRepository sessionRepository;
        private readonly Dictionary<string, int> unitImpressions = new();
        private readonly ITimer timer;
        private readonly MonoBehaviour coroutineRunner;
        /// <summary>
        /// Null means no window is running; UpdateImpressions uses this to decide whether to start
        /// one.
        /// </summary>
        private Coroutine timerCoroutine;
        
        public FrequencyCapHandler(ISessionRepository sessionRepository, MonoBehaviour coroutineRunner,
            ITimer timer = null)
        {
            this.sessionRepository = sessionRepository;
            this.coroutineRunner = coroutineRunner;
            // Falls back to a new Timer when the caller injects none.
            this.timer = timer ?? new Timer();
        }

        public event Action OnFrequencyCapTimerReset;
        
        public void UpdateImpressions(string unitId)
        {
            if (string.IsNullOrEmpty(unitId))
                return;
            
            var frequencyCapSettings = sessionRepository.GetFrequencyCapSettings();
            
            // With no settings, or a duration of zero or less, the impression is not counted at
            // all, so the counts stay at zero.
            if (frequencyCapSettings == null || frequencyCapSettings.durationInSeconds <= 0f)
                return;
            
            // Start timer on first impression
            if (coroutineRunner && timerCoroutine == null)
            {
                try
                {
                    // If StartCoroutine throws, timerCoroutine stays null, so the next impression
                    // tries again; the current impression is still counted below.
                    timerCoroutine = coroutineRunner.StartCoroutine(TimerLoop(frequencyCapSettings.durationInSeconds));
                }
                catch (Exception ex)
                {
                    AMDebug.LogDebug($"Failed to start frequency cap timer: {ex.Message}");
                }
            }

            // Adds one to the unit's count, starting at 1 for a unit not seen yet. For example, a
            // count of 2 becomes 3.
            unitImpressions[unitId] =
                unitImpressions.ContainsKey(unitId) ? unitImpressions[unitId] + 1 : 1;
        }

        private IEnumerator TimerLoop(double durationInSeconds) {
            timer.Start();
            
            // The duration is fixed when the window starts; a settings change made later only
            // affects the next window.
            float targetDurationSeconds = (float)durationInSeconds;
            
            // Wait until the target time elapses
            while (timer.GetElapsedTime() < targetDurationSeconds)
            {
                yield return null; // Wait for next frame
            }
            
            ResetAllCounters();
        }
        
        private void ResetAllCounters()
        {
            AMDebug.LogDebug("Frequency cap counters have been reset.");
            
            // Stop timer
            timer.Stop();
            // Clearing the handle here is what allows the next UpdateImpressions call to start a
            // fresh window.
            timerCoroutine = null;
            
            unitImpressions.Clear();
            
            // Fires after the counts are cleared, so handlers read zero totals.
            OnFrequencyCapTimerReset?.Invoke();
        }
        
        public void Dispose()
        {
            try
            {
                // Stop coroutine if running
                if (timerCoroutine != null && coroutineRunner != null && coroutineRunner.gameObject != null)
                {
                    coroutineRunner.StopCoroutine(timerCoroutine);
                    timerCoroutine = null;
                }
            }
            catch (Exception ex)
            {
                AMDebug.LogDebug($"Error during FrequencyCapHandler disposal: {ex.Message}");
            }
            
            unitImpressions.Clear();
        }

        /// <summary>
        /// Sums the counts of all units; returns 0 when nothing has been counted.
        /// </summary>
        public int GetTotalAdCounts() => unitImpressions.Values.Sum();

        /// <summary>
        /// Returns 0 for a unit id with no counted impressions.
        /// </summary>
        public int GetAdCountForUnit(string unitId) => unitImpressions.ContainsKey(unitId) ? unitImpressions[unitId] : 0;
    }
}
