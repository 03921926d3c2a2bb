/*
 * Models search criteria as a tree of conditions and renders it as the compact XML string that
 * Search takes. The fluent chain runs through shared state. Where and And return a
 * SearchAttributeCondition holding a back-reference to its SearchCriteria. Is or IsLess then set
 * that condition's operator and value and hand back the same criteria for the next call. ToString
 * builds the root element, and each condition produces its own element through ToXml.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    /// <summary>
    /// Builds the criteria string that Search takes. The string is XML:
    /// <code>
    /// &lt;criteria types="Document" permission="Read"&gt;CONDITION&lt;/criteria&gt;
    /// CONDITION: &lt;condition key="1ID" op="EQ" value="D1"/&gt;  (op EQ = IsEqual, LT = IsLess)
    ///          | &lt;group op="AND"&gt;CONDITION...&lt;/group&gt;
    /// </code>
    /// A missing types or permission attribute means any. Build it with properties or fluently:
    /// <c>SearchCriteria.For(SearchObjectType.Document).WithAnyPermission().Where("XAF").Is(app).And("2VN").IsLess(seq)</c>.
    /// </summary>
    public class SearchCriteria
    {
        public SearchObjectType? ObjectTypes { get; set; }

        public SearchPermissionType? PermissionType { get; set; }

        public SearchCondition Condition { get; set; }

        public string CriteriaString
        {
            // Recomputed on each read, so later changes to Condition or to the type properties
            // show up in the next string.
            get { return ToString(); }
        }

        public static SearchCriteria For(SearchObjectType objectTypes)
        {
            return new SearchCriteria { ObjectTypes = objectTypes };
        }

        public SearchCriteria WithAnyPermission()
        {
            PermissionType = null;
            return this;
        }

        /// <summary>
        /// Starts the condition on the given attribute key; finish it with Is or IsLess.
        /// </summary>
        public SearchAttributeCondition Where(string key)
        {
            // Where replaces any existing condition rather than combining with it, so calling it
            // after And discards the group built so far.
            var condition = new SearchAttributeCondition(this) { Key = key };
            Condition = condition;
            return condition;
        }

        /// <summary>
        /// Adds a further condition that must hold as well; finish it with Is or IsLess.
        /// </summary>
        public SearchAttributeCondition And(string key)
        {
            var condition = new SearchAttributeCondition(this) { Key = key };
            // An existing AND group is reused. Where("A").Is(1).And("B").Is(2).And("C").Is(3)
            // yields one group with three conditions, not nested groups. Any other condition is
            // wrapped as the new group's first member.
            var group = Condition as SearchConditionGroup;
            if (group == null || group.Operator != SearchConditionGroupOperator.And)
            {
                group = new SearchConditionGroup { Operator = SearchConditionGroupOperator.And };
                // When And is called before any Where, the group starts empty and holds only the
                // new condition.
                if (Condition != null)
                {
                    group.Conditions.Add(Condition);
                }
                Condition = group;
            }
            group.Conditions.Add(condition);
            // The condition is already linked into the tree; Is or IsLess only fill in its
            // operator and value.
            return condition;
        }

        public override string ToString()
        {
            var root = new XElement("criteria");
            // A null type or permission leaves the attribute out, which the string format reads as
            // any.
            if (ObjectTypes.HasValue)
            {
                root.Add(new XAttribute("types", ObjectTypes.Value.ToString()));
            }
            if (PermissionType.HasValue)
            {
                root.Add(new XAttribute("permission", PermissionType.Value.ToString()));
            }
            if (Condition != null)
            {
                root.Add(Condition.ToXml());
            }
            // DisableFormatting keeps the whole criteria on one line with no indentation
            // whitespace.
            return root.ToString(SaveOptions.DisableFormatting);
        }
    }

    public abstract class SearchCondition
    {
        public abstract XElement ToXml();
    }

    public class SearchAttributeCondition : SearchCondition
    {
        private readonly SearchCriteria _criteria;

        /// <summary>
        /// A condition built this way has no criteria, so Is and IsLess return null; it suits only
        /// a Condition assembled by hand.
        /// </summary>
        public SearchAttributeCondition()
        {
        }

        internal SearchAttributeCondition(SearchCriteria criteria)
        {
            _criteria = criteria;
        }

        public string Key { get; set; }

        public SearchAttributeConditionOperator Operator { get; set; }

        public object Value { get; set; }

        public SearchCriteria Is(object value)
        {
            Operator = SearchAttributeConditionOperator.IsEqual;
            Value = value;
            return _criteria;
        }

        public SearchCriteria IsLess(object value)
        {
            Operator = SearchAttributeConditionOperator.IsLess;
            Value = value;
            return _criteria;
        }

        public override XElement ToXml()
        {
            // Dates use the invariant round-trip format and all other values use the invariant
            // culture, so 1.5 renders as "1.5" and never "1,5" whatever the server locale.
            var value = Value is DateTime date
                ? date.ToString("o", CultureInfo.InvariantCulture)
                : Convert.ToString(Value, CultureInfo.InvariantCulture);
            // Every operator except IsLess is written as EQ. A null Key or Value becomes an empty
            // attribute rather than being left out.
            return new XElement("condition",
                new XAttribute("key", Key ?? string.Empty),
                new XAttribute("op", Operator == SearchAttributeConditionOperator.IsLess ? "LT" : "EQ"),
                new XAttribute("value", value ?? string.Empty));
        }
    }

    public class SearchConditionGroup : SearchCondition
    {
        public SearchConditionGroupOperator Operator { get; set; }

        public List<SearchCondition> Conditions { get; } = new List<SearchCondition>();

        public override XElement ToXml()
        {
            // The op is the enum name upper-cased, so And becomes AND. Child conditions are
            // rendered recursively in list order.
            return new XElement("group",
                new XAttribute("op", Operator.ToString().ToUpperInvariant()),
                Conditions.Select(c => c.ToXml()));
        }
    }
}
