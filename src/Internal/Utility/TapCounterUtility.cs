using Calrora.Internal.Interfaces;

namespace Calrora.Internal.Utility
{
    /// <summary>
    /// This is a single thread implementation.
    /// </summary>
    internal class TapCounterUtility : ITapCounterUtility
    {
        /// <summary>
        /// Not synchronized. Read and write it from one thread only.
        /// </summary>
        private int tapsCountSinceLastReset = 0;

        /// <summary>
        /// Returns the current taps count.
        /// </summary>
        public int TapsSinceLastReset { get => tapsCountSinceLastReset; }

        /// <summary>
        /// Does nothing each frame.
        /// </summary>
        public void OnUpdate()
        {
        }

        /// <summary>
        /// Resets the tap count.
        /// </summary>
        public void ResetTapCount()
        {
            // Sets the count back to zero; the next reads return 0.
            tapsCountSinceLastReset = 0;
        }

        /// <summary>
        /// Registers a new tap.
        /// </summary>
        private void RegisterTap()
        {
            tapsCountSinceLastReset++;
        }
    }
}
