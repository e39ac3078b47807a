/*
 * Screen helpers built on Screen.width and Screen.height: a pixel-bounds test, and a centred
 * window rectangle sized as percentages of the screen.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using UnityEngine;

namespace Carbon.Core.Unity
{
    public static class ScreenHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsOnScreen(Vector3 screenPosition)
        {
            // Points on the edges count as on screen, and z is ignored.
            if(screenPosition.x < 0 || screenPosition.x > Screen.width
            || screenPosition.y < 0 || screenPosition.y > Screen.height)
            { return false; }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Rect GetWindowRect(float screenWidthPercentage, float screenHeightPercentage)
        {
            // On a 1920x1080 screen, 50 and 50 give a 960x540 rectangle at (480, 270).
            return new Rect((((float)Screen.width ) - ((float)(Screen.width  * screenWidthPercentage / 100f))) / 2
                           ,(((float)Screen.height) - ((float)(Screen.height * screenHeightPercentage / 100f))) / 2
                           , ((float)Screen.width ) * screenWidthPercentage / 100f
                           , ((float)Screen.height) * screenHeightPercentage / 100f
                           );
        }
    }
}
