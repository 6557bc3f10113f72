// Stand-in for the pendant framework's control library (Tps.Windows.Forms): plain WinForms controls.
// This file: the owner-drawn touch list with its items, sub items and columns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>A column of the Details view.</summary>
    public class ColumnHeader
    {
        public string Text { get; set; } = string.Empty;

        public int Width { get; set; } = 60;
    }

    /// <summary>A text of one column of a row.</summary>
    public class ListViewSubItem
    {
        private string _text = string.Empty;

        /// <summary>The row holding this sub item, or null.</summary>
        internal ListViewItem Item { get; set; }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                if (Item != null)
                {
                    Item.NotifyChanged();
                }
            }
        }
    }

    /// <summary>A row of the touch list. SubItems[0] is the row's own text.</summary>
    public class ListViewItem
    {
        private readonly ListViewSubItemCollection _subItems;
        private int _imageIndex = -1;
        private bool _enabled = true;

        public ListViewItem() : this(string.Empty)
        {
        }

        public ListViewItem(string text)
        {
            _subItems = new ListViewSubItemCollection(this);
            _subItems.Add(text);
        }

        /// <summary>The list holding this row, or null.</summary>
        internal ListView Owner { get; set; }

        public string Text
        {
            get { return _subItems[0].Text; }
            set { _subItems[0].Text = value; }
        }

        public object Tag { get; set; }

        /// <summary>Index into the list's SmallImageList, -1 = none.</summary>
        public int ImageIndex
        {
            get { return _imageIndex; }
            set { _imageIndex = value; NotifyChanged(); }
        }

        /// <summary>A disabled row cannot be tapped.</summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; NotifyChanged(); }
        }

        /// <summary>Position in the owning list, -1 when in none.</summary>
        public int Index
        {
            get { return Owner == null ? -1 : Owner.Items.IndexOf(this); }
        }

        public ListViewSubItemCollection SubItems
        {
            get { return _subItems; }
        }

        internal void NotifyChanged()
        {
            if (Owner != null)
            {
                Owner.RepaintRows();
            }
        }

        /// <summary>The column texts of a row.</summary>
        public class ListViewSubItemCollection
        {
            private readonly List<ListViewSubItem> _items = new List<ListViewSubItem>();
            private readonly ListViewItem _owner;

            internal ListViewSubItemCollection(ListViewItem owner)
            {
                _owner = owner;
            }

            public int Count
            {
                get { return _items.Count; }
            }

            public ListViewSubItem this[int index]
            {
                get { return _items[index]; }
            }

            public ListViewSubItem Add(string text)
            {
                ListViewSubItem subItem = new ListViewSubItem();
                subItem.Text = text;
                return Add(subItem);
            }

            public ListViewSubItem Add(ListViewSubItem subItem)
            {
                subItem.Item = _owner;
                _items.Add(subItem);
                _owner.NotifyChanged();
                return subItem;
            }
        }
    }

    /// <summary>
    /// An owner-drawn touch list: rows of ItemHeigth pixels (a header row first in the Details
    /// view), a scroll column with up/down buttons and the item counter at the right, the mouse
    /// wheel. A tap on an enabled row selects it and raises ItemActivate.
    /// </summary>
    public class ListView : TpsControl
    {
        private const int ScrollWidth = 40;

        private readonly ListViewItemCollection _items;
        private readonly ColumnHeaderCollection _columns = new ColumnHeaderCollection();
        private View _view = View.List;
        private int _itemHeight = 32;
        private int _top;
        private ListViewItem _selected;
        private bool _showNumberOfItems;
        private bool _showSelection;
        private bool _scrollable = true;
        private int _scopeTop = -1;
        private int _scopeCount = -1;

        public ListView()
        {
            _items = new ListViewItemCollection(this);
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
        }

        /// <summary>Raised when the user taps an enabled row (not when SelectedIndex is set).</summary>
        public event EventHandler ItemActivate;

        /// <summary>Raised when the range of visible rows changes to another non-empty one.</summary>
        public event EventHandler ScopeChange;

        public ListViewItemCollection Items
        {
            get { return _items; }
        }

        public ColumnHeaderCollection Columns
        {
            get { return _columns; }
        }

        /// <summary>Details draws the columns with a header row; any other view draws icon and text.</summary>
        public View View
        {
            get { return _view; }
            set { _view = value; Changed(); }
        }

        public ImageList SmallImageList { get; set; }

        public ImageList LargeImageList { get; set; }

        /// <summary>Row height in pixels (default 32).</summary>
        public int ItemHeigth
        {
            get { return _itemHeight; }
            set { _itemHeight = Math.Max(1, value); Changed(); }
        }

        public bool ShowNumberOfItems
        {
            get { return _showNumberOfItems; }
            set { _showNumberOfItems = value; Changed(); }
        }

        public bool ShowSelection
        {
            get { return _showSelection; }
            set { _showSelection = value; RepaintRows(); }
        }

        public bool SelectionEnabledOverScrollbuttons { get; set; }

        /// <summary>False: no scroll buttons and no wheel scrolling.</summary>
        public bool Scrollable
        {
            get { return _scrollable; }
            set { _scrollable = value; Changed(); }
        }

        public ListViewItem SelectedItem
        {
            get { return _selected; }
        }

        /// <summary>Index of the selected row, -1 = none. Setting it does not raise ItemActivate.</summary>
        public int SelectedIndex
        {
            get { return _selected == null ? -1 : _items.IndexOf(_selected); }
            set { _selected = value >= 0 && value < _items.Count ? _items[value] : null; RepaintRows(); }
        }

        /// <summary>The first visible row, or null when the list is empty.</summary>
        public ListViewItem TopItem
        {
            get { return _top < _items.Count ? _items[_top] : null; }
        }

        /// <summary>Index of the first visible row.</summary>
        public int CurrentScrollIndex
        {
            get { return _top; }
        }

        /// <summary>Scrolls by rows (negative = up).</summary>
        public void ScrollDown(int rows)
        {
            _top += rows;
            Changed();
        }

        public void EnsureVisible(int index)
        {
            if (index < _top)
            {
                _top = index;
            }
            else if (index >= _top + VisibleRows)
            {
                _top = index - VisibleRows + 1;
            }
            Changed();
        }

        /// <summary>Does what a tap on row index does: an enabled row is selected and ItemActivate raised.</summary>
        public void Tap(int index)
        {
            if (index < 0 || index >= _items.Count || !_items[index].Enabled)
            {
                return;
            }
            _selected = _items[index];
            RepaintRows();
            if (ItemActivate != null)
            {
                ItemActivate(this, EventArgs.Empty);
            }
        }

        private int HeaderHeight
        {
            get { return _view == View.Details ? _itemHeight : 0; }
        }

        private int VisibleRows
        {
            get { return Math.Max(1, (ClientSize.Height - HeaderHeight) / _itemHeight); }
        }

        private bool ScrollColumnShown
        {
            get { return _showNumberOfItems || (_scrollable && _items.Count > VisibleRows); }
        }

        private int RowWidth
        {
            get { return ScrollColumnShown ? Math.Max(0, ClientSize.Width - ScrollWidth) : ClientSize.Width; }
        }

        private Rectangle UpButton
        {
            get { return new Rectangle(ClientSize.Width - ScrollWidth, 0, ScrollWidth, ScrollWidth); }
        }

        private Rectangle DownButton
        {
            get { return new Rectangle(ClientSize.Width - ScrollWidth, ClientSize.Height - ScrollWidth, ScrollWidth, ScrollWidth); }
        }

        internal void RepaintRows()
        {
            if (!IsDisposed)
            {
                Invalidate();
            }
        }

        /// <summary>After items, size or scrolling changed: keeps the top row in range, repaints, raises ScopeChange.</summary>
        internal void Changed()
        {
            if (_items == null)
            {
                // Still inside the base constructor (a resize).
                return;
            }
            if (_selected != null && _selected.Owner != this)
            {
                _selected = null;
            }
            int maxTop = Math.Max(0, _items.Count - VisibleRows);
            _top = Math.Max(0, Math.Min(_top, maxTop));
            RepaintRows();
            int count = Math.Min(VisibleRows, _items.Count - _top);
            if (_top != _scopeTop || count != _scopeCount)
            {
                _scopeTop = _top;
                _scopeCount = count;
                // An emptied list has no visible range (and no TopItem) to tell about.
                if (count > 0 && ScopeChange != null)
                {
                    ScopeChange(this, EventArgs.Empty);
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Changed();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (ScrollColumnShown && e.X >= ClientSize.Width - ScrollWidth)
            {
                if (_scrollable && UpButton.Contains(e.Location))
                {
                    ScrollDown(-VisibleRows);
                }
                else if (_scrollable && DownButton.Contains(e.Location))
                {
                    ScrollDown(VisibleRows);
                }
                return;
            }
            if (e.Y >= HeaderHeight)
            {
                Tap(_top + (e.Y - HeaderHeight) / _itemHeight);
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (_scrollable)
            {
                ScrollDown(e.Delta > 0 ? -1 : 1);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            int rowWidth = RowWidth;
            using (SolidBrush fore = new SolidBrush(ForeColor))
            using (SolidBrush header = new SolidBrush(Color.FromArgb(214, 222, 232)))
            using (SolidBrush highlight = new SolidBrush(TpsControl.DRAVEVIO_BG_Head_B))
            using (Pen line = new Pen(Color.Gainsboro))
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
            {
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;
                if (_view == View.Details)
                {
                    g.FillRectangle(header, 0, 0, rowWidth, _itemHeight);
                    int x = 0;
                    foreach (ColumnHeader column in _columns.List)
                    {
                        g.DrawString(column.Text, Font, fore, new RectangleF(x + 2, 0, Math.Max(0, column.Width - 4), _itemHeight), format);
                        x += column.Width;
                    }
                }
                int y = HeaderHeight;
                for (int i = _top; i < _items.Count && i < _top + VisibleRows; i++)
                {
                    ListViewItem item = _items[i];
                    Rectangle row = new Rectangle(0, y, rowWidth, _itemHeight);
                    Brush textBrush = item.Enabled ? fore : Brushes.Gray;
                    if (_showSelection && item == _selected)
                    {
                        g.FillRectangle(highlight, row);
                        textBrush = Brushes.White;
                    }
                    if (_view == View.Details && _columns.List.Count > 0)
                    {
                        int x = 0;
                        for (int c = 0; c < _columns.List.Count; c++)
                        {
                            int width = _columns.List[c].Width;
                            int textX = c == 0 ? x + DrawIcon(g, item, x, y) : x + 2;
                            string text = c < item.SubItems.Count ? item.SubItems[c].Text : string.Empty;
                            g.DrawString(text, Font, textBrush, new RectangleF(textX, y, Math.Max(0, x + width - textX - 2), _itemHeight), format);
                            x += width;
                        }
                    }
                    else
                    {
                        int textX = DrawIcon(g, item, 0, y);
                        g.DrawString(item.Text, Font, textBrush, new RectangleF(textX, y, Math.Max(0, rowWidth - textX), _itemHeight), format);
                    }
                    g.DrawLine(line, 0, y + _itemHeight - 1, rowWidth, y + _itemHeight - 1);
                    y += _itemHeight;
                }
                if (ScrollColumnShown)
                {
                    DrawScrollColumn(g, fore, header);
                }
            }
            base.OnPaint(e);
        }

        /// <summary>Draws the row's SmallImageList icon at x; returns where the text starts.</summary>
        private int DrawIcon(Graphics g, ListViewItem item, int x, int y)
        {
            ImageList images = SmallImageList;
            if (images == null || item.ImageIndex < 0 || item.ImageIndex >= images.Images.Count)
            {
                return x + 2;
            }
            Size size = images.ImageSize;
            int height = Math.Min(size.Height, _itemHeight);
            int width = size.Width * height / Math.Max(1, size.Height);
            g.DrawImage(images.Images[item.ImageIndex], new Rectangle(x + 2, y + (_itemHeight - height) / 2, width, height));
            return x + width + 6;
        }

        private void DrawScrollColumn(Graphics g, Brush fore, Brush back)
        {
            int left = ClientSize.Width - ScrollWidth;
            g.FillRectangle(back, left, 0, ScrollWidth, ClientSize.Height);
            using (StringFormat format = new StringFormat())
            {
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                if (_scrollable)
                {
                    g.DrawRectangle(Pens.Gray, UpButton.X, UpButton.Y, UpButton.Width - 1, UpButton.Height - 1);
                    g.DrawRectangle(Pens.Gray, DownButton.X, DownButton.Y, DownButton.Width - 1, DownButton.Height - 1);
                    g.DrawString("\u25B2", Font, _top > 0 ? fore : Brushes.Gray, UpButton, format);
                    bool more = _top + VisibleRows < _items.Count;
                    g.DrawString("\u25BC", Font, more ? fore : Brushes.Gray, DownButton, format);
                }
                if (_showNumberOfItems)
                {
                    int first = _items.Count == 0 ? 0 : _top + 1;
                    int last = Math.Min(_items.Count, _top + VisibleRows);
                    string counter = string.Format("{0}-{1}\nof\n{2}", first, last, _items.Count);
                    g.DrawString(counter, TpsFont.Font8, fore, new RectangleF(left, ScrollWidth, ScrollWidth, Math.Max(0, ClientSize.Height - 2 * ScrollWidth)), format);
                }
            }
        }

        /// <summary>The rows, stored as given; also used by callers as a lock object.</summary>
        public class ListViewItemCollection : IEnumerable
        {
            private readonly List<ListViewItem> _list = new List<ListViewItem>();
            private readonly ListView _owner;

            internal ListViewItemCollection(ListView owner)
            {
                _owner = owner;
            }

            public int Count
            {
                get { return _list.Count; }
            }

            public ListViewItem this[int index]
            {
                get { return _list[index]; }
                set
                {
                    ListViewItem old = _list[index];
                    _list[index] = value;
                    if (!_list.Contains(old))
                    {
                        old.Owner = null;
                    }
                    value.Owner = _owner;
                    _owner.Changed();
                }
            }

            public void Add(ListViewItem item)
            {
                Insert(_list.Count, item);
            }

            public void Insert(int index, ListViewItem item)
            {
                _list.Insert(index, item);
                item.Owner = _owner;
                _owner.Changed();
            }

            public void RemoveAt(int index)
            {
                ListViewItem item = _list[index];
                _list.RemoveAt(index);
                if (!_list.Contains(item))
                {
                    item.Owner = null;
                }
                _owner.Changed();
            }

            public void Clear()
            {
                foreach (ListViewItem item in _list)
                {
                    item.Owner = null;
                }
                _list.Clear();
                _owner.Changed();
            }

            public int IndexOf(ListViewItem item)
            {
                return _list.IndexOf(item);
            }

            public IEnumerator GetEnumerator()
            {
                return _list.GetEnumerator();
            }
        }

        /// <summary>The columns of the Details view.</summary>
        public class ColumnHeaderCollection
        {
            internal readonly List<ColumnHeader> List = new List<ColumnHeader>();

            internal ColumnHeaderCollection()
            {
            }

            public void Add(ColumnHeader column)
            {
                List.Add(column);
            }
        }
    }
}
