namespace Carbon.Core.Unity
{
    public static class UnityObjectExtensions
    {
        /// <summary>
        /// True for a reference to an object the engine has destroyed: the reference is not null
        /// but the object compares equal to null.
        /// </summary>
        public static bool IsDestroyed(this UnityEngine.Object obj)
        {
            return !ReferenceEquals(obj, null) && obj == null;
        }
    }
}
