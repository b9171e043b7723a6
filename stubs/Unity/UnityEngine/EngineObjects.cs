// Stand-in for the Unity engine: component lifecycle, messages by name, destruction and Instantiate copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class Engine
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();

        /// <summary>Makes a component or plain object, with its parameterless constructor (private too) when it
        /// has one, else without running any constructor (Unity never passes constructor arguments).</summary>
        internal static object Create(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        private static bool Live(GameObject go)
        {
            return !go.destroyed && go.activeInHierarchy && SceneOf(go) != null;
        }

        /// <summary>Brings a component in line with its object's state: Awake once the object is active in a
        /// scene, OnEnable/OnDisable as it turns on or off; coroutines stop when the object goes inactive.</summary>
        internal static void Sync(Component c)
        {
            if (suspended > 0 || c.destroyed || c.owner is null)
                return;
            var live = Live(c.owner);
            if (live && !c.awoken)
            {
                c.awoken = true;
                CallMessage(c, "Awake");
                live = !c.destroyed && Live(c.owner);
            }
            if (c is Behaviour b)
            {
                var on = live && !b.disabled;
                if (on && !b.enabledState)
                {
                    b.enabledState = true;
                    CallMessage(c, "OnEnable");
                }
                else if (!on && b.enabledState)
                {
                    b.enabledState = false;
                    CallMessage(c, "OnDisable");
                }
            }
            if (!live && c is MonoBehaviour m)
                StopCoroutines(m);
        }

        internal static void SyncTree(GameObject go)
        {
            if (suspended > 0)
                return;
            foreach (var c in go.components.ToArray())
                Sync(c);
            foreach (var child in go.transform.children.ToArray())
                SyncTree(child.owner);
        }

        // ---- methods by name ----

        private static MethodInfo[] Methods(Type type, string name)
        {
            lock (methodCache)
            {
                if (!methodCache.TryGetValue(type, out var byName))
                    methodCache[type] = byName = new Dictionary<string, MethodInfo[]>();
                if (!byName.TryGetValue(name, out var found))
                {
                    var list = new List<MethodInfo>();
                    for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                        foreach (var m in t.GetMethods(Declared))
                            if (m.Name == name && !m.IsGenericMethodDefinition)
                                list.Add(m);
                    byName[name] = found = list.ToArray();
                }
                return found;
            }
        }

        private static MethodInfo Method(Type type, string name, int parameters)
        {
            foreach (var m in Methods(type, name))
                if (m.GetParameters().Length == parameters)
                    return m;
            return null;
        }

        /// <summary>Calls a method; an exception is logged (as Unity does) instead of thrown; a returned
        /// IEnumerator on a MonoBehaviour runs as a coroutine.</summary>
        private static void Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                var result = m.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour b)
                    StartCoroutine(b, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static bool CallMessage(Component c, string message)
        {
            if (!(c is MonoBehaviour))
                return false;
            var m = Method(c.GetType(), message, 0);
            if (m == null)
                return false;
            Call(c, m, null);
            return true;
        }

        /// <summary>Calls the method named message on one MonoBehaviour: one taking the value, else one taking
        /// nothing (a one-parameter method gets a default value when none is sent).</summary>
        private static bool Deliver(Component c, string message, object value, bool hasValue)
        {
            MethodInfo target = null;
            object[] args = null;
            foreach (var m in Methods(c.GetType(), message))
            {
                var ps = m.GetParameters();
                if (ps.Length == 1 && hasValue && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                {
                    target = m;
                    args = new[] { value };
                    break;
                }
                if (ps.Length == 0 && target == null)
                    target = m;
            }
            if (target == null && !hasValue)
            {
                target = Method(c.GetType(), message, 1);
                if (target != null)
                {
                    var type = target.GetParameters()[0].ParameterType;
                    args = new[] { type.IsValueType ? Activator.CreateInstance(type) : null };
                }
            }
            if (target == null)
                return false;
            Call(c, target, args);
            return true;
        }

        internal static void Send(GameObject go, string message, object value, bool hasValue, SendMessageOptions options, bool broadcast)
        {
            if (go.destroyed)
                return;
            var targets = new List<GameObject>();
            if (broadcast)
                AddLive(go, false, targets);
            if (targets.Count == 0)
                targets.Add(go);
            var received = 0;
            foreach (var target in targets)
                foreach (var c in target.components.ToArray())
                    if (c is MonoBehaviour && !c.destroyed && Deliver(c, message, value, hasValue))
                        received++;
            if (received == 0 && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + message + " has no receiver!");
        }

        // ---- destruction ----

        internal static void Destroy(Object obj, float delay)
        {
            if (obj is null || obj.destroyed)
                return;
            if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. Destroy the game object instead.");
                return;
            }
            // When the delay is zero or less and inFrame is false, this stub destroys the object
            // at once; Unity's Destroy never destroys immediately and always waits until after the
            // current Update loop.
            if (delay <= 0f && !inFrame)
                DestroyNow(obj);
            else
                destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.now + delay));
        }

        private static void RunDestroys()
        {
            foreach (var entry in destroyQueue.ToArray())
            {
                if (entry.Value <= Time.now + 1e-6)
                {
                    destroyQueue.Remove(entry);
                    DestroyNow(entry.Key);
                }
            }
        }

        /// <summary>OnDisable then OnDestroy (for awoken components), the whole subtree of a GameObject.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                Subtree(go, all);
                foreach (var g in all)
                    foreach (var c in g.components.ToArray())
                        Disable(c);
                foreach (var g in all)
                    foreach (var c in g.components.ToArray())
                        Finish(c);
                foreach (var g in all)
                    g.destroyed = true;
                var parent = go.transform.parentT;
                if (parent is null)
                    go.home?.Roots.Remove(go);
                else
                    parent.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                Disable(c);
                Finish(c);
                c.owner?.components.Remove(c);
            }
            else
                obj.destroyed = true;
        }

        private static void Subtree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var child in go.transform.children)
                Subtree(child.owner, all);
        }

        private static void Disable(Component c)
        {
            if (c is Behaviour b && b.enabledState && !b.destroyed)
            {
                b.enabledState = false;
                CallMessage(c, "OnDisable");
            }
        }

        private static void Finish(Component c)
        {
            if (c.destroyed)
                return;
            if (c.awoken)
                CallMessage(c, "OnDestroy");
            c.destroyed = true;
            if (c is MonoBehaviour m)
            {
                StopCoroutines(m);
                CancelInvoke(m, null);
            }
        }

        // ---- Instantiate ----

        /// <summary>Deep copy of the hierarchy and its components. Fields are copied (not [NonSerialized] ones);
        /// references to objects inside the copy point to the copies; lists and arrays are new; [Serializable]
        /// classes of the game/libraries are copied field by field; other library (System) objects such as
        /// dictionaries keep the copy's own constructed value; anything else is shared.</summary>
        internal static Object Clone(Object original, Transform parent)
        {
            if (original is null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?.owner;
            if (source is null)
                return original.CloneAsset();
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            detached++;
            try
            {
                copy = CopyTree(source, map);
                foreach (var pair in new List<KeyValuePair<object, object>>(map))
                    if (pair.Key is Component && !(pair.Key is Transform))
                        CopyFields(pair.Key, pair.Value, map, 0);
            }
            finally
            {
                detached--;
            }
            copy.name = source.name + "(Clone)";
            if (parent is null)
            {
                copy.home = NewObjectScene;
                copy.home?.Roots.Add(copy);
                SyncTree(copy);
            }
            else
                copy.transform.SetParent(parent);
            return (Object)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name);
            go.tag = source.tag;
            go.active = source.active;
            var t = go.transform;
            t.localPosition = source.transform.localPosition;
            t.localScale = source.transform.localScale;
            map[source] = go;
            map[source.transform] = t;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed)
                    continue;
                var nc = (Component)Create(c.GetType());
                nc.owner = go;
                if (c is Behaviour b)
                    ((Behaviour)nc).disabled = b.disabled;
                go.components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in source.transform.children)
            {
                var cc = CopyTree(child.owner, map);
                cc.transform.parentT = t;
                t.children.Add(cc.transform);
            }
            return go;
        }

        private static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var found))
                    return found;
                // Every instance field down to the engine base classes is copied unless marked
                // [NonSerialized], including private fields and auto-property backing fields;
                // Unity's Instantiate copies only serialized fields, meaning public ones and those
                // marked [SerializeField].
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                    && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(Declared))
                        if (!f.IsDefined(typeof(NonSerializedAttribute), false))
                            list.Add(f);
                return fieldCache[type] = list.ToArray();
            }
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            foreach (var f in Fields(source.GetType()))
            {
                if (TryCopy(f.GetValue(source), map, depth, out var value))
                    f.SetValue(target, value);
            }
        }

        private static bool TryCopy(object value, Dictionary<object, object> map, int depth, out object copy)
        {
            copy = value;
            if (value == null || value is string || value.GetType().IsValueType)
                return true;
            if (value is Object o)
            {
                if (map.TryGetValue(o, out var mapped))
                    copy = mapped;
                return true;
            }
            if (depth > 8)
                return false;
            var type = value.GetType();
            if (value is Delegate d)
            {
                Delegate result = null;
                foreach (var part in d.GetInvocationList())
                {
                    var piece = part;
                    if (part.Target is Object t && map.TryGetValue(t, out var nt))
                        piece = Delegate.CreateDelegate(part.GetType(), nt, part.Method);
                    result = Delegate.Combine(result, piece);
                }
                copy = result;
                return true;
            }
            if (value is Array array)
            {
                var na = Array.CreateInstance(type.GetElementType(), array.Length);
                for (var i = 0; i < array.Length; i++)
                    if (TryCopy(array.GetValue(i), map, depth + 1, out var item))
                        na.SetValue(item, i);
                copy = na;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var element in (IList)value)
                    list.Add(TryCopy(element, map, depth + 1, out var item) ? item : element);
                copy = list;
                return true;
            }
            if (type.Assembly == typeof(object).Assembly || (type.Namespace ?? string.Empty).StartsWith("System"))
                return false;
            if (type.IsDefined(typeof(SerializableAttribute), false))
            {
                var nested = Create(type);
                CopyFields(value, nested, map, depth + 1);
                copy = nested;
            }
            return true;
        }
    }
}
