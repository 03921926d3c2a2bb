/*
 * List view that turns LinkItem rows and LinkSubItem cells into clickable links and paints
 * progress bars into rows in Details view. OnMouseMove hit-tests the pointer and tracks at most
 * one link, either a cell or a row, in linkSubItemCurrent or linkItemCurrent, switching the cursor
 * to a hand while it is over one. OnMouseUp reads that tracked state, recolours the link and
 * raises LinkClicked with the link object as sender. OnDrawItem reads a percentage string from the
 * Tag of the "Progress" subitem and draws a bar after the base drawing.
 */
namespace ZALVAVIA.eValidator.UIControls
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using ComponentOwl.BetterListView;


    /// <summary>
    ///     List view that shows link items and progress bars.
    /// </summary>
    internal sealed class ListViewJWD : BetterListView
    {
        /// <summary>
        ///     The font link
        /// </summary>
        private readonly Font fontLink;

        /// <summary>
        ///     The link item current
        /// </summary>
        private LinkItem linkItemCurrent;

        /// <summary>
        ///     The link sub item current
        /// </summary>
        private LinkSubItem linkSubItemCurrent;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ListViewJWD" /> class.
        /// </summary>
        public ListViewJWD()
        {
            this.fontLink = new Font(DefaultFont, FontStyle.Underline);
        }

        /// <summary>
        ///     Occurs when [link clicked].
        /// </summary>
        public event EventHandler LinkClicked;

        /// <summary>
        ///     Raises the <see cref="E:MouseMove" /> event.
        /// </summary>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Over a column header the tracked links and the cursor are left exactly as they were.
            if (this.GetColumnHeaderAt(e.Location) != null)
            {
                return;
            }

            // Cell links are tested first, so a LinkSubItem cell takes precedence over a LinkItem
            // row under the same point.
            LinkSubItem subItem = this.GetLinkSubItem(e.Location);
            if (subItem != null)
            {
                // Clearing the row link here means OnMouseUp cannot fire for a row the pointer
                // has already left.
                this.linkItemCurrent = null;
                this.BeginUpdate();

                // The cursor is reassigned only when the pointer moves onto a different link cell.
                // Moving inside the same cell changes nothing.
                if (this.linkSubItemCurrent != subItem)
                {
                    if (this.linkSubItemCurrent != null)
                    {
                        this.Cursor = Cursors.Default;
                    }

                    if (subItem != null)
                    {
                        this.Cursor = Cursors.Hand;
                    }

                    this.linkSubItemCurrent = subItem;
                }
                else if (subItem == null)
                {
                    this.Cursor = Cursors.Default;
                }

                this.EndUpdate();
            }
            else
            {
                // The pointer is not over a link cell, so the cell link is dropped and the row's
                // text link is tested instead.
                this.linkSubItemCurrent = null;
                LinkItem item = this.GetLinkItem(e.Location);
                this.BeginUpdate();

                // When moving from a row link to plain space, item is null and the cursor returns
                // to Default. When moving from plain space onto a link, the cursor becomes Hand.
                if (this.linkItemCurrent != item)
                {
                    if (this.linkItemCurrent != null)
                    {
                        this.Cursor = Cursors.Default;
                    }

                    if (item != null)
                    {
                        this.Cursor = Cursors.Hand;
                    }

                    this.linkItemCurrent = item;
                }
                else if (item == null)
                {
                    // With nothing tracked and nothing under the pointer, the default cursor is
                    // reasserted on each move.
                    this.Cursor = Cursors.Default;
                }

                this.EndUpdate();
            }
        }

        /// <summary>
        ///     Raises the <see cref="E:MouseDown" /> event.
        /// </summary>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (this.linkItemCurrent != null || this.linkSubItemCurrent != null)
            {
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        ///     Raises the <see cref="E:MouseUp" /> event.
        /// </summary>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // OnMouseMove tracks at most one of the row link and the cell link at a time.
            if (this.linkItemCurrent != null)
            {
                // BlueViolet marks the link as visited. The LinkItem itself is passed as sender,
                // so a handler can cast it to read Url.
                this.linkItemCurrent.ForeColor = Color.BlueViolet;
                if (this.LinkClicked != null)
                {
                    this.LinkClicked(this.linkItemCurrent, EventArgs.Empty);
                }
            }
            else if (this.linkSubItemCurrent != null)
            {
                this.linkSubItemCurrent.ForeColor = Color.BlueViolet;
                if (this.LinkClicked != null)
                {
                    this.LinkClicked(this.linkSubItemCurrent, EventArgs.Empty);
                }
            }

            base.OnMouseUp(e);
        }

        /// <summary>
        ///     Gets the link item.
        /// </summary>
        /// <param name="ptMouse">The pt mouse.</param>
        /// <returns>LinkItem.</returns>
        private LinkItem GetLinkItem(Point ptMouse)
        {
            // A row counts as a link only when it is a LinkItem and the point lies inside the text
            // bounds of its first column. Clicking blank space in the row does not count.
            BetterListViewItem item = this.GetItemAt(ptMouse);
            if (item == null)
            {
                return null;
            }

            LinkItem linkItem = item as LinkItem;
            if (linkItem != null && linkItem.Bounds.SubItemBounds[0].BoundsText.Contains(ptMouse))
            {
                return linkItem;
            }

            return null;
        }

        /// <summary>
        ///     Gets the link sub item.
        /// </summary>
        /// <param name="ptMouse">The pt mouse.</param>
        /// <returns>LinkSubItem.</returns>
        private LinkSubItem GetLinkSubItem(Point ptMouse)
        {
            // A cell counts as a link when the point is in its cell or image bounds and it has
            // text, an image or a Tag. An empty LinkSubItem is ignored.
            BetterListViewSubItem item = this.GetSubItemAt(ptMouse);
            if (item == null)
            {
                return null;
            }

            var linkItem = item as LinkSubItem;
            if (linkItem != null && (linkItem.Bounds.BoundsCell.Contains(ptMouse) || linkItem.Bounds.BoundsImage.Contains(ptMouse)))
            {
                if (!string.IsNullOrEmpty(linkItem.Text) || linkItem.Image != null || linkItem.Tag != null)
                {
                    return linkItem;
                }
            }

            return null;
        }


        /// <summary>
        /// Called when [draw item].
        /// </summary>
        /// <param name="eventArgs">The <see cref="BetterListViewDrawItemEventArgs"/> instance containing the event data.</param>
        protected override void OnDrawItem(BetterListViewDrawItemEventArgs eventArgs)
        {
            base.OnDrawItem(eventArgs);

            // Progress bars are painted only in Details view, where subitem columns exist.
            if (this.View != BetterListViewView.Details)
            {
                return;
            }

            // Any exception in the loop is swallowed, for example a null or non-string Tag. The
            // item keeps its base drawing and painting carries on.
            try
            {
                // The loop stops at the first Progress subitem whose Tag contains "Completed" or
                // "Aborted", so no bar is drawn for finished tasks.
                foreach (var subserlectreditem in eventArgs.Item.SubItems)
                {
                    if (subserlectreditem.Name.Equals("Progress"))
                    {
                        var task = (string) subserlectreditem.Tag;
                        if (task.Contains("Completed"))
                        {
                            break;
                        }

                        if (task.Contains("Aborted"))
                        {
                            break;
                        }

                        if (string.IsNullOrEmpty(task))
                        {
                            continue;
                        }

                        // Only a Tag containing "%" becomes a bar. The cell text is cleared so the
                        // bar is not overdrawn by text.
                        if (task.Contains("%"))
                        {
                            subserlectreditem.Text = "";

                            var _queueTaskProgress = task.Split('%');

                            if (_queueTaskProgress.Any() && !string.IsNullOrEmpty(_queueTaskProgress[0]))
                            {
                                _queueTaskProgress[0] = _queueTaskProgress[0].Trim();
                            }

                            float percent;
                            // The text before the first "%" is parsed with the invariant culture,
                            // so "42.5%" gives 42.5 whatever the UI culture. Unparseable text
                            // gives 0.
                            percent = float.TryParse(_queueTaskProgress[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out percent) ? percent : 0;

                            var _progBar = eventArgs.Graphics;
                            // The bar is placed in the inner bounds of the sixth subitem, at index
                            // 5.
                            var _progbarBounds = eventArgs.ItemBounds.SubItemBounds[5].BoundsInner;
                            // The height is capped at 16 and the bar is centred vertically. A cell
                            // 24 pixels high gives a bar 16 high at top offset (24 - 16) / 2 = 4.
                            // The width is the cell width minus 2.
                            var _boundHeight = Math.Min(16, _progbarBounds.Height);
                            var boundWidth = _progbarBounds.Width;

                            var bounds = new Rectangle(_progbarBounds.Left, _progbarBounds.Top +
                                                                             (
                                                                              (

                                                                               _progbarBounds.Height -
                                                                               _boundHeight) * 1) / 2,
                                boundWidth - 2,
                                _boundHeight);
                            // The cast truncates the percentage, so 42.5 becomes 42. The fill
                            // width is 42 * (bounds.Width - 1) / 100 in integer arithmetic, which
                            // is 42 pixels for a bounds width of 101.
                            var _width = (short) percent;
                            // With visual styles available, the themed renderer draws the track
                            // and chunks. Otherwise the bar is filled by hand with system colours
                            // and given a border.
                            if (ProgressBarRenderer.IsSupported)
                            {
                                var _boundFill =
                               new Rectangle(bounds.Left + 1, bounds.Top + 1, _width * (bounds.Width - 1) / 100, bounds.Height - 2);
                                ProgressBarRenderer.DrawHorizontalBar(_progBar, bounds);
                                ProgressBarRenderer.DrawHorizontalChunks(_progBar, _boundFill);
                            }
                            else
                            {

                                // The fallback fill is one pixel taller than the themed one
                                // because a DrawRectangle border is drawn over it afterwards.
                                var _boundFill =
                                    new Rectangle(bounds.Left + 1, bounds.Top + 1, _width * (bounds.Width - 1) / 100, bounds.Height - 1);
                                _progBar.FillRectangle(SystemBrushes.Window, bounds);
                                _progBar.FillRectangle(SystemBrushes.Highlight, _boundFill);
                                _progBar.DrawRectangle(SystemPens.Control, bounds);
                            }

                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
