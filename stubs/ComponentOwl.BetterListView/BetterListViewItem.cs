// Stand-in for the item classes of ComponentOwl.BetterListView (commercial, not served): items
// with sub-items (the first one holds the item's own text), child items and their bounds.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    public class BetterListViewItem
    {
        private bool _isExpanded;
        private Color _foreColor = SystemColors.WindowText;

        public BetterListViewItem()
        {
            SubItems = new BetterListViewSubItemCollection(this);
            SubItems.Add(new BetterListViewSubItem());
            ChildItems = new BetterListViewItemCollection(null, this);
        }

        public string Text
        {
            get { return SubItems[0].Text; }
            set { SubItems[0].Text = value; }
        }

        public object Key { get; set; }

        public object Tag { get; set; }

        public Image Image
        {
            get { return SubItems[0].Image; }
            set { SubItems[0].Image = value; }
        }

        public Color ForeColor
        {
            get { return _foreColor; }
            set
            {
                _foreColor = value;
                SubItems[0].ForeColor = value;
            }
        }

        /// <summary>
        /// Alignment, wrapping, trimming and the line limit are only stored here. Drawing always
        /// puts the text on one line, centred vertically and cut off with an ellipsis, unlike the
        /// library, which lays out item text by these settings.
        /// </summary>
        public TextAlignmentHorizontal AlignHorizontal { get; set; }

        public BetterListViewTextWrapping TextWrapping { get; set; }

        public TextTrimming TextTrimming { get; set; }

        public int MaximumTextLines { get; set; }

        public BetterListViewSubItemCollection SubItems { get; }

        public BetterListViewItemCollection ChildItems { get; }

        public BetterListViewItem ParentItem { get; internal set; }

        /// <summary>
        /// Child items are rows only while their parent is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                ListView?.Fill();
            }
        }

        public bool Selected
        {
            get { return Row != null && Row.Selected; }
            set
            {
                if (Row != null)
                    Row.Selected = value;
            }
        }

        /// <summary>
        /// Where the row's cells are in the control, one entry per cell.
        /// </summary>
        public BetterListViewItemBounds Bounds
        {
            get
            {
                var bounds = new BetterListViewItemBounds();
                if (Row == null)
                    return bounds;
                for (int i = 0; i < Row.SubItems.Count; i++)
                {
                    var cell = Row.SubItems[i].Bounds;
                    var image = Rectangle.Empty;
                    if (i == 0)
                    {
                        cell.Width = Row.ListView.Columns.Count > 0 ? Row.ListView.Columns[0].Width : cell.Width;
                        if (Image != null)
                            image = Row.GetBounds(ItemBoundsPortion.Icon);
                    }
                    var text = image.IsEmpty ? cell : Rectangle.FromLTRB(image.Right, cell.Top, cell.Right, cell.Bottom);
                    bounds.SubItemBounds.Add(new BetterListViewSubItemBounds(cell, text, image));
                }
                return bounds;
            }
        }

        /// <summary>
        /// Scrolls the list to the item's row while it is shown.
        /// </summary>
        public void EnsureVisible()
        {
            Row?.EnsureVisible();
        }

        internal ListViewItem Row { get; set; }

        internal BetterListView ListView
        {
            get
            {
                var item = this;
                while (item.ParentItem != null)
                    item = item.ParentItem;
                return item.Owner;
            }
        }

        internal BetterListView Owner { get; set; }
    }

    public class BetterListViewSubItem
    {
        private string _text = "";
        private Color _foreColor = SystemColors.WindowText;

        public BetterListViewSubItem()
        {
        }

        public BetterListViewSubItem(string text)
        {
            _text = text;
        }

        public string Name { get; set; } = "";

        public object Tag { get; set; }

        public Image Image { get; set; }

        /// <summary>
        /// A shown row takes the new text at once.
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value ?? "";
                var row = Item?.Row;
                int index = Item?.SubItems.IndexOf(this) ?? -1;
                if (row != null && index >= 0 && index < row.SubItems.Count && row.SubItems[index].Text != _text)
                    row.SubItems[index].Text = _text;
            }
        }

        public Color ForeColor
        {
            get { return _foreColor; }
            set
            {
                _foreColor = value;
                Item?.Row?.ListView?.Invalidate();
            }
        }

        public BetterListViewSubItemBounds Bounds
        {
            get
            {
                int index = Item?.SubItems.IndexOf(this) ?? -1;
                var all = Item?.Bounds.SubItemBounds;
                return all != null && index >= 0 && index < all.Count ? all[index] : new BetterListViewSubItemBounds(Rectangle.Empty, Rectangle.Empty, Rectangle.Empty);
            }
        }

        internal BetterListViewItem Item { get; set; }
    }

    public class BetterListViewItemBounds
    {
        public List<BetterListViewSubItemBounds> SubItemBounds { get; } = new List<BetterListViewSubItemBounds>();
    }

    public class BetterListViewSubItemBounds
    {
        public BetterListViewSubItemBounds(Rectangle cell, Rectangle text, Rectangle image)
        {
            BoundsCell = cell;
            BoundsInner = cell;
            BoundsText = text;
            BoundsImage = image;
        }

        public Rectangle BoundsCell { get; }

        public Rectangle BoundsInner { get; }

        public Rectangle BoundsText { get; }

        public Rectangle BoundsImage { get; }
    }

    /// <summary>
    /// Items of the control or child items of an item; a change refills the shown rows.
    /// </summary>
    public class BetterListViewItemCollection : System.Collections.ObjectModel.Collection<BetterListViewItem>
    {
        private readonly BetterListView _owner;
        private readonly BetterListViewItem _parent;

        internal BetterListViewItemCollection(BetterListView owner, BetterListViewItem parent)
        {
            _owner = owner;
            _parent = parent;
        }

        public void AddRange(IEnumerable<BetterListViewItem> items)
        {
            foreach (var item in items)
                Add(item);
        }

        protected override void InsertItem(int index, BetterListViewItem item)
        {
            item.ParentItem = _parent;
            item.Owner = _owner;
            base.InsertItem(index, item);
            Refill();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Row = null;
            base.RemoveItem(index);
            Refill();
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                item.Row = null;
            base.ClearItems();
            Refill();
        }

        private void Refill()
        {
            (_owner ?? _parent?.ListView)?.Fill();
        }
    }

    public class BetterListViewSubItemCollection : System.Collections.ObjectModel.Collection<BetterListViewSubItem>
    {
        private readonly BetterListViewItem _item;

        internal BetterListViewSubItemCollection(BetterListViewItem item)
        {
            _item = item;
        }

        public BetterListViewSubItem Add(string text)
        {
            var subItem = new BetterListViewSubItem(text);
            Add(subItem);
            return subItem;
        }

        protected override void InsertItem(int index, BetterListViewSubItem item)
        {
            item.Item = _item;
            base.InsertItem(index, item);
            _item.ListView?.Fill();
        }
    }
}
