namespace Carbon.Core
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// The array's length, or 0 for a null array.
        /// </summary>
        public static int LengthSafe<T>(this T[] array)
        {
            return array == null ? 0 : array.Length;
        }
    }
}
