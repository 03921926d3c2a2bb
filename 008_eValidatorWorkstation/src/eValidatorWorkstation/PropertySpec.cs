using System;

namespace eValidatorWorkstation
{
    /// <summary>
    /// One property shown in a property grid: its name, the category it is listed under, its
    /// description, value type and default, and optionally the editor and converter the grid uses.
    /// </summary>
    public class PropertySpec
    {
        public PropertySpec(string name, Type type, string category, string description, object defaultValue)
        {
            Name = name;
            Type = type;
            Category = category;
            Description = description;
            DefaultValue = defaultValue;
        }

        public string Name { get; private set; }

        public Type Type { get; private set; }

        public string Category { get; private set; }

        public string Description { get; private set; }

        public object DefaultValue { get; private set; }

        /// <summary>
        /// A UITypeEditor type, e.g. UITypeEditor_Bool; null for the type's own editor.
        /// </summary>
        public Type EditorType { get; set; }

        /// <summary>
        /// A TypeConverter type, e.g. one offering Util.GetStandardValuesForSetting; null for the
        /// type's own converter.
        /// </summary>
        public Type ConverterType { get; set; }
    }
}
