/*
 * Attribute that says how a property is offered for editing: whether it may be edited, the name
 * shown, the category it is grouped under and a description. All four are set by the constructor
 * and are read-only afterwards.
 */
using System;

namespace Carbon.Attributes
{
    /// <summary>
    /// How an attribute property is shown for editing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PropertyMetadataAttribute : Attribute
    {
        public bool IsEditable { get; }
        public string DisplayName { get; }
        public string Category { get; }
        public string Description { get; }

        public PropertyMetadataAttribute(bool isEditable, string displayName, string category, string description)
        {
            IsEditable = isEditable;
            DisplayName = displayName;
            Category = category;
            Description = description;
        }
    }
}
