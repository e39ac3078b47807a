using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Carbon.Core.Unity
{
    public sealed partial class CarbonBootLoader : MonoBehaviour
    {
        private const string kMasterScene = "master";
        private const string kLevelEditorScene = "LevelEditor";
        private const string kAssetValidatorScene = "PBR Validation";

        private string mSceneToLoad;

        #region Static and properties
        private static bool sPauseOnLoad;
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake()
        {
#if UNITY_EDITOR
            if ( UnityScene.CachedActiveScene.Name.Contains(kCarbonBootLoaderSceneName) )
#endif
            {
                DontDestroyOnLoad(gameObject);
            }
#if UNITY_EDITOR
            else
            {
                // scene already loaded and Awake has started executing, we're done here.
                GameObject.Destroy(this.gameObject);
                return;
            }

            switch ( UnityScene.CachedActiveScene.Name )
            {
                case kLevelEditorScene:
                case kAssetValidatorScene:
                    this.mSceneToLoad = kMasterScene;
                    break;
                default:
                    this.mSceneToLoad = kLevelEditorScene;
                    break;
            }
#else
            this.mSceneToLoad = kMasterScene;
#endif
            if ( sPauseOnLoad )
            {
                Pausing.GamePaused = true;
                StartCoroutine(PauseOnLoad());
            }
            else
            {
                UnityScene.LoadSceneAsync(this.mSceneToLoad);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IEnumerator PauseOnLoad()
        {
            yield return new WaitForSeconds(0.5f);

            Pausing.GamePaused = false;

            UnityScene.LoadSceneAsync(this.mSceneToLoad);
        }
    }
}
