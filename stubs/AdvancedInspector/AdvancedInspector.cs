/*
 * Stand-in for the AdvancedInspector editor package: the attributes the game's files put on their
 * classes and fields (they only shape the Unity editor, so here they carry their settings and do
 * nothing) and UDictionary, a Dictionary that Unity could serialize.
 */
using System;
using System.Collections.Generic;

namespace AdvancedInspector
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class AdvancedInspectorAttribute : Attribute
    {
        public bool InspectDefaultItems { get; set; }
        public bool ShowScript { get; set; } = true;

        public AdvancedInspectorAttribute() { }

        public AdvancedInspectorAttribute(bool inspectDefaultItems, bool showScript)
        {
            InspectDefaultItems = inspectDefaultItems;
            ShowScript = showScript;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public class InspectAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExpandableAttribute : Attribute
    {
        public bool Expandable { get; set; }
        public ExpandableAttribute(bool expandable) { Expandable = expandable; }
    }

    /// <summary>A list or array shown with one entry per name of EnumType.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class CollectionAttribute : Attribute
    {
        public Type EnumType { get; set; }
        public bool Sortable { get; set; } = true;

        public CollectionAttribute() { }
        public CollectionAttribute(Type enumType) { EnumType = enumType; }
    }

    /// <summary>Base of the attributes that pick a custom field editor.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public abstract class FieldAttribute : Attribute { }

    [Serializable]
    public class UDictionary<TKey, TValue> : Dictionary<TKey, TValue> { }
}
