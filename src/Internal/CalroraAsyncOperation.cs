/*
 * Wraps a Unity web request operation as an enumerator so that a coroutine can yield on it.
 * MoveNext returns true until the request is done, and Current is always null.
 */
using System.Collections;
using UnityEngine.Networking;

namespace Calrora.Internal
{
    public class CalroraAsyncOperation : IEnumerator
    {
        private readonly UnityWebRequestAsyncOperation unityWebRequestAsyncOperation;

        public object Current => null;

        public CalroraAsyncOperation(UnityWebRequestAsyncOperation unityWebRequestAsyncOperation)
        {
            this.unityWebRequestAsyncOperation = unityWebRequestAsyncOperation;
        }

        public bool MoveNext()
        {
            return !unityWebRequestAsyncOperation.isDone;
        }

        public void Reset()
        {
        }
    }
}
