// Stand-in for the Unity engine: coroutines and what they can wait for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>An enumerator that keeps the coroutine waiting while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    /// <summary>
    /// This class has only isDone, which is true unless a subclass overrides IsDone; Unity's
    /// AsyncOperation also reports progress and raises a completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal AsyncOperation()
        {
        }

        public bool isDone => IsDone();

        internal virtual bool IsDone() => true;
    }

    /// <summary>
    /// One running coroutine. A yielded IEnumerator runs inside it as a nested routine, at once;
    /// the parent goes on, in the same step, when the nested one ends.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        private static readonly List<Coroutine> Running = new List<Coroutine>();

        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        private object waitingFor;
        private int yieldFrame;
        private float resumeTime;
        private bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            routines.Push(routine);
            Running.Add(this);
            Step();
        }

        internal void Stop()
        {
            finished = true;
            Running.Remove(this);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var coroutine in Running.Where(c => c.owner == owner).ToList())
            {
                coroutine.Stop();
            }
        }

        /// <summary>Resumes, once per frame, every coroutine whose wait is over.</summary>
        internal static void RunFrame()
        {
            foreach (var coroutine in Running.ToList())
            {
                if (!coroutine.finished && coroutine.Ready())
                {
                    coroutine.Step();
                }
            }
        }

        private bool Ready()
        {
            switch (waitingFor)
            {
                case Coroutine other:
                    return other.finished;
                case AsyncOperation operation:
                    return operation.isDone;
                case WaitForSeconds _:
                    return Time.frameCount > yieldFrame && Time.time >= resumeTime;
                // Every other yielded value, null included, waits for the next frame; the stub has
                // no end-of-frame or fixed-update waits such as Unity's WaitForEndOfFrame and
                // WaitForFixedUpdate.
                default:
                    return Time.frameCount > yieldFrame;
            }
        }

        private void Step()
        {
            while (!finished)
            {
                var routine = routines.Peek();
                bool moved;
                try
                {
                    moved = routine.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    Stop();
                    return;
                }

                if (finished)
                {
                    return;
                }

                if (!moved)
                {
                    routines.Pop();
                    if (routines.Count == 0)
                    {
                        Stop();
                        return;
                    }

                    continue;
                }

                waitingFor = routine.Current;
                yieldFrame = Time.frameCount;
                switch (waitingFor)
                {
                    case WaitForSeconds wait:
                        resumeTime = Time.time + wait.seconds;
                        return;
                    case Coroutine other when !other.finished:
                    case AsyncOperation operation when !operation.isDone:
                        return;
                    case Coroutine _:
                    case AsyncOperation _:
                        continue;
                    case IEnumerator nested:
                        routines.Push(nested);
                        continue;
                    default:
                        return;
                }
            }
        }
    }
}
