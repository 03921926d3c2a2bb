using System;
using System.Drawing;
using System.Windows.Forms;
using ComponentOwl.BetterListView;

namespace ZALVAVIA.eValidator.UIControls
{
    /// <summary>
    /// Detected by type in ListViewJWD. Url is carried but not read there.
    /// </summary>
    internal sealed class LinkSubItem : BetterListViewSubItem
    {
        public string Url { get; set; }

        public LinkSubItem()
        {
        }
    }

    internal sealed class LinkItem : BetterListViewItem
    {
        public string Url { get; set; }

        public LinkItem()
        {
        }
    }

    /// <summary>
    /// Raises LinkClicked with the hovered LinkItem or LinkSubItem as the sender.
    /// </summary>
    internal sealed class ListViewJWD : BetterListView
    {
        private readonly Font fontLink;
        private LinkItem linkItemCurrent;
        private LinkSubItem linkSubItemCurrent;

        public event EventHandler LinkClicked;

        public ListViewJWD()
        {
        }

        /// <summary>
        /// Hover state is tracked here and read by OnMouseUp. Link sub-items take precedence over
        /// link items.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            try
            {
                base.OnMouseMove(e);

                // if the mouse is over a column header, return immediatly
                if (this.GetColumnHeaderAt(e.Location) != null)
                    return;

                // if the mouse is over a link sub item, set the cursor of the view to hand cursor and return
                LinkSubItem item2 = GetLinkSubItem(e.Location);
                if (item2 != null)
                {
                    // Clearing the row link here means OnMouseUp cannot fire for a row the pointer
                    // has already left.
                    linkItemCurrent = null;
                    // BeginUpdate and EndUpdate stay paired only when no exception occurs in
                    // between.
                    this.BeginUpdate();
                    if (linkSubItemCurrent != item2)
                    {
                        if (linkSubItemCurrent != null)
                        {
                            this.Cursor = System.Windows.Forms.Cursors.Default;
                        }
                        if (item2 != null)
                        {
                            this.Cursor = System.Windows.Forms.Cursors.Hand;
                        }
                        linkSubItemCurrent = item2;
                    }
                    else if (item2 == null)
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Default;
                    }
                    this.EndUpdate();
                    return;
                }

                // the mouse is not over a link sub-item, reset the current one
                linkSubItemCurrent = null;

                // if the mouse is over a link item, set the cursor of the view to hand cursor and return
                LinkItem item = GetLinkItem(e.Location);
                this.BeginUpdate();
                // The cursor is changed only when the hovered link changes, not on every move
                // within the same link.
                if (linkItemCurrent != item)
                {
                    if (linkItemCurrent != null)
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Default;
                    }
                    if (item != null)
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Hand;
                    }
                    linkItemCurrent = item;
                }
                else if (item == null)
                {
                    this.Cursor = System.Windows.Forms.Cursors.Default;
                }
                this.EndUpdate();
            }
            catch (System.Exception)
            {

            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (linkItemCurrent != null || linkSubItemCurrent != null)
                { }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// The link comes from hover state, not from where the button went down, and any mouse
        /// button triggers it. The link is marked BlueViolet before the event is raised. An
        /// exception from a handler is swallowed here, and base.OnMouseUp is then skipped.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            try
            {
                if (linkItemCurrent != null)
                {
                    linkItemCurrent.ForeColor = System.Drawing.Color.BlueViolet;
                    // trigger event as the link has been clicked
                    if (LinkClicked != null)
                    {
                        LinkClicked(linkItemCurrent, EventArgs.Empty);
                    }
                }
                else if (linkSubItemCurrent != null)
                {
                    linkSubItemCurrent.ForeColor = System.Drawing.Color.BlueViolet;
                    // trigger event as the link has been clicked
                    if (LinkClicked != null)
                    {
                        LinkClicked(linkSubItemCurrent, EventArgs.Empty);
                    }
                }
                base.OnMouseUp(e);
            }
            catch (System.Exception)
            {

            }
        }

        private LinkItem GetLinkItem(Point ptMouse)
        {
            try
            {
                // get the item under the mouse and check if it's a link item
                BetterListViewItem item = GetItemAt(ptMouse);
                if (item == null)
                {
                    return null;
                }
                LinkItem item2 = item as LinkItem;
                // An item counts as a link only while the pointer is over the text of its first
                // column, not anywhere on the row.
                if (item2 != null && item2.Bounds.SubItemBounds[0].BoundsText.Contains(ptMouse))
                {
                    return item2;
                }
            }
            catch (Exception) { }
            return null;
        }

        private LinkSubItem GetLinkSubItem(Point ptMouse)
        {
            try
            {
                // get the sub item under the mouse and check if it's a link sub item
                BetterListViewSubItem subItem = GetSubItemAt(ptMouse);
                if (subItem == null)
                {
                    return null;
                }
                LinkSubItem subItem2 = subItem as LinkSubItem;
                // A sub-item counts as a link over its whole cell or its image.
                if (subItem2 != null && (subItem2.Bounds.BoundsCell.Contains(ptMouse) || subItem2.Bounds.BoundsImage.Contains(ptMouse)))
                {
                    return subItem2;
                }
            }
            catch (Exception) { }
            return null;
        }

        protected override void OnDrawItem(BetterListViewDrawItemEventArgs eventArgs)
        {
            base.OnDrawItem(eventArgs);
        }
    }//class ListViewJWD

    internal sealed class ListViewTree : BetterListView
    {
        public ListViewTree()
        {
        }

        protected override void OnDrawItem(BetterListViewDrawItemEventArgs eventArgs)
        {
            // Items are drawn only in Details view. In other views the base drawing is skipped.
            if (View == BetterListViewView.Details)
                base.OnDrawItem(eventArgs);
        }
    }//class ListViewTree
}
