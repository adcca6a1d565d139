/*
 * Exposes Unity's application identifier, reachability, editor flag and platform through
 * IApplicationUtility, read fresh on each access.
 */
using Calrora.Internal.Interfaces;
using UnityEngine;

namespace Calrora.Internal.Utility
{
    public class ApplicationUtility : IApplicationUtility
    {
        public string BundleId => Application.identifier;
        /// <summary>
        /// Carrier data and local network reachability both count as connected.
        /// </summary>
        public bool Connected => Application.internetReachability is not NetworkReachability.NotReachable;
        public bool IsEditor => Application.isEditor;
        public RuntimePlatform Platform => Application.platform;
    }
}
