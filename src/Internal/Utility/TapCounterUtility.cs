using Calrora.Internal.Interfaces;
using UnityEngine;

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
        /// Counts the presses the engine reports this frame: each touch that began, or else a
        /// mouse press, since a touch also reads as the mouse button.
        /// </summary>
        public void OnUpdate()
        {
            if (Input.touchCount == 0 && Input.GetMouseButtonDown(0))
            {
                RegisterTap();
            }

            for (var i = 0; i < Input.touchCount; i++)
            {
                if (Input.GetTouch(i).phase == TouchPhase.Began)
                {
                    RegisterTap();
                }
            }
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
