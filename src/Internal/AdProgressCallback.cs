/*
 * Runs a callback once per ad playback, when the reported progress first reaches a set threshold.
 * Reset re-arms it for the next playback.
 */
using System;

namespace Calrora.Internal
{
    internal class AdProgressCallback
    {
        private readonly Action callback;
        private readonly float adProgress;
        public bool SetByDeveloper { get; private set; }

        private bool firedThisAdPlayback = false;

        internal AdProgressCallback(float adProgress, Action callback, bool setByDeveloper)
        {
            SetByDeveloper = setByDeveloper;
            this.adProgress = adProgress;
            this.callback = callback;
        }

        internal void Reset()
        {
            firedThisAdPlayback = false;
        }

        internal void FireIfReachedPercentageCompleted(float adProgress)
        {
            // Progress equal to the threshold also fires. For example, a threshold of 0.5 fires on
            // 0.5 and then stays silent on 0.75 until Reset.
            if (firedThisAdPlayback == false && adProgress >= this.adProgress)
            {
                firedThisAdPlayback = true;
                callback?.Invoke();
            }
        }

        internal bool HasCallback(Action callback)
        {
            return this.callback.Equals(callback);
        }
    }
}
