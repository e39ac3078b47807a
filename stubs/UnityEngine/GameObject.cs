// Stand-in for the Unity engine (not Unity's code): GameObject (activation, layer, tag, components, scene membership).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Every GameObject not yet destroyed, in creation order.
        internal static readonly List<GameObject> sAll = new List<GameObject>();

        private readonly List<Component> mComponents = new List<Component>();
        private bool mActiveSelf = true;
        // The scene of a root object; 0 for an asset loaded from a bundle, which is in no scene.
        internal int mSceneHandle;
        private bool mDestroying;

        public GameObject(string name) : this(name, SceneManager.StandInActiveHandle)
        {
        }

        private GameObject(string name, int sceneHandle)
        {
            this.name = name;
            transform = new Transform();
            transform.mGameObject = this;
            mComponents.Add(transform);
            sAll.Add(this);
            mSceneHandle = sceneHandle;
            SceneManager.StandInAddRoot(this);
        }

        // A GameObject asset (a prefab loaded from a bundle): in no scene, so its scripts never run.
        internal static GameObject StandInCreateAsset(string name)
        {
            return new GameObject(name, 0);
        }

        public Transform transform { get; }

        /// <summary>
        /// Any int is accepted as the layer in this stub, unlike Unity, which gives an error for a
        /// layer outside 0 to 31 and leaves the layer unchanged.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string can be set as the tag in this stub, unlike Unity, which throws a
        /// UnityException when the tag is not defined in the project's tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public bool activeSelf => mActiveSelf;

        // Active itself, under active parents, and in a scene.
        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.mActiveSelf || t.gameObject.mDestroying)
                    {
                        return false;
                    }
                    if (t.parent == null)
                    {
                        return t.gameObject.mSceneHandle != 0;
                    }
                }
                return false;
            }
        }

        public Scene scene
        {
            get
            {
                var root = transform;
                while (root.parent != null)
                {
                    root = root.parent;
                }
                return new Scene(root.gameObject.mSceneHandle);
            }
        }

        public void SetActive(bool value)
        {
            if (mActiveSelf == value)
            {
                return;
            }
            mActiveSelf = value;
            StandInRefresh();
        }

        internal IReadOnlyList<Component> StandInComponents => mComponents;

        internal void StandInSetActiveQuietly(bool value)
        {
            mActiveSelf = value;
        }

        // Brings every script of this hierarchy in line with its activation (Awake, OnEnable,
        // OnDisable, coroutines stopped).
        internal void StandInRefresh()
        {
            foreach (var component in mComponents.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    MonoBehaviour.StandInRefresh(behaviour);
                }
            }
            for (int i = 0; i < transform.childCount; ++i)
            {
                transform.GetChild(i).gameObject.StandInRefresh();
            }
        }

        // --- Components ---

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return StandInAddComponent(componentType, true);
        }

        // Adds the components the type requires first; the new script wakes at once when this
        // object is active.
        internal Component StandInAddComponent(Type componentType, bool addRequired)
        {
            if (addRequired)
            {
                foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    if (GetComponent(require.m_Type0) == null)
                    {
                        AddComponent(require.m_Type0);
                    }
                }
            }
            Component component;
            MonoBehaviour.sStandInConstructing = true;
            try
            {
                component = (Component)Activator.CreateInstance(componentType, true);
            }
            finally
            {
                MonoBehaviour.sStandInConstructing = false;
            }
            component.mGameObject = this;
            mComponents.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.sAll.Add(behaviour);
                MonoBehaviour.StandInRefresh(behaviour);
            }
            return component;
        }

        internal void StandInRemoveComponent(Component component)
        {
            mComponents.Remove(component);
        }

        public Component GetComponent(Type type)
        {
            return mComponents.Find(type.IsInstanceOfType);
        }

        public T GetComponent<T>()
        {
            foreach (var component in mComponents)
            {
                if (component is T result)
                {
                    return result;
                }
            }
            return default;
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var component in mComponents)
            {
                if (component is T result)
                {
                    results.Add(result);
                }
            }
        }

        // Depth first, this object first; inactive objects count only when includeInactive.
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var results = new List<T>();
            GetComponentsInChildren(includeInactive, results);
            return results.Count > 0 ? results[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var results = new List<T>();
            GetComponentsInChildren(includeInactive, results);
            return results.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(includeInactive, results);
        }

        private void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (var component in mComponents)
            {
                if (component is T result)
                {
                    results.Add(result);
                }
            }
            for (int i = 0; i < transform.childCount; ++i)
            {
                transform.GetChild(i).gameObject.CollectInChildren(includeInactive, results);
            }
        }

        // This object first, then up through its parents.
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    var result = t.gameObject.GetComponent<T>();
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return default;
        }

        // --- Destruction ---

        // OnDisable through the hierarchy, then OnDestroy, then the objects leave the world.
        internal override void StandInDestroy()
        {
            mDestroying = true;
            StandInRefresh();

            var hierarchy = new List<GameObject>();
            CollectHierarchy(hierarchy);

            if (transform.parent != null)
            {
                transform.parent.StandInRemoveChild(transform);
            }
            else
            {
                SceneManager.StandInRemoveRoot(this);
            }

            foreach (var gameObject in hierarchy)
            {
                foreach (var component in gameObject.mComponents.ToArray())
                {
                    component.StandInDestroy();
                }
                gameObject.mDestroyed = true;
                sAll.Remove(gameObject);
            }
        }

        private void CollectHierarchy(List<GameObject> hierarchy)
        {
            hierarchy.Add(this);
            for (int i = 0; i < transform.childCount; ++i)
            {
                transform.GetChild(i).gameObject.CollectHierarchy(hierarchy);
            }
        }
    }
}
