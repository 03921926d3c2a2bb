// Stand-in for ComponentOwl.BetterListView.BetterListView (commercial, not served): a list of
// items with sub-items, child items and columns, shown through a WinForms ListView in details view.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    public enum BetterListViewView { Details }

    public enum BetterListViewHeaderStyle { Nonclickable, None }

    public enum BetterListViewHideSelectionMode { Hide, KeepSelection, DuringKeyboard }

    public enum TextAlignmentHorizontal { Default, Left, Center, Right }

    public enum BetterListViewTextWrapping { None, Wrap }

    public enum TextTrimming { None, EllipsisCharacter }

    public delegate void BetterListViewItemSelectionChangedEventHandler(object sender, BetterListViewItemSelectionChangedEventArgs eventArgs);

    public class BetterListViewItemSelectionChangedEventArgs : EventArgs
    {
        public BetterListViewItemSelectionChangedEventArgs(BetterListViewItem item, bool isSelected)
        {
            Item = item;
            IsSelected = isSelected;
        }

        public BetterListViewItem Item { get; }

        public bool IsSelected { get; }
    }

    public class BetterListViewDrawItemEventArgs : EventArgs
    {
        public BetterListViewDrawItemEventArgs(Graphics graphics, BetterListViewItem item)
        {
            Graphics = graphics;
            Item = item;
        }

        public Graphics Graphics { get; }

        public BetterListViewItem Item { get; }

        public BetterListViewItemBounds ItemBounds => Item.Bounds;
    }

    /// <summary>
    /// The control: its items (with their expanded child items, indented) are the rows of an
    /// owner-drawn ListView docked inside it; mouse events of the rows reach this control.
    /// </summary>
    public class BetterListView : Control, ISupportInitialize
    {
        private readonly ListView _list = new ListView { Dock = DockStyle.Fill, View = System.Windows.Forms.View.Details, FullRowSelect = true, OwnerDraw = true, HideSelection = true };
        private int _updateCount;
        private bool _pendingFill;
        private BetterListViewHeaderStyle _headerStyle;

        public BetterListView()
        {
            Items = new BetterListViewItemCollection(this, null);
            Columns = new BetterListViewColumnHeaderCollection(this);
            Controls.Add(_list);
            _list.ItemSelectionChanged += (s, e) => OnItemSelectionChanged(new BetterListViewItemSelectionChangedEventArgs((BetterListViewItem)e.Item.Tag, e.IsSelected));
            _list.MouseMove += (s, e) => OnMouseMove(e);
            _list.MouseDown += (s, e) => OnMouseDown(e);
            _list.MouseUp += (s, e) => OnMouseUp(e);
            _list.Click += (s, e) => OnClick(e);
            _list.DoubleClick += (s, e) => OnDoubleClick(e);
            _list.KeyUp += (s, e) => OnKeyUp(e);
            _list.DrawColumnHeader += (s, e) => e.DrawDefault = true;
            _list.DrawItem += (s, e) => OnDrawItem(new BetterListViewDrawItemEventArgs(e.Graphics, (BetterListViewItem)e.Item.Tag));
        }

        public event BetterListViewItemSelectionChangedEventHandler ItemSelectionChanged;

        public BetterListViewItemCollection Items { get; }

        public BetterListViewColumnHeaderCollection Columns { get; }

        public List<BetterListViewItem> SelectedItems => _list.SelectedItems.Cast<ListViewItem>().Select(row => (BetterListViewItem)row.Tag).ToList();

        /// <summary>
        /// This value is only stored, and the rows always stay the docked ListView's details view;
        /// setting View on the library's control changes how it lays out its items.
        /// </summary>
        public BetterListViewView View { get; set; }

        public bool MultiSelect
        {
            get { return _list.MultiSelect; }
            set { _list.MultiSelect = value; }
        }

        public BetterListViewHeaderStyle HeaderStyle
        {
            get { return _headerStyle; }
            set
            {
                _headerStyle = value;
                _list.HeaderStyle = value == BetterListViewHeaderStyle.None ? ColumnHeaderStyle.None : ColumnHeaderStyle.Nonclickable;
            }
        }

        /// <summary>
        /// DuringKeyboard is treated here like KeepSelection, so after setting it the getter gives
        /// back KeepSelection; the library's control keeps all three modes apart.
        /// </summary>
        public BetterListViewHideSelectionMode HideSelectionMode
        {
            get { return _list.HideSelection ? BetterListViewHideSelectionMode.Hide : BetterListViewHideSelectionMode.KeepSelection; }
            set { _list.HideSelection = value == BetterListViewHideSelectionMode.Hide; }
        }

        /// <summary>
        /// Columns follow their content when the list is filled.
        /// </summary>
        public bool AutoSizeItemsInDetailsView { get; set; }

        public void BeginUpdate()
        {
            _updateCount++;
        }

        public void EndUpdate()
        {
            if (_updateCount > 0)
                _updateCount--;
            if (_pendingFill)
                Fill();
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public BetterListViewItem GetItemAt(Point location)
        {
            return (BetterListViewItem)_list.GetItemAt(location.X, location.Y)?.Tag;
        }

        public BetterListViewSubItem GetSubItemAt(Point location)
        {
            var hit = _list.HitTest(location);
            if (hit.Item == null || hit.SubItem == null)
                return null;
            int index = hit.Item.SubItems.IndexOf(hit.SubItem);
            var item = (BetterListViewItem)hit.Item.Tag;
            return index >= 0 && index < item.SubItems.Count ? item.SubItems[index] : null;
        }

        /// <summary>
        /// The column whose header is under the point: a point above the first row, inside a
        /// column's width, while headers are shown.
        /// </summary>
        public BetterListViewColumnHeader GetColumnHeaderAt(Point location)
        {
            if (_headerStyle == BetterListViewHeaderStyle.None || _list.Items.Count == 0 || location.Y >= _list.Items[0].Bounds.Top || location.Y < 0)
                return null;
            int left = 0;
            for (int i = 0; i < _list.Columns.Count && i < Columns.Count; i++)
            {
                if (location.X >= left && location.X < left + _list.Columns[i].Width)
                    return Columns[i];
                left += _list.Columns[i].Width;
            }
            return null;
        }

        protected virtual void OnItemSelectionChanged(BetterListViewItemSelectionChangedEventArgs eventArgs)
        {
            ItemSelectionChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Draws the row: background (highlighted when selected), the image before the first
        /// cell's text, then each cell's text in the item's or sub-item's colour.
        /// </summary>
        protected virtual void OnDrawItem(BetterListViewDrawItemEventArgs eventArgs)
        {
            var item = eventArgs.Item;
            if (item.Row == null)
                return;
            bool selected = item.Row.Selected;
            eventArgs.Graphics.FillRectangle(selected ? SystemBrushes.Highlight : SystemBrushes.Window, item.Row.Bounds);
            var bounds = item.Bounds;
            for (int i = 0; i < item.SubItems.Count && i < bounds.SubItemBounds.Count; i++)
            {
                var cell = bounds.SubItemBounds[i];
                var subItem = item.SubItems[i];
                if (subItem.Image != null && !cell.BoundsImage.IsEmpty)
                    eventArgs.Graphics.DrawImage(subItem.Image, cell.BoundsImage);
                var color = selected ? SystemColors.HighlightText : subItem.ForeColor;
                TextRenderer.DrawText(eventArgs.Graphics, subItem.Text, Font, cell.BoundsText, color, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }

        internal ListView List => _list;

        /// <summary>
        /// Rebuilds the rows from the items, keeping the selection; between BeginUpdate and
        /// EndUpdate it only notes that EndUpdate has to.
        /// </summary>
        internal void Fill()
        {
            _pendingFill = _updateCount > 0;
            if (_pendingFill)
                return;
            var selected = SelectedItems;
            _list.BeginUpdate();
            _list.Items.Clear();
            _list.Columns.Clear();
            if (Columns.Count == 0)
                _list.Columns.Add("", Math.Max(ClientSize.Width - 4, 100));
            foreach (var column in Columns)
                _list.Columns.Add(column.Text, column.Width);
            var images = new ImageList();
            foreach (var item in Items)
                AddRow(item, 0, images);
            _list.SmallImageList = images.Images.Count > 0 ? images : null;
            if (AutoSizeItemsInDetailsView && Columns.Count > 0)
                _list.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
            _list.EndUpdate();
            foreach (var item in selected.Where(i => i.Row != null))
                item.Row.Selected = true;
        }

        private void AddRow(BetterListViewItem item, int depth, ImageList images)
        {
            var row = new ListViewItem(item.SubItems.Select(s => s.Text ?? "").ToArray()) { Tag = item, IndentCount = depth, ForeColor = item.ForeColor };
            if (item.Image != null)
            {
                images.Images.Add(item.Image);
                row.ImageIndex = images.Images.Count - 1;
            }
            item.Row = row;
            _list.Items.Add(row);
            foreach (var child in item.ChildItems)
            {
                if (item.IsExpanded)
                    AddRow(child, depth + 1, images);
                else
                    child.Row = null;
            }
        }
    }

    public class BetterListViewColumnHeader
    {
        public string Name { get; set; }

        public string Text { get; set; }

        public int Width { get; set; } = 100;
    }

    public class BetterListViewColumnHeaderCollection : System.Collections.ObjectModel.Collection<BetterListViewColumnHeader>
    {
        private readonly BetterListView _owner;

        internal BetterListViewColumnHeaderCollection(BetterListView owner)
        {
            _owner = owner;
        }

        public BetterListViewColumnHeader Add(string text, int width)
        {
            var column = new BetterListViewColumnHeader { Name = text, Text = text, Width = width };
            Add(column);
            return column;
        }

        protected override void InsertItem(int index, BetterListViewColumnHeader item)
        {
            base.InsertItem(index, item);
            _owner.Fill();
        }
    }
}
