/*
 * Searches a transport file for observations whose search column matches a given value, and
 * collects the value column of each match. The reader calls NameStrRead with each member's
 * variable list, CheckObservation for each row and MemberRead for each member. NameStrRead sets
 * the per-member column fields that CheckObservation then relies on. A member name of "*" searches
 * every member and skips members that lack the search column instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.Xpt;

namespace ZALVAVIA.eValidator
{
    internal class XptGetValueJob
    {
        private readonly string _searchMemberName;
        private readonly string _searchColumnName;
        private readonly string _searchColumnValue;
        private readonly string _valueColumn;
        private readonly IWorkflowActivity _activity;
        private readonly int _implementationIndex;
        private readonly string _saveSuccessTo;
        private readonly string _saveErrorTo;
        private readonly bool _reportError;
        private readonly Extension _extension;

        /// <summary>
        /// Set per member by NameStrRead, and null means that rows of the current member are
        /// skipped.
        /// </summary>
        private ZALVAVIA.eValidator.Xpt.XptNameStr _searchColumnNameStr;
        /// <summary>
        /// Parsed only when the search column is numeric, because char searches compare strings.
        /// </summary>
        private double? _doubleSearchValue;
        private ZALVAVIA.eValidator.Xpt.XptNameStr _valueColumnNameStr;

        public List<string> FoundValues { get; }
        public bool ErrorOccured { get; private set; }

        public XptGetValueJob(string searchMemberName, string searchColumnName, string searchColumnValue,
            string valueColumn, IWorkflowActivity activity,
            int implementationIndex, string saveSuccessTo, string saveErrorTo, bool reportError, Extension extension)
        {
            _searchMemberName = searchMemberName;
            _searchColumnName = searchColumnName;
            _searchColumnValue = searchColumnValue;
            _valueColumn = valueColumn;
            _activity = activity;
            _implementationIndex = implementationIndex;
            _saveSuccessTo = saveSuccessTo;
            _saveErrorTo = saveErrorTo;
            _reportError = reportError;
            _extension = extension;
            FoundValues = new List<string>();
            ErrorOccured = false;
        }

        public bool NameStrRead(XptMember member)
        {
            // With a member name given, other members are skipped by clearing the search column,
            // while an empty name keeps every member in play.
            if (!SearchAllMembers() && !String.IsNullOrEmpty(_searchMemberName) && member.DataSetName != _searchMemberName)
            {
                _searchColumnNameStr = null;
                return true;
            }

            // Names match after trimming both sides, so surrounding spaces on either side are
            // ignored.
            _searchColumnNameStr = member.NameStrs.Find(str =>
                _searchColumnName.Trim().Equals(str.Name.Trim()));
            if (_searchColumnNameStr == null && !SearchAllMembers())
            {
                _extension.HandleError(_activity, _implementationIndex, _saveSuccessTo, _saveErrorTo, _reportError,
                    I18N.AddWrapper("i18n_txt_rpt_ectd_xpt_unknown_column_name",
                        _searchColumnName));
                ErrorOccured = true;
                return false;
            }
            
            if (_searchColumnNameStr != null && _searchColumnNameStr.Type == XptNameStrType.Numeric)
            {
                try
                {
                    // double.Parse uses the current culture. In "*" mode an unparsable value only
                    // skips this member; otherwise it is reported as an error and false is
                    // returned.
                    _doubleSearchValue = double.Parse(_searchColumnValue);
                }
                catch (Exception e)
                {
                    if (SearchAllMembers())
                    {
                        _searchColumnNameStr = null;
                    }
                    else
                    {
                        _extension.HandleError(_activity, _implementationIndex, _saveSuccessTo, _saveErrorTo, _reportError,
                            I18N.AddWrapper("i18n_txt_rpt_ectd_xpt_search_column_value_no_double",
                                _searchColumnName, _searchColumnValue), e);
                        ErrorOccured = true;
                        return false;
                    }
                }
            }


            // The value column is required in every mode, "*" included, so a member without it
            // reports an error and sets ErrorOccured.
            _valueColumnNameStr = member.NameStrs.Find(str => _valueColumn.Trim().Equals(str.Name.Trim()));
            if (_valueColumnNameStr == null)
            {
                _extension.HandleError(_activity, _implementationIndex, _saveSuccessTo, _saveErrorTo, _reportError,
                    I18N.AddWrapper("i18n_txt_rpt_ectd_xpt_unknown_column_name",
                        _valueColumn));
                ErrorOccured = true;
                return false;
            }

            return true;
        }

        public bool CheckObservation(XptMember member, XptObservation observation)
        {
            if (_searchColumnNameStr == null)
                return true;
            // Char values are compared as trimmed strings, and numeric values match within 0.0001,
            // so a search for 1.5 finds 1.50005 but not 1.5002.
            if (_searchColumnNameStr.Type == XptNameStrType.Char)
            {
                if (observation.Values[_searchColumnNameStr].ToString().Trim().Equals(_searchColumnValue.Trim()))
                    FoundValues.Add(observation.Values[_valueColumnNameStr].ToString());
            }
            else if (Math.Abs((double) observation.Values[_searchColumnNameStr] - _doubleSearchValue.Value) <
                     0.0001)
            {
                FoundValues.Add(observation.Values[_valueColumnNameStr].ToString());
            }

            return true;
        }

        public bool MemberRead(XptDocument document, XptMember member)
        {
            // Returns true in "*" mode or while a named member is not the current one. It returns
            // false with an empty name or on the named member itself.
            return SearchAllMembers() || (!string.IsNullOrEmpty(_searchMemberName) && _searchMemberName != member.DataSetName);
        }

        private bool SearchAllMembers()
        {
            return ("*".Equals(_searchMemberName));
        }

        public (string, bool) GetFoundValuesString(string concatChar, bool replaceInvalidXmlCharacters, string invalidXmlCharacterReplacement)
        {
            var anythingChanged = false;
            // string.Join runs the whole Select before anythingChanged is read for the tuple, so
            // the flag reflects every value. For example, "a" and "b" joined with "|" give "a|b".
            return (string.Join(concatChar, FoundValues.Select(foundValue =>
            {
                if (!replaceInvalidXmlCharacters)
                    return foundValue;
                string replacedValue = XmlHelper.ReplaceInvalidCharacters(foundValue, invalidXmlCharacterReplacement);
                if (replacedValue != foundValue)
                    anythingChanged = true;
                return replacedValue;
            })), anythingChanged);
        }
    }
}
