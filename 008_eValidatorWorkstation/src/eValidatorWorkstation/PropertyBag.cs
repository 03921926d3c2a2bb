/*
 * Shows a list of properties defined at run time in a WinForms PropertyGrid by answering the
 * grid's type-descriptor queries itself. GetProperties wraps each PropertySpec in a
 * PropertySpecDescriptor, and each descriptor sends reads and writes back to the bag. The bag then
 * raises GetValue or SetValue, so the owner supplies and stores the actual values. Apart from the
 * property list and the default property, the descriptor calls defer to TypeDescriptor's defaults
 * for this object. SettingValuesConverter can be set as a spec's converter to turn a text property
 * into a closed drop-down list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

namespace eValidatorWorkstation
{
    /// <summary>
    /// An object for the property grid whose properties are the PropertySpecs in Properties; the
    /// grid reads and writes their values through the GetValue and SetValue events.
    /// </summary>
    public class PropertyBag : ICustomTypeDescriptor
    {
        /// <summary>
        /// Read on every GetProperties call, so changes to the list take effect the next time the
        /// grid asks for properties.
        /// </summary>
        public List<PropertySpec> Properties { get; } = new List<PropertySpec>();

        public event PropertySpecEventHandler GetValue;

        public event PropertySpecEventHandler SetValue;

        internal object OnGetValue(PropertySpec spec)
        {
            // The args start out holding the spec's default, so with no handler, or a handler that
            // leaves Value alone, the grid shows DefaultValue.
            var e = new PropertySpecEventArgs(spec, spec.DefaultValue);
            GetValue?.Invoke(this, e);
            return e.Value;
        }

        internal void OnSetValue(PropertySpec spec, object value)
        {
            // With no handler subscribed, the edited value is dropped.
            SetValue?.Invoke(this, new PropertySpecEventArgs(spec, value));
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored: every spec is returned in list order, each wrapped
            // in a new descriptor.
            return new PropertyDescriptorCollection(Properties.Select(p => (PropertyDescriptor)new PropertySpecDescriptor(this, p)).ToArray());
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(new Attribute[0]);
        }

        public AttributeCollection GetAttributes() => TypeDescriptor.GetAttributes(this, true);

        public string GetClassName() => TypeDescriptor.GetClassName(this, true);

        public string GetComponentName() => TypeDescriptor.GetComponentName(this, true);

        public TypeConverter GetConverter() => TypeDescriptor.GetConverter(this, true);

        public EventDescriptor GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);

        /// <summary>
        /// No property is marked as the default one.
        /// </summary>
        public PropertyDescriptor GetDefaultProperty() => null;

        public object GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);

        public EventDescriptorCollection GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes, true);

        public EventDescriptorCollection GetEvents() => TypeDescriptor.GetEvents(this, true);

        /// <summary>
        /// The grid passes this bag as the component to each descriptor; the descriptors ignore
        /// that argument and use the bag they were built with.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd) => this;

        private class PropertySpecDescriptor : PropertyDescriptor
        {
            private readonly PropertyBag _bag;
            private readonly PropertySpec _spec;

            public PropertySpecDescriptor(PropertyBag bag, PropertySpec spec)
                : base(spec.Name, Attributes(spec))
            {
                _bag = bag;
                _spec = spec;
            }

            private static Attribute[] Attributes(PropertySpec spec)
            {
                // A null description becomes an empty one, while Category is passed on as given.
                var attributes = new List<Attribute> { new CategoryAttribute(spec.Category), new DescriptionAttribute(spec.Description ?? "") };
                if (spec.EditorType != null)
                    attributes.Add(new EditorAttribute(spec.EditorType, typeof(UITypeEditor)));
                if (spec.ConverterType != null)
                    attributes.Add(new TypeConverterAttribute(spec.ConverterType));
                return attributes.ToArray();
            }

            public override Type ComponentType => typeof(PropertyBag);

            public override bool IsReadOnly => false;

            public override Type PropertyType => _spec.Type;

            /// <summary>
            /// Reset is never offered, and ResetValue does nothing to match.
            /// </summary>
            public override bool CanResetValue(object component) => false;

            public override object GetValue(object component) => _bag.OnGetValue(_spec);

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value) => _bag.OnSetValue(_spec, value);

            /// <summary>
            /// Returning false keeps the grid from showing any value in bold as changed from its
            /// default.
            /// </summary>
            public override bool ShouldSerializeValue(object component) => false;
        }
    }

    /// <summary>
    /// Offers the values Util.GetStandardValuesForSetting lists for the property's name, e.g. the
    /// profile's severities for "Severity".
    /// </summary>
    public class SettingValuesConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;

        /// <summary>
        /// Exclusive means only the listed values can be chosen and no free text can be typed.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => true;

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // With no context or no descriptor the name is "", and Util is asked for the values of
            // that empty name.
            return new StandardValuesCollection(Util.GetStandardValuesForSetting(context?.PropertyDescriptor?.Name ?? ""));
        }
    }
}
