using System.Collections;
using UnityEngine;

namespace Calrora.Internal.Utility
{
    public interface ICoroutineUtility
    {
        /// <summary>
        /// Starts the coroutine so that an exception it throws is recorded, not lost.
        /// </summary>
        Coroutine StartSafeCoroutine(MonoBehaviour monoBehaviour, IEnumerator enumerator);
    }
}
