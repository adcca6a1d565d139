/*
 * Exposes the app's bundle id, its connectivity, whether it runs in the editor, and its platform.
 */
using UnityEngine;

namespace Calrora.Internal.Utility
{
    public interface IApplicationUtility
    {
        string BundleId { get; }
        bool Connected { get; }
        bool IsEditor { get; }
        RuntimePlatform Platform { get; }
    }
}
