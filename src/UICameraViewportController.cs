/*
 * Letterboxes the camera tagged UICamera to a 16:9 viewport, applying the screen size once on
 * Awake and again on each resolution change while bound to an IResolutionSettings service.
 * Landscape screens narrower than 16:9 get a full-width band centred vertically; every other shape
 * gets the full viewport.
 */
using UnityEngine;

namespace Carbon.Core.Unity
{
    using Rendering;
    using Services;

    public class UICameraViewportController : MonoBehaviour, IUse<IResolutionSettings>
    {
        private const int kExpectWidth = 16;
        private const int kExpectHeight = 9;

        private readonly Rect mDefaultViewportRect = new Rect(0, 0, 1, 1);

        private const string kUICameraTag = "UICamera";

        private void Awake()
        {
            // Applies the current screen size once when the component wakes, before any
            // resolution-change event arrives.
            ScreenResolution(new IntVector2(Screen.width, Screen.height));
        }

        private Camera GetTheUICamera()
        {
            // Returns the first enabled camera carrying the tag, or null if none; the search runs
            // again on every resolution change.
            foreach (var c in Camera.allCameras)
            {
                if (c.CompareTag(kUICameraTag))
                {
                    return c;
                }
            }

            return null;
        }

        private void ScreenResolution(IntVector2 NewResolution)
        {
            var uiCamera = GetTheUICamera();

            float w = NewResolution.x;
            float h = NewResolution.y;

            float screenRatio = ((float)w / h);
            float targetRatio = ((float)kExpectWidth / kExpectHeight);

            if (uiCamera)
            {
                if (w > h && screenRatio < targetRatio)
                {
                    // For 1600x1200, newHeight = 9*1600 / (16*1200) = 0.75, so the rect starts at
                    // y 0.125 and covers three quarters of the height.
                    float newHeight = (kExpectHeight * w) / (kExpectWidth * h);
                    uiCamera.rect = new Rect(0, (1f - newHeight) / 2f, 1, newHeight);
                }
                else
                {
                    uiCamera.rect = mDefaultViewportRect;
                }
            }
        }

        public void Bind(IResolutionSettings service)
        {
            service.OnResolutionChanged += ScreenResolution;
        }

        public void Unbind(IResolutionSettings service)
        {
            service.OnResolutionChanged -= ScreenResolution;
        }
    }
}
