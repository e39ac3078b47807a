// Stand-in for the Unity engine (not Unity's code): Graphics.Blit, recorded instead of drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Graphics
    {
        private static readonly List<StandInBlit> sBlits = new List<StandInBlit>();

        // Every blit since the last StandInPlayer.Reset, in call order.
        public static IReadOnlyList<StandInBlit> StandInBlits => sBlits;

        // Copies with Unity's default blit material: recorded with no material and pass -1.
        public static void Blit(Texture source, RenderTexture dest)
        {
            sBlits.Add(new StandInBlit(source, dest, null, -1));
        }

        // pass -1 means all passes of the material.
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            if (mat == null)
            {
                throw new ArgumentNullException(nameof(mat));
            }
            sBlits.Add(new StandInBlit(source, dest, mat, pass));
        }

        internal static void StandInReset()
        {
            sBlits.Clear();
        }

        public sealed class StandInBlit
        {
            public StandInBlit(Texture source, RenderTexture dest, Material material, int pass)
            {
                Source = source;
                Dest = dest;
                Material = material;
                Pass = pass;
            }

            public Texture Source { get; }
            public RenderTexture Dest { get; }
            public Material Material { get; }
            public int Pass { get; }
        }
    }
}
