/*
 * Reports Unity's current screen orientation through IScreenUtility each time it is read.
 */
using UnityEngine;
using Calrora.Internal.Interfaces;

namespace Calrora.Internal.Utility
{
    public class ScreenUtility : IScreenUtility
    {
        /// <inheritdoc/>
        public ScreenOrientation Orientation => Screen.orientation;
    }
}
