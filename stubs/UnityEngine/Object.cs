// Stand-in for the Unity engine: Object, ScriptableObject and deferred destruction.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine owns. Once destroyed it compares equal to null and converts
    /// to false, as the engine's objects do.
    /// </summary>
    public class Object
    {
        private static readonly List<Object> DestroyQueue = new List<Object>();

        private string objectName = string.Empty;
        private bool destroyQueued;
        internal bool destroyed;

        internal virtual string Name
        {
            get => objectName;
            set => objectName = value;
        }

        public string name
        {
            get => Name;
            set => Name = value;
        }

        /// <summary>The object goes at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed || obj.destroyQueued)
            {
                return;
            }

            obj.destroyQueued = true;
            DestroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var root = target as GameObject ?? (target as Component)?.gameObject;
            if (root is null)
            {
                return;
            }

            if (root.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }

            root.keptOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var gameObject in GameObject.All)
            {
                if (!gameObject.activeInHierarchy)
                {
                    continue;
                }

                foreach (var component in gameObject.components)
                {
                    if (component is T found && !component.destroyed)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        /// <summary>Runs the destructions asked for during the frame, including those they ask for.</summary>
        internal static void FlushDestroyed()
        {
            while (DestroyQueue.Count > 0)
            {
                var batch = DestroyQueue.ToArray();
                DestroyQueue.Clear();
                foreach (var obj in batch)
                {
                    obj.DestroyNow();
                }
            }
        }

        internal virtual void DestroyNow() => destroyed = true;

        public static implicit operator bool(Object exists) => exists != null;

        public static bool operator ==(Object x, Object y)
        {
            var xMissing = x is null || x.destroyed;
            var yMissing = y is null || y.destroyed;
            if (xMissing || yMissing)
            {
                return xMissing && yMissing;
            }

            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }

            return this == (Object)other;
        }

        public override int GetHashCode() => base.GetHashCode();
    }

    /// <summary>An asset holding serialized fields; Resources.Load fills one from a JSON file.</summary>
    public class ScriptableObject : Object
    {
    }
}
