using System;

namespace Calrora.Internal
{
    /// <summary>
    /// Keeps the set of reasons for which the ad is held paused.
    /// </summary>
    public interface IPauseController
    {
        bool HasPauseReasons { get; }
        bool HasPauseReason(AdPauseReason pauseReason);
        /// <summary>
        /// Adds a reason; the first reason held pauses the ad.
        /// </summary>
        void AddPauseReason(AdPauseReason pauseReason);
        /// <summary>
        /// Removes a reason; the ad resumes when none is left.
        /// </summary>
        void RemovePauseReason(AdPauseReason pauseReason);
        void LogPauseReasonsWarningMessage();
        Action<AdPauseReason> OnAdPauseReasonAdded { get; set; }
        Action<AdPauseReason> OnAdPauseReasonRemoved { get; set; }
        Action<AdPauseReason> OnFirstPauseReasonAdded { get; set; }
        Action OnAllPauseReasonsRemoved { get; set; }
    }
}
