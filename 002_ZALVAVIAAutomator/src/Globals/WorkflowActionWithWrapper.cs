/*
 * Adds an optional wrapped report subject to a workflow action, falling back to the inherited
 * ReportSubjectI18N when no own value is set. Both constructors hand every other value to the base
 * class and then assign the wrapped subject through the property.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace ZALVAVIA.Automator.Globals
{
    /// <summary>
    /// Special WorkflowAction designed for use with reportSubjectWrapped
    /// </summary>
    [Serializable]
    public class WorkflowActionWithWrapper : WorkflowAction
    {
        /// <summary>
        /// Null or empty means no own subject is set.
        /// </summary>
        private string _reportSubjectWrapped;

        /// <summary>
        /// Used when generating Reports and Documents.
        /// </summary>
        public string ReportSubjectWrapped
        {
            get
            {
                // An empty string counts the same as null, so assigning "" brings back the
                // fallback to the base subject.
                if (!String.IsNullOrEmpty(_reportSubjectWrapped))
                    return _reportSubjectWrapped;
                else
                    return base.ReportSubjectI18N;
            }
            set { _reportSubjectWrapped = value; }
        }

        /// <summary>
        /// With reportSubjectWrapped left at its null default, the getter returns
        /// reportSubjectI18N.
        /// </summary>
        public WorkflowActionWithWrapper(
              string ruleGUID
            , string metaId
            , string reportSubjectI18N
            , Dictionary<string, ActionParam> ps
            , string help
            , string condition
            , string implHelp
            , string conditionHelp
            , bool isBreakPoint = false
            , string reportSubjectWrapped = null
            ) : base(
                  ruleGUID
                , metaId
                , reportSubjectI18N
                , ps
                , help
                , condition
                , implHelp
                , conditionHelp
                , isBreakPoint
                )
        {
            ReportSubjectWrapped = reportSubjectWrapped;
        }

        public WorkflowActionWithWrapper(WorkflowActionWithWrapper impl)
            : base(impl)
        {
            // This reads the source through the getter, so if the source has no own value, the
            // copy stores the source's ReportSubjectI18N as its own wrapped subject.
            ReportSubjectWrapped = impl.ReportSubjectWrapped;
        }
    }
}
