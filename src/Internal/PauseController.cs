/*
 * Keeps the set of reasons an ad is paused for and turns changes in that set into pause and resume
 * callbacks. Adding a reason that is already present, or removing one that is absent, does
 * nothing, so callers can repeat calls freely. OnAdPauseReasonAdded and OnAdPauseReasonRemoved
 * fire for each real change. OnFirstPauseReasonAdded fires only when the set goes from empty to
 * one reason, and OnAllPauseReasonsRemoved only when it becomes empty again.
 */
using System;
using System.Collections.Generic;
using Calrora.Internal.Utility;

namespace Calrora.Internal
{
    public class PauseController : IPauseController
    {
        private readonly List<AdPauseReason> adPauseReasons = new List<AdPauseReason>();

        public bool HasPauseReasons => adPauseReasons.Count > 0;

        public Action<AdPauseReason> OnAdPauseReasonAdded { get; set; }
        public Action<AdPauseReason> OnAdPauseReasonRemoved { get; set; }

        public bool HasPauseReason(AdPauseReason pauseReason) => adPauseReasons.Contains(pauseReason);
        
        public Action<AdPauseReason> OnFirstPauseReasonAdded { get; set; }
        public Action OnAllPauseReasonsRemoved { get; set; }
        
        ///<inheritdoc cref="IPauseController.AddPauseReason"/>
        public void AddPauseReason(AdPauseReason pauseReason)
        {
            if (adPauseReasons.Contains(pauseReason))
                return;

            // Captured before Add, since HasPauseReasons is true afterwards; the per-reason
            // callback runs before the pause callback.
            var isFirstPauseReason = !HasPauseReasons;
            adPauseReasons.Add(pauseReason);

            OnAdPauseReasonAdded?.Invoke(pauseReason);
            if (isFirstPauseReason)
                PauseAd(pauseReason);
        }

        ///<inheritdoc cref="IPauseController.RemovePauseReason"/>
        public void RemovePauseReason(AdPauseReason pauseReason)
        {
            if (!adPauseReasons.Contains(pauseReason))
                return;

            adPauseReasons.Remove(pauseReason);
            OnAdPauseReasonRemoved?.Invoke(pauseReason);

            if (adPauseReasons.Count == 0)
                ResumeAd();
        }

        public void LogPauseReasonsWarningMessage()
        {
            foreach (var pauseReason in adPauseReasons)
            {
                pauseReason.LogWarningMessage();
            }
        }

        private void PauseAd(AdPauseReason pauseReason)
        {
            OnFirstPauseReasonAdded?.Invoke(pauseReason);
        }

        private void ResumeAd()
        {
            OnAllPauseReasonsRemoved?.Invoke();
        }
    }
}
