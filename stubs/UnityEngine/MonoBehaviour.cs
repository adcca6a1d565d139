// Stand-in for the Unity engine: MonoBehaviour, its messages and its coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Every live MonoBehaviour, in creation order.</summary>
        internal static readonly List<MonoBehaviour> All = new List<MonoBehaviour>();

        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        internal bool awoken;
        internal bool started;

        /// <summary>
        /// The constructor alone registers the behaviour here; in Unity, creating a MonoBehaviour
        /// with new logs a warning, since only AddComponent should create one.
        /// </summary>
        public MonoBehaviour()
        {
            All.Add(this);
        }

        /// <summary>Runs the routine at once up to its first yield; the frame loop does the rest.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }

            return new Coroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                routine.Stop();
            }
        }

        internal void Wake()
        {
            if (awoken)
            {
                return;
            }

            awoken = true;
            Send("Awake");
        }

        /// <summary>Calls a message method as the engine does: by name, any visibility, base classes included.</summary>
        internal void Send(string message, params object[] arguments)
        {
            var method = FindMessage(GetType(), message, arguments.Length);
            if (method == null)
            {
                return;
            }

            try
            {
                if (method.Invoke(this, arguments) is IEnumerator routine)
                {
                    StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException ?? exception);
            }
        }

        private static MethodInfo FindMessage(Type type, string message, int parameterCount)
        {
            if (Messages.TryGetValue((type, message), out var cached))
            {
                return cached;
            }

            MethodInfo found = null;
            for (var current = type; found == null && current != typeof(MonoBehaviour); current = current.BaseType)
            {
                found = current
                    .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == parameterCount);
            }

            Messages[(type, message)] = found;
            return found;
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }

            Coroutine.StopAll(this);
            if (awoken)
            {
                Send("OnDestroy");
            }

            All.Remove(this);
            base.DestroyNow();
        }
    }
}
