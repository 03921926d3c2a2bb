using System.Collections.Generic;
using System.Xml;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Base for items that hold an ordered list of child items.
    /// </summary>
    [System.Serializable()]
    public class WorkflowCompositeItem : WorkflowItem, IWorkflowCompositeItem
    {
        public List<IWorkflowItem> Children { get; set; }

        public bool IsLoop { get; set; }

        /// <summary>
        /// Copy constructor. Children start empty, and derived copy constructors such as
        /// WorkflowGroup's fill them with clones.
        /// </summary>
        public WorkflowCompositeItem(WorkflowCompositeItem comp)
            : base(comp)
        {
            Children = new List<IWorkflowItem>();
            IsLoop = comp.IsLoop;
        }


        public WorkflowCompositeItem()
        {
            Children = new List<IWorkflowItem>();
            ProgressAnchor = 0;
            ShowInSummary = true;
            IsLoop = false;
        }

        internal void SaveToXml(XmlNode nParent, bool resolveLinkedTo)
        {
            base.SaveToXml(nParent, resolveLinkedTo);
        }
    }
}
