namespace Carbon.Core.Unity.Shaders
{
    /// <summary>
    /// Pass indices of the blur shader, in the order the blur runs them: the downsample is pass 0,
    /// then the vertical and horizontal blur.
    /// </summary>
    public static class ShaderPass
    {
        public const int BlurVertical = 1;
        public const int BlurHorizontal = 2;
    }
}
