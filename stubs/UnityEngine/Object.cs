// Stand-in for the Unity engine (not Unity's code): Object (identity, null-on-destroy, Destroy, Instantiate), HideFlags, UnassignedReferenceException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        HideInInspector = 2,
        HideAndDontSave = 61
    }

    public class UnassignedReferenceException : Exception
    {
        public UnassignedReferenceException(string message) : base(message)
        {
        }
    }

    public class Object
    {
        private const int kMaxCopyDepth = 10;

        private static int sNextInstanceId;
        // Destroy requests waiting for the end of a frame: the object and the Time.time it is due.
        private static readonly List<KeyValuePair<Object, float>> sPendingDestroys = new List<KeyValuePair<Object, float>>();

        private int mInstanceId;
        private string mName = "";
        internal bool mDestroyed;

        public Object()
        {
            mInstanceId = Interlocked.Increment(ref sNextInstanceId);
        }

        public string name
        {
            get { return StandInGetName(); }
            set { StandInSetName(value); }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return mInstanceId;
        }

        internal virtual string StandInGetName()
        {
            return mName;
        }

        internal virtual void StandInSetName(string value)
        {
            mName = value;
        }

        // --- Equality: a destroyed object equals null, as in Unity ---

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null) || x.mDestroyed;
            bool yNull = ReferenceEquals(y, null) || y.mDestroyed;
            if (xNull || yNull)
            {
                return xNull && yNull && (ReferenceEquals(x, null) || ReferenceEquals(y, null) || ReferenceEquals(x, y));
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return exists != null;
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return this == (Object)other;
        }

        public override int GetHashCode()
        {
            return mInstanceId;
        }

        public override string ToString()
        {
            return mDestroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        // --- Destroy ---

        // The object goes at the end of the frame in which Time.time reaches now + t.
        public static void Destroy(Object obj, float t = 0f)
        {
            if (ReferenceEquals(obj, null) || obj.mDestroyed || !CanDestroy(obj))
            {
                return;
            }
            sPendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.mDestroyed || !CanDestroy(obj))
            {
                return;
            }
            obj.StandInDestroy();
        }

        // A root object (or the root of a component's object) outlives single-mode scene loads.
        public static void DontDestroyOnLoad(Object target)
        {
            var gameObject = target as GameObject ?? (target as Component)?.gameObject;
            if (gameObject == null)
            {
                return;
            }
            if (gameObject.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            SceneManagement.SceneManager.StandInMoveRoot(gameObject, SceneManagement.SceneManager.StandInDontDestroyOnLoadHandle());
        }

        private static bool CanDestroy(Object obj)
        {
            if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
                return false;
            }
            return true;
        }

        // Marks the object destroyed; GameObject, Component and AssetBundle also take themselves
        // out of the world and run the scripts' callbacks.
        internal virtual void StandInDestroy()
        {
            mDestroyed = true;
        }

        // End of frame: destroys what is due, including what OnDestroy asked to destroy now.
        internal static void StandInDestroyDue()
        {
            while (true)
            {
                var due = sPendingDestroys.FindIndex(p => p.Value <= Time.time);
                if (due < 0)
                {
                    return;
                }
                var obj = sPendingDestroys[due].Key;
                sPendingDestroys.RemoveAt(due);
                if (!obj.mDestroyed)
                {
                    obj.StandInDestroy();
                }
            }
        }

        internal static void StandInClearPendingDestroys()
        {
            sPendingDestroys.Clear();
        }

        // --- Instantiate ---

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, true, position, rotation);
        }

        // A GameObject (or a component's GameObject) is cloned with its whole hierarchy; the clone
        // is woken (Awake, OnEnable) only once every field is copied and it is in place. Other
        // objects are copied field by field.
        private static Object Clone(Object original, bool worldPose, Vector3 position, Quaternion rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            var sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                // Anything other than a GameObject, a component or a Material is copied shallowly
                // here, so its arrays, lists and referenced objects are shared with the original;
                // Unity copies through serialization, which gives the clone its own serialized
                // arrays and lists.
                Object copy = original is Material material ? new Material(material) : (Object)original.MemberwiseClone();
                copy.mInstanceId = Interlocked.Increment(ref sNextInstanceId);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = new GameObject(sourceRoot.name + "(Clone)");
            root.StandInSetActiveQuietly(false);
            CloneTree(sourceRoot, root, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component source && !(source is Transform))
                {
                    CopyComponent(source, (Component)pair.Value, map);
                }
            }

            if (worldPose)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            root.StandInSetActiveQuietly(sourceRoot.activeSelf);
            root.StandInRefresh();

            return original is GameObject ? root : (Object)map[original];
        }

        private static void CloneTree(GameObject source, GameObject clone, Dictionary<object, object> map)
        {
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.layer = source.layer;
            clone.tag = source.tag;
            clone.hideFlags = source.hideFlags;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            clone.transform.localScale = source.transform.localScale;

            foreach (var component in source.StandInComponents)
            {
                if (!(component is Transform))
                {
                    map[component] = clone.StandInAddComponent(component.GetType(), false);
                }
            }

            for (int i = 0; i < source.transform.childCount; ++i)
            {
                var sourceChild = source.transform.GetChild(i).gameObject;
                var child = new GameObject(sourceChild.name);
                child.StandInSetActiveQuietly(sourceChild.activeSelf);
                child.transform.SetParent(clone.transform, false);
                CloneTree(sourceChild, child, map);
            }
        }

        // Copies the component's fields from its own class down to the engine base classes
        // (whose script state is not copied), plus Behaviour.enabled.
        private static void CopyComponent(Component source, Component clone, Dictionary<object, object> map)
        {
            if (source is Behaviour behaviour)
            {
                ((Behaviour)clone).mEnabled = behaviour.mEnabled;
            }
            CopyFields(source, clone, map, true, 0);
        }

        // Fields are copied as Unity's serializer would carry them: [NonSerialized] fields and
        // delegates are left alone, and so are a component's readonly fields (its constructor set
        // them). Arrays, lists, structs and [Serializable] classes are copied; references to
        // objects inside the cloned hierarchy point at the clones.
        private static void CopyFields(object source, object clone, Dictionary<object, object> map, bool component, int depth)
        {
            // Unlike Unity, which carries only public fields and fields marked [SerializeField],
            // every instance field is copied here, private ones included, unless it is
            // [NonSerialized], a delegate or a component's readonly field.
            for (var type = source.GetType(); type != null && type != typeof(Object) && type != typeof(Component)
                 && type != typeof(Behaviour) && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(field.FieldType) || (component && field.IsInitOnly))
                    {
                        continue;
                    }
                    field.SetValue(clone, CopyValue(field.GetValue(source), map, depth));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null || value is string)
            {
                return value;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out var clone) ? clone : obj;
            }

            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || depth >= kMaxCopyDepth)
            {
                return value;
            }
            if (value is Array array && array.Rank == 1)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; ++i)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)value;
                var copy = (IList)Activator.CreateInstance(type, list.Count);
                foreach (var item in list)
                {
                    copy.Add(CopyValue(item, map, depth + 1));
                }
                return copy;
            }
            bool systemType = type.Namespace != null && type.Namespace.StartsWith("System", StringComparison.Ordinal);
            if (type.IsValueType || (!systemType && type.IsDefined(typeof(SerializableAttribute), false)))
            {
                var copy = RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, map, false, depth + 1);
                return copy;
            }
            // Dictionaries, other System classes, multidimensional arrays and classes without
            // [Serializable] are shared by reference with the original here; Unity's serializer
            // does not carry such fields, so a Unity clone keeps whatever its own initialisation
            // gave them.
            return value;
        }
    }
}
