/*
 * Starts coroutines so that an exception inside them is reported instead of escaping into Unity.
 * StartSafeCoroutine refuses hosts that are null or inactive, returning null, and otherwise runs
 * the given iterator through a wrapper that advances it one step at a time.
 */
using System;
using System.Collections;
using Calrora.Internal.Interfaces;
using UnityEngine;

namespace Calrora.Internal.Utility
{
    internal class CoroutineUtility : ICoroutineUtility
    {
        private readonly IExceptionHandler exceptionHandler;

        internal CoroutineUtility(IExceptionHandler exceptionHandler)
        {
            this.exceptionHandler = exceptionHandler;
        }

        public Coroutine StartSafeCoroutine(MonoBehaviour monoBehaviour, IEnumerator enumerator)
        {
            if (monoBehaviour != null && monoBehaviour.gameObject.activeInHierarchy)
            {
                return monoBehaviour.StartCoroutine(RunThrowingIterator(enumerator));
            }
            
            AMDebug.LogDebug("Error: Attempted to start a coroutine on an inactive object.");
            return null;
        }

        private IEnumerator RunThrowingIterator(IEnumerator enumerator)
        {
            // C# forbids yield return inside a try block that has a catch, so MoveNext and Current
            // are read inside the try and the value is yielded after it.
            while (true)
            {
                object current;

                try
                {
                    if (!enumerator.MoveNext())
                    {
                        yield break;
                    }

                    current = enumerator.Current;
                }
                catch (Exception exception)
                {
                    if (exceptionHandler != null)
                    {
                        // After an exception the coroutine ends; the handler records it when one
                        // exists, and it is logged otherwise.
                        exceptionHandler.RecordException(exception);
                    }
                    else
                    {
                        AMDebug.Log("Calrora Error occured: " + exception.Message + "\n" + exception.StackTrace);
                    }
                    yield break;
                }

                // Yielded values such as WaitUntil instructions or nested iterators are handed to
                // Unity unchanged.
                yield return current;
            }
        }
    }
}
