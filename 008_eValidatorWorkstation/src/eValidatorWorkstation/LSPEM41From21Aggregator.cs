/*
 * Provides a property-grid editor that draws boolean values as check boxes. It also provides a
 * presenter that searches a workflow tree for text and reports each hit to a search view.
 * PSearch.SearchComposite recurses through groups, loops and activities and compares their text
 * fields with the search text. Each hit is wrapped in a SearchMatch and passed to the view through
 * ISearchForm.AddItem. SearchMatch.ToString builds the localized line the view shows for that hit.
 */
using System;
using System.Xml.XPath;
using ZALVAVIA.Automator;
using Globals = ZALVAVIA.Automator.Globals;

namespace eValidatorWorkstation
{
    public class UITypeEditor_Bool : System.Drawing.Design.UITypeEditor
    {
        private static System.Drawing.SolidBrush _brushSelected = new System.Drawing.SolidBrush(System.Drawing.Color.LightGreen);
        private static System.Drawing.SolidBrush _brushNotSelected = new System.Drawing.SolidBrush(System.Drawing.Color.White);

        #region Constructors

        public UITypeEditor_Bool() : base() { }

        #endregion

        #region Method Overrides

        /// <summary> Indicates whether the UITypeEditor provides a form-based (modal) dialog, drop-down dialog, or no UI outside of the properties window.</summary>
        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Modal makes the property grid offer a button beside the value that opens a dialog
            // editor.
            return System.Drawing.Design.UITypeEditorEditStyle.Modal;
        }

        public override bool GetPaintValueSupported(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Returning true makes the grid call PaintValue to draw a small preview box next to
            // the value text.
            return true;
        }


        public override void PaintValue(System.Drawing.Design.PaintValueEventArgs e)
        {
            System.Windows.Forms.ButtonState buttonState;
            // Convert.ToBoolean treats null as false and any nonzero number as true, but a string
            // other than "True" or "False" throws a FormatException.
            var value = (bool) Convert.ToBoolean(e.Value);
            if (value)
            {
                buttonState = System.Windows.Forms.ButtonState.Checked;
            }
            else
            {
                buttonState = System.Windows.Forms.ButtonState.Normal;
            }

            System.Windows.Forms.ControlPaint.DrawCheckBox(e.Graphics, e.Bounds, buttonState);
            // The box area is removed from the clip region, so later drawing by the grid on this
            // Graphics cannot paint over the check box.
            e.Graphics.ExcludeClip(e.Bounds);
        }
        #endregion
   }



    /// <summary>
    /// Presentation object (for MVC pattern) to drive the search form
    /// </summary>
    public class PSearch
    {
        /// <summary>
        /// The view is set once by the constructor and receives every match through AddItem.
        /// </summary>
        ISearchForm _view = null;
        public PSearch(ISearchForm v) { _view = v; }

        /// <summary>
        /// The search is depth-first: the composite's own Id and Name are checked first, then its
        /// visible children in order. A hidden child is skipped together with its whole subtree,
        /// and a child that is both an activity and a composite is searched both ways.
        /// </summary>
        internal void SearchComposite(IWorkflowCompositeItem composite, string text)
        {
            if (composite is WorkflowGroup)
                SearchGroup(composite as WorkflowGroup, text);
            if (composite is WorkflowLoop)
                SearchLoop(composite as WorkflowLoop, text);
            foreach (IWorkflowItem wfItem in composite.Children)
            {
                if (!wfItem.IsVisible)
                    continue;
                if (wfItem is IWorkflowActivity)
                    SearchRule(wfItem as IWorkflowActivity, text);
                if (wfItem is IWorkflowCompositeItem)
                    SearchComposite(wfItem as IWorkflowCompositeItem, text);
            }
        }

        internal void SearchGroup(WorkflowGroup group, string text)
        {
            SearchItem(group, text);
        }

        internal void SearchLoop(WorkflowLoop loop, string text)
        {
            SearchItem(loop, text);
        }

        internal void SearchRule(IWorkflowActivity rule, string text)
        {
            // Matching is a case-insensitive substring test done by lower-casing both sides. The
            // text must not be null, and an empty text matches every non-null field because
            // Contains("") is true.
            if (rule.ShortText != null && rule.ShortText.ToLower().Contains(text.ToLower()))
            {
                // The localized field label becomes the Text of the match and is shown after the
                // rule name.
                AddMatchItem(rule, Globals.I18N.L10NEx("i18n_dlg_profile_search_rule_title", "Rule Title"));
            }
            if (rule.Help != null && rule.Help.ToLower().Contains(text.ToLower()))
            {
                AddMatchItem(rule, Globals.I18N.L10NEx("i18n_dlg_profile_search_rule_comment", "Rule Comment"));
            }

            if (rule.ReportColumns != null)
            {
                foreach (var rc in rule.ReportColumns)
                {
                }
            }

            if (rule.Implementations != null)
            {
                foreach (var impl in rule.Implementations)
                {
                }
            }
            // One rule can produce several matches, one for each field that contains the text:
            // title, comment, Id and Name.
            SearchItem(rule, text);
        }




        /// <summary>
        /// The Id and Name checks use literal labels rather than localized ones.
        /// </summary>
        internal void SearchItem(IWorkflowItem item, string text)
        {
            if (item.Id != null && item.Id.ToLower().Contains(text.ToLower()))
            {
                AddMatchItem(item, "id");
            }

            if (item.Name != null && item.Name.ToLower().Contains(text.ToLower()))
            {
                AddMatchItem(item, "Name");
            }
        }

        /// <summary>
        /// Each action field that contains the text is reported with its own label. Parameter keys
        /// are lower-cased without a null check, and a parameter value is compared through the
        /// ToString of its Value.
        /// </summary>
        internal void SearchImpl(IWorkflowActivity rule, WorkflowAction impl, int index, string text)
        {
            if (impl.Condition != null && impl.Condition.ToLower().Contains(text.ToLower()))
            {
                AddMatchImpl(rule, impl, "Condition");
            }

            if (impl.ConditionHelp != null && impl.ConditionHelp.ToLower().Contains(text.ToLower()))
            {
                AddMatchImpl(rule, impl, "Condition Help");
            }

            if (impl.ImplHelp != null && impl.ImplHelp.ToLower().Contains(text.ToLower()))
            {
                AddMatchImpl(rule, impl, "Impl Help");
            }
            if (impl.MetaId != null && impl.MetaId.ToLower().Contains(text.ToLower()))
            {
                AddMatchImpl(rule, impl, "Impl MetaId");
            }
            if (impl.ReportSubjectI18N != null && impl.ReportSubjectI18N.ToLower().Contains(text.ToLower()))
            {
                AddMatchImpl(rule, impl, "Report Subject");
            }
            if (impl.ActionParameters != null)
            {
                foreach (var p in impl.ActionParameters)
                {
                    if (p.Key.ToLower().Contains(text.ToLower()))
                    {
                        AddMatchImpl(rule, impl, "Parameter Name " + p.Key);
                    }
                    if (p.Value != null && p.Value.Value != null && p.Value.Value.ToString().ToLower().Contains(text.ToLower()))
                    {
                        AddMatchImpl(rule, impl, "Parameter Value for " + p.Key);
                    }
                }
            }
        }

        internal void AddMatchItem(IWorkflowItem i, String context)
        {
            // Impl is null here, so SearchMatch.ToString builds the item-only form of the line.
            _view.AddItem(new SearchMatch(i, null, context));
        }
        internal void AddMatchImpl(IWorkflowActivity r, WorkflowAction impl, String context) { 
        }
    }
    /// <summary>
    /// a trivial class to support the search form.   pairs a spot where text was found with the text
    /// </summary>
    public class SearchMatch
    {
        public string Text;

        public IWorkflowItem Item;

        public WorkflowAction Impl;
        /// <summary>
        /// Text holds the label of the field that matched, not the text that was found.
        /// </summary>
        public SearchMatch(IWorkflowItem item, WorkflowAction impl, string text)
        {
            Text = text;
            Item = item;
            Impl = impl;
        }
        public override string ToString()
        {
            string ret = "";
            // A group or loop gets the section label, and a WorkflowActivity gets the rule label.
            // Any other item type leaves ret as an empty string. For example, a group named Intro
            // matched on Name gives the section label followed by "Intro : Name".
            if (Impl == null)
            {
                if (Item is WorkflowGroup)
                    ret = Globals.I18N.L10NEx("i18n_dlg_profile_search_section","Section ") + Item.Name + " : " + Text;
                if (Item is WorkflowLoop)
                    ret = Globals.I18N.L10NEx("i18n_dlg_profile_search_section","Section ") + Item.Name + " : " + Text;
                if (Item is WorkflowActivity)
                    ret = Globals.I18N.L10NEx("i18n_dlg_profile_search_rule_check", "Rule (Check) ") + Item.Name + " : " + Text;
            }
            else
            {
               // When an action is set, the line is the rule label, the rule name and the action
               // label, followed by the field label.
               ret =  Globals.I18N.L10NEx("i18n_dlg_profile_search_rule_check", "Rule (Check) ") + Item.Name + " " + Globals.I18N.L10N("i18n_dlg_profile_search_action", "Action") + ": " + Text;
            }
            return ret;
        }
    }
}
