// Stand-in for the Unity engine: GameObject, Component, Behaviour, Transform and RectTransform.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        /// <summary>Every live GameObject, in creation order.</summary>
        internal static readonly List<GameObject> All = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        private bool activeSelfValue = true;
        internal bool keptOnLoad;

        /// <summary>Creates an active root object.</summary>
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            All.Add(this);
        }

        public Transform transform { get; private set; }

        public GameObject gameObject => this;

        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy =>
            !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Awake runs at once when the object is active in the hierarchy; otherwise when it
        /// becomes so.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            if (typeof(T) == typeof(RectTransform))
            {
                return (T)(Component)UseRectTransform();
            }

            // Apart from the RectTransform swap, nothing here adds components a type requires or
            // refuses a duplicate; Unity honours RequireComponent and DisallowMultipleComponent.
            var component = (T)Activator.CreateInstance(typeof(T), true);
            if (component.NeedsRectTransform)
            {
                UseRectTransform();
            }

            component.Attach(this);
            if (activeInHierarchy && component is MonoBehaviour behaviour)
            {
                behaviour.Wake();
            }

            return component;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            if (activeSelfValue != value)
            {
                ChangeHierarchy(() => activeSelfValue = value);
            }
        }

        /// <summary>Finds an active object by name.</summary>
        public static GameObject Find(string name) => All.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        /// <summary>
        /// Applies a change that may activate or deactivate this object's subtree: components that
        /// become active wake (in creation order), behaviours that become inactive lose their
        /// coroutines.
        /// </summary>
        internal void ChangeHierarchy(Action change)
        {
            var subtree = Subtree().ToList();
            var wasActive = subtree.Select(o => o.activeInHierarchy).ToList();
            change();

            var waking = new List<MonoBehaviour>();
            for (var i = 0; i < subtree.Count; i++)
            {
                var nowActive = subtree[i].activeInHierarchy;
                if (nowActive && !wasActive[i])
                {
                    waking.AddRange(subtree[i].components.OfType<MonoBehaviour>());
                }
                else if (!nowActive && wasActive[i])
                {
                    foreach (var behaviour in subtree[i].components.OfType<MonoBehaviour>())
                    {
                        Coroutine.StopAll(behaviour);
                    }
                }
            }

            foreach (var behaviour in waking.OrderBy(b => b.creationOrder))
            {
                if (!behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.Wake();
                }
            }
        }

        private IEnumerable<GameObject> Subtree()
        {
            yield return this;
            foreach (var child in transform.children.ToList())
            {
                foreach (var gameObject in child.gameObject.Subtree())
                {
                    yield return gameObject;
                }
            }
        }

        /// <summary>UI components live on a RectTransform, which takes the Transform's place.</summary>
        private RectTransform UseRectTransform()
        {
            if (transform is RectTransform existing)
            {
                return existing;
            }

            var old = transform;
            var rect = new RectTransform();
            rect.Attach(this);
            components.Remove(rect);
            components[components.IndexOf(old)] = rect;
            rect.parentTransform = old.parentTransform;
            old.parentTransform?.children.Insert(old.parentTransform.children.IndexOf(old), rect);
            old.parentTransform?.children.Remove(old);
            foreach (var child in old.children)
            {
                child.parentTransform = rect;
                rect.children.Add(child);
            }

            old.destroyed = true;
            transform = rect;
            return rect;
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }

            foreach (var component in components.ToList())
            {
                component.DestroyNow();
            }

            foreach (var child in transform.children.ToList())
            {
                child.gameObject.DestroyNow();
            }

            transform.parentTransform?.children.Remove(transform);
            All.Remove(this);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        private static long createdCount;

        internal long creationOrder;

        internal Component()
        {
        }

        public GameObject gameObject { get; private set; }

        public Transform transform => gameObject.transform;

        internal override string Name
        {
            get => gameObject?.name;
            set => gameObject.name = value;
        }

        internal virtual bool NeedsRectTransform => false;

        internal void Attach(GameObject owner)
        {
            gameObject = owner;
            creationOrder = ++createdCount;
            owner.components.Add(this);
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>Looks on this object and then its ancestors, active objects only.</summary>
        public T GetComponentInParent<T>()
        {
            for (var current = transform; current != null; current = current.parent)
            {
                if (!current.gameObject.activeInHierarchy)
                {
                    continue;
                }

                var found = current.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return default;
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }

            gameObject.components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        internal Behaviour()
        {
        }
    }

    /// <summary>
    /// This class holds only a parent and children, with no position, rotation or scale, so
    /// SetParent lacks Unity's worldPositionStays argument and has no world position to keep.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parentTransform;

        internal Transform()
        {
        }

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public void SetParent(Transform newParent)
        {
            if (newParent == parentTransform)
            {
                return;
            }

            gameObject.ChangeHierarchy(() =>
            {
                parentTransform?.children.Remove(this);
                parentTransform = newParent;
                newParent?.children.Add(this);
            });
        }
    }

    /// <summary>
    /// Has no layout engine: its screen rectangle is whatever the host sets with
    /// EngineHost.SetScreenRect, by default 100 x 100 pixels in the middle of the screen.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// Unity works out a RectTransform's rectangle from anchors, pivot and size relative to its
        /// parent; here four fields alone give it, centred on the screen size read when the
        /// transform is created, so a later change of screen size does not move it.
        /// </summary>
        internal float left = (Screen.width - 100) / 2f;
        internal float bottom = (Screen.height - 100) / 2f;
        internal float width = 100;
        internal float height = 100;

        internal RectTransform()
        {
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in screen pixels.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }

            fourCornersArray[0] = new Vector3(left, bottom, 0);
            fourCornersArray[1] = new Vector3(left, bottom + height, 0);
            fourCornersArray[2] = new Vector3(left + width, bottom + height, 0);
            fourCornersArray[3] = new Vector3(left + width, bottom, 0);
        }
    }
}
