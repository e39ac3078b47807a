/*
 * Wraps FXAA antialiasing as a post-processing component and holds the shader property IDs it
 * uses.
 */
namespace UnityEngine.PostProcessing
{
    public sealed class FxaaComponent : PostProcessingComponentRenderTexture<AntialiasingModel>
    {
        private bool mActive;

        public override bool active
        {
            get
            {
                // The setter only stores the flag; reading also needs the base check, FXAA
                // selected in the context and no interruption.
                return base.active && mActive && context.antialiasing == AntialiasingModel.Method.Fxaa && !context.interrupted;
            }                  
            set
            {
                mActive = value;
            }
        }

        static class Uniforms
        {
            internal static readonly int _QualitySettings    = Shader.PropertyToID("_QualitySettings");
            internal static readonly int _ConsoleSettings = Shader.PropertyToID("_ConsoleSettings");
        }
    }
}
