// Stand-in for the Unity engine (not Unity's code): scenes and SceneManager (scenes hold root GameObjects; a scene loaded by name starts empty).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// This stub offers only Single, while Unity's LoadSceneMode also has Additive.
    /// </summary>
    public enum LoadSceneMode
    {
        Single = 0
    }

    public enum UnloadSceneOptions
    {
        None = 0,
        UnloadAllEmbeddedSceneObjects = 1
    }

    public struct Scene
    {
        internal readonly int mHandle;

        internal Scene(int handle)
        {
            mHandle = handle;
        }

        public string name => SceneManager.StandInFind(mHandle)?.Name;

        public bool IsValid()
        {
            return SceneManager.StandInFind(mHandle) != null;
        }

        // In the order they became roots of this scene.
        public GameObject[] GetRootGameObjects()
        {
            var data = SceneManager.StandInFind(mHandle);
            // In this stub a scene that is not loaded gives an empty array, unlike Unity, which
            // throws an ArgumentException.
            return data != null ? data.Roots.ToArray() : new GameObject[0];
        }

        public override bool Equals(object other)
        {
            return other is Scene scene && scene.mHandle == mHandle;
        }

        public override int GetHashCode()
        {
            return mHandle;
        }
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public string Name;
            public readonly List<GameObject> Roots = new List<GameObject>();
        }

        // The loaded scenes by handle; handle 0 is no scene.
        private static readonly Dictionary<int, SceneData> sScenes = new Dictionary<int, SceneData>();
        private static int sNextHandle;
        private static int sActiveHandle;
        private static int sDontDestroyOnLoadHandle;

        static SceneManager()
        {
            StandInReset();
        }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return new Scene(sActiveHandle);
        }

        public static Scene CreateScene(string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName))
            {
                throw new ArgumentException("A scene name cannot be null or empty.");
            }
            foreach (var data in sScenes.Values)
            {
                if (data.Name == sceneName)
                {
                    throw new ArgumentException("A scene with the name '" + sceneName + "' already exists.");
                }
            }
            return new Scene(AddScene(sceneName));
        }

        // Single mode: when the load completes, every other scene (not the DontDestroyOnLoad one)
        // is unloaded with its objects and the new, empty scene becomes active.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return new AsyncOperation(() =>
            {
                int handle = AddScene(sceneName);
                foreach (var other in new List<int>(sScenes.Keys))
                {
                    if (other != handle && other != sDontDestroyOnLoadHandle)
                    {
                        RemoveScene(other);
                    }
                }
                sActiveHandle = handle;
                sceneLoaded?.Invoke(new Scene(handle), LoadSceneMode.Single);
            });
        }

        // The scene's objects are destroyed when the operation completes.
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options = UnloadSceneOptions.None)
        {
            if (!scene.IsValid())
            {
                throw new ArgumentException("Scene to unload is invalid");
            }
            int loadedScenes = sScenes.Count - (sDontDestroyOnLoadHandle != 0 ? 1 : 0);
            if (loadedScenes <= 1 && scene.mHandle != sDontDestroyOnLoadHandle)
            {
                Debug.LogError("Unloading the last loaded scene " + scene.name + " is not supported.");
                return null;
            }
            // This stub never reads options. In Unity, UnloadAllEmbeddedSceneObjects also unloads
            // the objects loaded from the scene's serialized file.
            return new AsyncOperation(() =>
            {
                if (sScenes.ContainsKey(scene.mHandle))
                {
                    RemoveScene(scene.mHandle);
                }
            });
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null)
            {
                throw new ArgumentException("Gameobject is not a root in a scene");
            }
            if (!scene.IsValid())
            {
                throw new ArgumentException("Scene is invalid");
            }
            StandInMoveRoot(go, scene.mHandle);
        }

        // --- Stand-in internals ---

        internal static int StandInActiveHandle => sActiveHandle;

        internal static SceneData StandInFind(int handle)
        {
            return handle != 0 && sScenes.TryGetValue(handle, out var data) ? data : null;
        }

        internal static void StandInAddRoot(GameObject go)
        {
            StandInFind(go.mSceneHandle)?.Roots.Add(go);
        }

        internal static void StandInRemoveRoot(GameObject go)
        {
            StandInFind(go.mSceneHandle)?.Roots.Remove(go);
        }

        internal static void StandInMoveRoot(GameObject go, int handle)
        {
            StandInRemoveRoot(go);
            go.mSceneHandle = handle;
            StandInAddRoot(go);
        }

        internal static int StandInDontDestroyOnLoadHandle()
        {
            if (sDontDestroyOnLoadHandle == 0)
            {
                sDontDestroyOnLoadHandle = AddScene("DontDestroyOnLoad");
            }
            return sDontDestroyOnLoadHandle;
        }

        // Drops every scene without running scripts (the objects are already gone) and starts
        // again with one empty active scene.
        internal static void StandInReset()
        {
            sScenes.Clear();
            sceneLoaded = null;
            sDontDestroyOnLoadHandle = 0;
            sActiveHandle = AddScene("Untitled");
        }

        private static int AddScene(string sceneName)
        {
            int handle = ++sNextHandle;
            sScenes.Add(handle, new SceneData { Name = sceneName });
            return handle;
        }

        // Destroys the scene's objects, then the scene; another loaded scene becomes active if
        // this one was.
        private static void RemoveScene(int handle)
        {
            foreach (var root in sScenes[handle].Roots.ToArray())
            {
                Object.DestroyImmediate(root);
            }
            sScenes.Remove(handle);
            if (handle == sDontDestroyOnLoadHandle)
            {
                sDontDestroyOnLoadHandle = 0;
            }
            if (handle == sActiveHandle)
            {
                sActiveHandle = 0;
                foreach (var other in sScenes.Keys)
                {
                    if (other != sDontDestroyOnLoadHandle)
                    {
                        sActiveHandle = other;
                        break;
                    }
                }
            }
        }
    }
}
