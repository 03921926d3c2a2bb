/*
 * Workflow node that holds child items (groups, loops and activities) and can be marked as a loop.
 * The copy constructor copies the loop flag but starts with no children. CloneChildren then builds
 * a copy of each child according to its concrete type and can reparent the copies to this item.
 * When saving, children come from ProfileData.GetCompositeChildren rather than from Children, and
 * they are skipped when the item links elsewhere and links are not being resolved.
 */
using System.Collections.Generic;
using System.Xml;

namespace ZALVAVIA.Automator
{
    [System.Serializable()]
    public class WorkflowCompositeItem : WorkflowItem, IWorkflowCompositeItem
    {
        public List<IWorkflowItem> Children { get; set; }

        public bool IsLoop { get; set; }

        /// <summary>
        /// Children start empty here, and CloneChildren fills them.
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

        /// <summary>
        /// Each child is cast to WorkflowItem by the foreach. A child that is not a group, loop or
        /// activity gets no clone and is skipped.
        /// </summary>
        protected void CloneChildren(WorkflowCompositeItem source, bool resetParent)
        {
            foreach (WorkflowItem item in source.Children)
            {
                WorkflowItem itemClone = null;

                if (item is WorkflowGroup)
                    itemClone = new WorkflowGroup(item as WorkflowGroup, resetParent);
                else if (item is WorkflowLoop)
                    itemClone = new WorkflowLoop(item as WorkflowLoop, resetParent);
                else if (item is WorkflowActivity)
                    itemClone = new WorkflowActivity(item as WorkflowActivity);

                if (itemClone != null)
                {
                    Children.Add(itemClone);
                    // When resetParent is false, the clone keeps the Parent value its copy
                    // constructor gave it.
                    if (resetParent)
                        itemClone.Parent = this;
                }
            }
        }

        /// <summary>
        /// Writes the children under item (groups, loops and rules, each as its own element).
        /// </summary>
        protected void SaveChildrenToXml(XmlNode item, bool resolveLinkedTo, bool updateResX)
        {
            // LinkedTo is stored here so it can be restored after a save that cleared it.
            var sGUID = LinkedTo;

            //When we SAVE, we try not to save links, rather real stuff
            if (resolveLinkedTo)
                LinkedTo = "";


            // Children are written only when the item is not linked, or when resolveLinkedTo has
            // just cleared the link; a linked item otherwise writes no children.
            if (string.IsNullOrEmpty(LinkedTo))
                foreach (WorkflowItem c in ProfileData.GetCompositeChildren(this))
                    if (c is WorkflowGroup)
                        (c as WorkflowGroup).SaveToXml(item, resolveLinkedTo, updateResX);
                    else if (c is WorkflowLoop)
                        (c as WorkflowLoop).SaveToXml(item, resolveLinkedTo, updateResX);
                    else
                        (c as WorkflowActivity).SaveToXml(item, resolveLinkedTo, updateResX);


            //And when we're done, we restore our links:
            LinkedTo = sGUID;
        }

        /// <summary>
        /// Delegates to the base item's save only; children are written separately by
        /// SaveChildrenToXml.
        /// </summary>
        internal void SaveToXml(XmlNode nParent, bool resolveLinkedTo)
        {
            base.SaveToXml(nParent, resolveLinkedTo);
        }
    }
}
