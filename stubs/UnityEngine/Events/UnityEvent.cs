// Stand-in for the Unity engine (not Unity's code): UnityEvent and UnityAction (runtime listeners only).
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    // SceneManager.sceneLoaded's handler type.
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [System.Serializable]
    public class UnityEvent
    {
        UnityAction mCalls;

        public void AddListener(UnityAction call)
        {
            mCalls += call;
        }

        /// <summary>
        /// Calls the listeners in the order they were added.
        /// </summary>
        public void Invoke()
        {
            mCalls?.Invoke();
        }
    }
}
