using UnityEngine;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Keeps its GameObject alive across scene loads.
    /// </summary>
    public sealed class DontDestroyHelper : MonoBehaviour
    {
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
