/*
 * Carries a PropertySpec and an associated value to event handlers; Property is fixed at
 * construction, while Value has a setter so a handler can replace it.
 */
using System;

namespace eValidatorWorkstation
{
    public class PropertySpecEventArgs : EventArgs
    {
        private PropertySpec property;
        private object val;

        public PropertySpecEventArgs(PropertySpec property, object val)
        {
            this.property = property;
            this.val = val;
        }

        public PropertySpec Property
        {
            get { return property; }
        }

        public object Value
        {
            get { return val; }
            set { val = value; }
        }
    }
}
