using System.Collections;
using UnityEngine;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Runs coroutines for classes that are not MonoBehaviours, on a hidden object that survives
    /// scene loads. The object is made on first use, and made again if it was destroyed.
    /// </summary>
    public sealed class WorkaroundCoroutineRunner : MonoBehaviour
    {
        // --- Fields ---
        private static WorkaroundCoroutineRunner sInstance;

        public static WorkaroundCoroutineRunner Instance
        {
            get
            {
                if (sInstance == null)
                {
                    var host = new GameObject(nameof(WorkaroundCoroutineRunner));
                    host.hideFlags = HideFlags.HideAndDontSave;
                    DontDestroyOnLoad(host);
                    sInstance = host.AddComponent<WorkaroundCoroutineRunner>();
                }

                return sInstance;
            }
        }

        public void Run(IEnumerator coroutine)
        {
            StartCoroutine(coroutine);
        }
    }
}
