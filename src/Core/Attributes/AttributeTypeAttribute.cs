using System;

namespace Carbon.Attributes
{
    /// <summary>
    /// Marks a class as an attribute data type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AttributeTypeAttribute : Attribute
    {
    }
}
