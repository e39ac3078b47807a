using UnityEngine;
using Carbon.Core.Unity.Shaders;
using Carbon.Core.Utility;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Unity
{
    public class Blur
    {
        [Range(0.0f, 2.0f)]
        public int DownsampleSteps = 1;

        [Range(0.0f, 10.0f)]
        public float BlurSize = 3.0f;

        [Range(1, 4)]
        public int BlurIterations = 2;

        private Shader mShader;
        private Material mMaterial;

        /// <summary>
        /// The blur material is made from the given blur shader.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Blur(Shader shader)
        {
            mShader = shader;
            mMaterial = new Material(mShader);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PostProcess(RenderTexture source, RenderTexture destination)
        {
            // downsample the source
            RenderTexture buffer = RenderTexture.GetTemporary(source.width >> DownsampleSteps, source.height >> DownsampleSteps, 0);
            Graphics.Blit(source, buffer);

            RenderTexture buffer2 = RenderTexture.GetTemporary(source.width >> DownsampleSteps, source.height >> DownsampleSteps, 0);

            for (var i = 0; i < BlurIterations; i++)
            {
                // Each pass widens the kernel. With DownsampleSteps 0 the divisor (1<<0)-1 is
                // zero, so it is taken as 1, as for one step.
                this.mMaterial.SetFloat("_Size", BlurSize * ((i * 1.0f / Mathf.Max(1, (1 << DownsampleSteps) - 1)) + 1.0f));

                // vertical blur it into the second buffer
                Graphics.Blit(buffer, buffer2, this.mMaterial, ShaderPass.BlurVertical);

                // horizontal blur it back into the first one
                Graphics.Blit(buffer2, buffer, this.mMaterial, ShaderPass.BlurHorizontal);
            }

            // Temporary textures go back to the pool on every call; leaving one out leaks a render
            // texture each frame.
            RenderTexture.ReleaseTemporary(buffer2);

            // upsample the blurred image right back into the destination
            Graphics.Blit(buffer, destination);
            RenderTexture.ReleaseTemporary(buffer);
        }
    }
}
