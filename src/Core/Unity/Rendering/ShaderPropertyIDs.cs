using UnityEngine;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Ids of global shader properties, looked up once.
    /// </summary>
    public static class ShaderPropertyIDs
    {
        public static readonly int _Exposure = Shader.PropertyToID("_Exposure");
        public static readonly int _SkyMatrix = Shader.PropertyToID("_SkyMatrix");
    }
}
