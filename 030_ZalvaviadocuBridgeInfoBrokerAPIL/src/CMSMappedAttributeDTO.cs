/*
 * Holds one mapped attribute as an ID, an inherit flag and a list of raw values whose type is
 * tracked in ValueType. Writing Value appends to the list through AddValue, which also updates
 * ValueType. Reading Value folds the list back into null, a single object or the list itself.
 * ValueAs converts each stored value to a requested type and folds the result the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract]
    public class CMSMappedAttributeDTO
    {
        /// <summary>
        /// Only this raw list is serialized; Value has no DataMember attribute and is computed from
        /// the list and ValueType each time it is read.
        /// </summary>
        [DataMember]
        public List<object> AttributeValue { get; set; } = new List<object>();

        public CMSMappedAttributeDTO()
        {
        }

        /// <summary>
        /// Passes value through the Value setter, so a list argument is split into its elements.
        /// </summary>
        public CMSMappedAttributeDTO(string id, object value)
        {
            ID = id;
            Value = value;
        }

        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public AttributeValueTypesEnumDTO ValueType { get; set; }

        [DataMember]
        public bool Inherit { get; set; }

        public object Value
        {
            get
            {
                // While ValueType is Empty the getter returns null even if elements exist. With
                // exactly one element it returns that element; otherwise it returns the list, so
                // zero elements under a non-Empty type give an empty list.
                if (ValueType == AttributeValueTypesEnumDTO.Empty)
                {
                    return null;
                }
                else if (AttributeValue.Count == 1)
                {
                    return AttributeValue[0];
                }

                return AttributeValue;
            }
            set
            {
                // A string is an IEnumerable of char, so it is tested first and stored whole;
                // other enumerables are split, e.g. new[] {1, 2} adds 1 and 2 and sets ValueType
                // to Integer. The setter never clears, so a second assignment appends to the
                // earlier values, and null is stored as one null element with ValueType Unknown.
                if (!(value is string stringValue) &&
                    value is IEnumerable listValue)
                {
                    foreach (var listElement in listValue)
                    {
                        AddValue(listElement);
                    }
                }
                else
                {
                    AddValue(value);
                }
            }
        }

        /// <summary>
        /// Returns Value unchanged when the requested type matches ValueType. Otherwise it converts
        /// every element, e.g. {"1","2"} stored as String gives a list of 1 and 2 for Integer.
        /// </summary>
        public object ValueAs(AttributeValueTypesEnumDTO valueType)
        {
            if (valueType == ValueType)
            {
                return Value;
            }

            var convertedAttributeValues = new List<object>();

            // Any failure reaches the caller as a FormatException naming the target type,
            // including a null element and the ArgumentOutOfRangeException that the default branch
            // throws for Empty or Unknown.
            try
            {
                switch (valueType)
                {
                    case AttributeValueTypesEnumDTO.String:
                        convertedAttributeValues.AddRange(AttributeValue.Select(obj => obj.ToString()));
                        break;
                    case AttributeValueTypesEnumDTO.DateTime:
                        convertedAttributeValues.AddRange(
                            AttributeValue.Select(Convert.ToDateTime)
                                .Cast<object>());
                        break;
                    case AttributeValueTypesEnumDTO.Boolean:
                        convertedAttributeValues.AddRange(AttributeValue.Select(Convert.ToBoolean)
                            .Cast<object>());
                        break;
                    case AttributeValueTypesEnumDTO.Integer:
                        // Convert.ToInt32 rounds doubles to the nearest even integer, so 2.5
                        // becomes 2 and 3.5 becomes 4.
                        convertedAttributeValues.AddRange(AttributeValue.Select(Convert.ToInt32).Cast<object>());
                        break;
                    case AttributeValueTypesEnumDTO.Double:
                        convertedAttributeValues.AddRange(AttributeValue.Select(Convert.ToDouble).Cast<object>());
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("type");
                }
            }
            catch (Exception ex)
            {
                throw new FormatException("Can't convert to " + valueType.ToString(), ex);
            }

            // Folds like the Value getter, except that no elements give null here instead of an
            // empty list.
            if (convertedAttributeValues.Count == 0)
            {
                return null;
            }
            else if (convertedAttributeValues.Count == 1)
            {
                return convertedAttributeValues[0];
            }

            return convertedAttributeValues;
        }

        /// <summary>
        /// ValueType follows only the last added element, so 1 followed by "a" leaves ValueType as
        /// String with an int still in the list.
        /// </summary>
        private void AddValue(object singleValue)
        {
            AttributeValue.Add(singleValue);
            if (singleValue is string)
            {
                ValueType = AttributeValueTypesEnumDTO.String;
            }
            else if (singleValue is bool)
            {
                ValueType = AttributeValueTypesEnumDTO.Boolean;
            }
            else if (singleValue is DateTime)
            {
                ValueType = AttributeValueTypesEnumDTO.DateTime;
            }
            else if (singleValue is double)
            {
                ValueType = AttributeValueTypesEnumDTO.Double;
            }
            else if (singleValue is int)
            {
                ValueType = AttributeValueTypesEnumDTO.Integer;
            }
            else
            {
                ValueType = AttributeValueTypesEnumDTO.Unknown;
            }
        }

        /// <summary>
        /// ID "Title" with the single value "abc" gives "Title -&gt; abc (String)"; with several
        /// values, the list's type name is printed instead of its elements.
        /// </summary>
        public override string ToString()
        {
            return $"{ID} -> {Value} ({ValueType})";
        }
    }
}
