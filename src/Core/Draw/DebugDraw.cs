using System;
using Carbon.Core.XForm;
using UnityEngine;

namespace Carbon.Core
{
    /// <summary>
    /// Base of the debug shape drawer. The drawer made last is the one Instance returns; the
    /// engine-side drawer stages shapes between BeginTick and Present.
    /// </summary>
    public abstract class DebugDraw
    {
        // --- Types ---
        public enum DrawCoordinates
        {
            /// <summary>x and y are screen pixels; z is dropped.</summary>
            ScreenSpacePixel,
            /// <summary>x and y are fractions 0..1 of the screen size; z is dropped.</summary>
            ScreenSpaceFraction,
            WorldSpace,
            /// <summary>A world point taken through the main camera to a screen fraction.</summary>
            ToCameraNormalized2D,
        }

        /// <summary>
        /// Each value picks a material; the values run from 0 without gaps, since drawers index
        /// their groups by them.
        /// </summary>
        public enum DrawOpacity
        {
            /// <summary>Drawn over everything: no depth test and no depth write.</summary>
            ShapesNoDepthOccludeTernary,
        }

        /// <summary>
        /// Sets CurrentDrawSpace until disposed, then puts back the value it replaced.
        /// </summary>
        public struct CoordinateSpaceScope : IDisposable
        {
            private readonly DrawCoordinates mPrevious;

            public CoordinateSpaceScope(DrawCoordinates drawSpace)
            {
                mPrevious = CurrentDrawSpace;
                CurrentDrawSpace = drawSpace;
            }

            public void Dispose()
            {
                CurrentDrawSpace = mPrevious;
            }
        }

        /// <summary>
        /// Sets CurrentOpacity until disposed, then puts back the value it replaced.
        /// </summary>
        public struct OpacityScope : IDisposable
        {
            private readonly DrawOpacity mPrevious;

            public OpacityScope(DrawOpacity opacity)
            {
                mPrevious = CurrentOpacity;
                CurrentOpacity = opacity;
            }

            public void Dispose()
            {
                CurrentOpacity = mPrevious;
            }
        }

        // --- Constants ---
        private const string kShaderName = "Hidden/Internal-Colored";
        private const float kCompareFunctionAlways = 8.0f;

        // --- Fields ---
        private Material[] mOpacityMats = new Material[Enum.GetValues(typeof(DrawOpacity)).Length];

        // --- Static Properties ---
        public static DebugDraw Instance { get; private set; }

        public static DrawCoordinates CurrentDrawSpace { get; private set; } = DrawCoordinates.WorldSpace;

        public static DrawOpacity CurrentOpacity { get; private set; }

        protected DebugDraw()
        {
            Instance = this;
        }

        /// <summary>
        /// The material for an opacity, made on first use and kept by the drawer.
        /// </summary>
        public static object GetOpacityMat(DrawOpacity opacity, DebugDraw drawer)
        {
            Material mat = drawer.mOpacityMats[(int)opacity];
            if (mat == null)
            {
                mat = new Material(Shader.Find(kShaderName)) { name = "DebugDraw_" + opacity };
                switch (opacity)
                {
                    case DrawOpacity.ShapesNoDepthOccludeTernary:
                        mat.SetFloat("_ZTest", kCompareFunctionAlways);
                        mat.SetFloat("_ZWrite", 0.0f);
                        break;
                }

                drawer.mOpacityMats[(int)opacity] = mat;
            }

            return mat;
        }

        /// <summary>
        /// The transform's position as the main camera sees it: x and y are fractions 0..1 of the
        /// screen (the viewport) and z is the distance in front of the camera. Without a main
        /// camera the transform is returned unchanged.
        /// </summary>
        public XForm3D ToCameraFractionalScreenSpace(XForm3D xform)
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                return xform;
            }

            return XForm3D.CreateTranslation(camera.WorldToViewportPoint(xform.Translation()));
        }

        // --- Drawer ---
        /// <summary>
        /// A context for drawing shapes in drawSpace with the material of opacity; shapes live
        /// secondsToLive, or to the end of the frame when it is zero or less. Disposing the
        /// context calls InternalOnEndContextScope.
        /// </summary>
        public abstract DebugDrawContext CreateScopedDrawContext(DrawCoordinates drawSpace, DrawOpacity opacity, float secondsToLive = 0.0f);

        public abstract void InternalOnEndContextScope(DebugDrawContext context);

        /// <summary>Start of a frame's drawing, on the main thread.</summary>
        public abstract void BeginTick();

        public abstract void EndTick();

        /// <summary>Start of a worker thread's share of the frame.</summary>
        public abstract void BeginPartialTick();

        public abstract void EndPartialTick();

        /// <summary>Drops the shapes staged so far.</summary>
        public abstract void ClearStaged();

        /// <summary>Hands the staged shapes on to be drawn.</summary>
        public abstract void Present();
    }
}
