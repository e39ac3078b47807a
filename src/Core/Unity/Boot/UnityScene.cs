using UnityEngine;
using UnityEngine.SceneManagement;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Scene loading for the framework, over the engine's SceneManager.
    /// </summary>
    public static class UnityScene
    {
        /// <summary>
        /// Starts loading the named scene in place of the open ones.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return SceneManager.LoadSceneAsync(sceneName);
        }
    }
}
