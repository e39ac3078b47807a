// Stand-in for the Unity engine (not Unity's code): Texture, Texture2D, Cubemap and RenderTexture (sizes and the temporary pool; no pixels).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public class Texture : Object
    {
        protected Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }
    }

    public sealed class Texture2D : Texture
    {
        private static Texture2D sWhiteTexture;

        public Texture2D(int width, int height) : base(width, height)
        {
        }

        // A small white texture, made again if it was destroyed.
        public static Texture2D whiteTexture
        {
            get
            {
                if (sWhiteTexture == null)
                {
                    sWhiteTexture = new Texture2D(4, 4) { name = "UnityWhite" };
                }
                return sWhiteTexture;
            }
        }
    }

    public sealed class Cubemap : Texture
    {
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain) : base(width, width)
        {
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> sHeldTemporaries = new List<RenderTexture>();
        private static readonly List<RenderTexture> sFreeTemporaries = new List<RenderTexture>();

        private readonly int mDepth;

        public RenderTexture(int width, int height, int depth) : base(width, height)
        {
            mDepth = depth;
        }

        // Temporaries handed out by GetTemporary and not yet released, oldest first.
        public static IReadOnlyList<RenderTexture> StandInHeldTemporaries => sHeldTemporaries;

        // Reuses a released temporary of the same size and depth, as Unity's pool does.
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            RenderTexture texture = sFreeTemporaries.Find(t => t.width == width && t.height == height && t.mDepth == depthBuffer);
            if (texture != null)
            {
                sFreeTemporaries.Remove(texture);
            }
            else
            {
                texture = new RenderTexture(width, height, depthBuffer);
            }
            sHeldTemporaries.Add(texture);
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null)
            {
                return;
            }
            if (!sHeldTemporaries.Remove(temp))
            {
                Debug.LogError("Attempting to release RenderTexture that was not gotten as a temp buffer");
                return;
            }
            sFreeTemporaries.Add(temp);
        }

        internal static void StandInReset()
        {
            sHeldTemporaries.Clear();
            sFreeTemporaries.Clear();
        }
    }
}
