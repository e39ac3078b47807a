namespace Carbon.Attributes
{
    /// <summary>
    /// Base of the editable attribute data objects.
    /// </summary>
    public abstract class ObjectBase
    {
        /// <summary>
        /// Stores value in the property's backing field.
        /// </summary>
        protected void SetPropertyFast<T>(ref T field, T value)
        {
            field = value;
        }
    }
}
