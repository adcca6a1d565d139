/*
 * Exposes the current screen orientation.
 */
using UnityEngine;

namespace Calrora.Internal.Interfaces
{
    public interface IScreenUtility
    {
        ScreenOrientation Orientation { get; }
    }
}
