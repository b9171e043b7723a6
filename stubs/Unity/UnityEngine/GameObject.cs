// Stand-in for the Unity engine: GameObject and Transform (hierarchy, activation, component lookup, messages).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Engine.SceneData home;
        internal bool active = true;
        private readonly Transform transformValue;
        private string tagValue = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transformValue = new Transform();
            transformValue.owner = this;
            components.Add(transformValue);
            home = Engine.NewObjectScene;
            home?.Roots.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components)
                AddComponent(type);
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return transformValue; }
        }

        /// <summary>
        /// Any string is accepted here, and CompareTag only compares the strings; Unity throws when
        /// a tag that is not defined is assigned, and logs an error when one is compared.
        /// </summary>
        public string tag
        {
            get { return tagValue; }
            set { tagValue = value; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transformValue; !(t is null); t = t.parentT)
                    if (!t.owner.active || t.owner.destroyed)
                        return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value || destroyed)
                return;
            active = value;
            Engine.SyncTree(this);
        }

        public bool CompareTag(string tag)
        {
            return tagValue == tag;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (destroyed)
                return null;
            var c = (Component)Engine.Create(componentType);
            c.owner = this;
            components.Add(c);
            Engine.Sync(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (var c in components)
                if (!c.destroyed && c is T t)
                    found.Add(t);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            Collect(type, includeInactive, true, found);
            return found.Count > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<Component>();
            Collect(typeof(T), includeInactive, false, found);
            return found.ConvertAll(c => (T)(object)c).ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            Collect(type, includeInactive, false, found);
            return found.ToArray();
        }

        private void Collect(Type type, bool includeInactive, bool firstOnly, List<Component> found)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            foreach (var c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                {
                    found.Add(c);
                    if (firstOnly)
                        return;
                }
            }
            foreach (var child in transformValue.children)
            {
                child.owner.Collect(type, includeInactive, firstOnly, found);
                if (firstOnly && found.Count > 0)
                    return;
            }
        }

        /// <summary>
        /// This stub also searches inactive objects; Unity's parameterless GetComponentInParent
        /// finds components only on active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transformValue; !(t is null); t = t.parentT)
            {
                var c = t.owner.GetComponent(typeof(T));
                if (!(c is null))
                    return (T)(object)c;
            }
            return default(T);
        }

        public void SendMessage(string methodName) { Engine.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver, false); }
        public void SendMessage(string methodName, object value) { Engine.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver, false); }
        public void SendMessage(string methodName, SendMessageOptions options) { Engine.Send(this, methodName, null, false, options, false); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Engine.Send(this, methodName, value, true, options, false); }
        public void BroadcastMessage(string methodName) { Engine.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver, true); }
        public void BroadcastMessage(string methodName, object parameter) { Engine.Send(this, methodName, parameter, true, SendMessageOptions.RequireReceiver, true); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { Engine.Send(this, methodName, null, false, options, true); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Engine.Send(this, methodName, parameter, true, options, true); }

        /// <summary>By name, or by path ("a/b", "/root/child") over active objects of the loaded scenes.</summary>
        public static GameObject Find(string name)
        {
            if (name == null)
                return null;
            var slash = name.TrimStart('/').IndexOf('/');
            foreach (var go in Engine.LiveObjects(name.StartsWith("/")))
            {
                if (slash < 0)
                {
                    if (go.name == name)
                        return go;
                    continue;
                }
                var path = name.TrimStart('/');
                if (go.name != path.Substring(0, slash))
                    continue;
                var t = go.transform.Find(path.Substring(slash + 1));
                if (!(t is null) && t.gameObject.activeInHierarchy)
                    return t.gameObject;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in Engine.LiveObjects(false))
                if (go.tagValue == tag)
                    return go;
            return null;
        }
    }

    /// <summary>
    /// Position, scale and rotation are plain stored values; world position is parent position plus the
    /// local position scaled by the parents' scales (rotation is kept but not applied). Reparenting keeps
    /// the local values.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
            localScale = Vector3.one;
        }

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; }

        public Vector3 lossyScale
        {
            get { return parentT is null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get { return parentT is null ? localPosition : parentT.position + Vector3.Scale(parentT.lossyScale, localPosition); }
            set
            {
                if (parentT is null)
                {
                    localPosition = value;
                    return;
                }
                var s = parentT.lossyScale;
                var d = value - parentT.position;
                localPosition = new Vector3(s.x != 0f ? d.x / s.x : 0f, s.y != 0f ? d.y / s.y : 0f, s.z != 0f ? d.z / s.z : 0f);
            }
        }

        public Transform parent
        {
            get { return parentT; }
            set { SetParent(value); }
        }

        public Transform root
        {
            get { return parentT is null ? this : parentT.root; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>
        /// worldPositionStays is ignored here and the local values are always kept; Unity, when it
        /// is true (as it is for SetParent(parent)), recomputes the local values so that the world
        /// position, rotation and scale stay the same.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentT) || destroyed)
                return;
            if (!(parent is null) && (ReferenceEquals(parent, this) || parent.IsChildOf(this)))
            {
                Debug.LogError("Cannot make " + name + " a child of its own descendant " + parent.name);
                return;
            }
            var go = owner;
            var scene = Engine.SceneOf(go);
            if (parentT is null)
                go.home?.Roots.Remove(go);
            else
                parentT.children.Remove(this);
            parentT = parent;
            if (parent is null)
            {
                go.home = scene;
                scene?.Roots.Add(go);
            }
            else
            {
                go.home = null;
                parent.children.Add(this);
            }
            Engine.SyncTree(go);
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; !(t is null); t = t.parentT)
                if (ReferenceEquals(t, parent))
                    return true;
            return false;
        }

        /// <summary>Direct child by name, or a path "a/b/c" below this one; inactive children are found too.</summary>
        public Transform Find(string n)
        {
            var current = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0)
                    continue;
                current = current.children.Find(c => c.owner.name == part);
                if (current is null)
                    return null;
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }
}
