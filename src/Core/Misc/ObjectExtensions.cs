namespace Carbon.Core
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// A plain reference check: a destroyed Unity object that still exists in memory counts
        /// as not null.
        /// </summary>
        public static bool IsNotNull(this object value)
        {
            return !ReferenceEquals(value, null);
        }
    }
}
