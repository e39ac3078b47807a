// Stand-in for the Unity engine (not Unity's code): the host side of the player (runs frames, resets the engine, sets the display).
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandInPlayer
    {
        private const float kDefaultFrameStep = 1f / 60f;

        // Seconds one frame advances (unscaled).
        public static float FrameStep { get; set; } = kDefaultFrameStep;

        // One frame, in Unity's order.
        public static void RunFrame()
        {
            Time.StandInAdvance(FrameStep);
            Input.StandInBeginFrame();
            AsyncOperation.StandInCompleteDue();
            MonoBehaviour.StandInRunStartAndUpdate();
            Coroutine.StandInResume(false);
            MonoBehaviour.StandInSendToStarted("LateUpdate");
            GUIUtility.StandInRunOnGUI(MonoBehaviour.StandInRunOnGUI);
            Coroutine.StandInResume(true);
            Object.StandInDestroyDue();
            Screen.StandInApplyPending();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                RunFrame();
            }
        }

        // Destroys every GameObject at once (their scripts get OnDisable and OnDestroy) and
        // unloads every bundle, then starts again: one empty active scene, time at zero, the
        // default display, no input, fresh loggers.
        public static void Reset()
        {
            // Objects made by OnDestroy go in the next round.
            while (GameObject.sAll.Count > 0)
            {
                foreach (var gameObject in GameObject.sAll.ToArray())
                {
                    if (gameObject != null && gameObject.transform.parent == null)
                    {
                        Object.DestroyImmediate(gameObject);
                    }
                }
            }
            AssetBundle.StandInReset();
            Object.StandInClearPendingDestroys();
            Coroutine.StandInReset();
            AsyncOperation.StandInReset();
            Camera.StandInReset();
            SceneManager.StandInReset();
            Time.StandInReset();
            FrameStep = kDefaultFrameStep;
            Screen.StandInReset();
            Input.StandInReset();
            StandInRendering.Reset();
            Debug.StandInReset();
        }

        // The display the host has: the screen size now, and the modes it offers.
        public static void SetDisplay(int width, int height, params Resolution[] resolutions)
        {
            Screen.StandInSetDisplay(width, height, resolutions);
        }
    }
}
