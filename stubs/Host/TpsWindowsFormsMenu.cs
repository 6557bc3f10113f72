// Stand-in for the pendant framework's control library (Tps.Windows.Forms): plain WinForms controls.
// This file: menus, the command bar that shows them as a row of buttons, and the dialog frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>A command-bar item (not a control). Items with MenuItems pop up a list of them.</summary>
    public class MenuItem
    {
        private readonly MenuItemCollection _menuItems;
        private string _text = string.Empty;
        private bool _enabled = true;
        private bool _checked;
        private bool _dockToRight;

        public MenuItem()
        {
            _menuItems = new MenuItemCollection(this);
        }

        public MenuItem(string text) : this()
        {
            _text = text ?? string.Empty;
        }

        public event EventHandler Click;

        /// <summary>The collection holding this item, or null.</summary>
        internal MenuItemCollection Parent { get; set; }

        public string Text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; NotifyChanged(); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; NotifyChanged(); }
        }

        public bool Checked
        {
            get { return _checked; }
            set { _checked = value; NotifyChanged(); }
        }

        public bool DockToRight
        {
            get { return _dockToRight; }
            set { _dockToRight = value; NotifyChanged(); }
        }

        /// <summary>Position in the parent's MenuItems, -1 when in none.</summary>
        public int Index
        {
            get { return Parent == null ? -1 : Parent.IndexOf(this); }
        }

        public MenuItemCollection MenuItems
        {
            get { return _menuItems; }
        }

        /// <summary>Raises Click (sender = this item) when the item is enabled; what a tap on it does.</summary>
        public void PerformClick()
        {
            if (_enabled && Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }

        internal void NotifyChanged()
        {
            if (Parent != null)
            {
                Parent.NotifyChanged();
            }
        }
    }

    /// <summary>The items of a MainMenu or of a MenuItem; tells its bar when anything in it changes.</summary>
    public class MenuItemCollection : IEnumerable
    {
        private readonly List<MenuItem> _items = new List<MenuItem>();
        private readonly MenuItem _owner;

        internal MenuItemCollection(MenuItem owner)
        {
            _owner = owner;
        }

        /// <summary>Raised after an item is added or removed, or an item (or sub item) changes.</summary>
        internal event EventHandler Changed;

        public int Count
        {
            get { return _items.Count; }
        }

        public MenuItem this[int index]
        {
            get { return _items[index]; }
        }

        public int Add(MenuItem item)
        {
            if (item.Parent != null)
            {
                item.Parent.Remove(item);
            }
            _items.Add(item);
            item.Parent = this;
            NotifyChanged();
            return _items.Count - 1;
        }

        /// <summary>Removes the item; does nothing when it is not here.</summary>
        public void Remove(MenuItem item)
        {
            if (_items.Remove(item))
            {
                item.Parent = null;
                NotifyChanged();
            }
        }

        public void Clear()
        {
            foreach (MenuItem item in _items)
            {
                item.Parent = null;
            }
            _items.Clear();
            NotifyChanged();
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        internal int IndexOf(MenuItem item)
        {
            return _items.IndexOf(item);
        }

        internal void NotifyChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
            if (_owner != null)
            {
                _owner.NotifyChanged();
            }
        }
    }

    /// <summary>The menu of a dialog or command bar.</summary>
    public class MainMenu
    {
        private readonly MenuItemCollection _menuItems = new MenuItemCollection(null);

        public MenuItemCollection MenuItems
        {
            get { return _menuItems; }
        }
    }

    /// <summary>
    /// The bottom button bar: one button per item of Menu (DockToRight items at the right end).
    /// A tap on an item with sub items pops up a list of them above the bar.
    /// </summary>
    public class CommandBar : TpsControl
    {
        private const int SlotWidth = 128;
        private const int PopupRowHeight = 36;

        private readonly List<System.Windows.Forms.Button> _buttons = new List<System.Windows.Forms.Button>();
        private readonly List<System.Windows.Forms.Button> _popupButtons = new List<System.Windows.Forms.Button>();
        private MainMenu _menu;
        private Panel _popup;
        private MenuItem _popupItem;

        public CommandBar()
        {
            Size = new Size(640, 42);
            BackColor = Color.FromArgb(214, 222, 232);
        }

        public MainMenu Menu
        {
            get { return _menu; }
            set
            {
                if (_menu != null)
                {
                    _menu.MenuItems.Changed -= MenuItems_Changed;
                }
                _menu = value;
                if (_menu != null)
                {
                    _menu.MenuItems.Changed += MenuItems_Changed;
                }
                Render();
            }
        }

        private void MenuItems_Changed(object sender, EventArgs e)
        {
            Render();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Render();
        }

        /// <summary>Lays the buttons out again from the menu's current items (buttons are reused, never disposed here).</summary>
        private void Render()
        {
            if (IsDisposed)
            {
                return;
            }
            ClosePopup();
            int count = _menu == null ? 0 : _menu.MenuItems.Count;
            while (_buttons.Count < count)
            {
                System.Windows.Forms.Button button = new System.Windows.Forms.Button();
                button.Font = TpsFont.Font10b;
                button.Click += Button_Click;
                _buttons.Add(button);
                Controls.Add(button);
            }
            int slot = count == 0 ? SlotWidth : Math.Min(SlotWidth, Width / count);
            int rightCount = 0;
            for (int i = 0; i < count; i++)
            {
                if (_menu.MenuItems[i].DockToRight)
                {
                    rightCount++;
                }
            }
            int left = 0;
            int right = Width - rightCount * slot;
            for (int i = 0; i < _buttons.Count; i++)
            {
                System.Windows.Forms.Button button = _buttons[i];
                if (i >= count)
                {
                    button.Visible = false;
                    button.Tag = null;
                    continue;
                }
                MenuItem item = _menu.MenuItems[i];
                int x;
                if (item.DockToRight)
                {
                    x = right;
                    right += slot;
                }
                else
                {
                    x = left;
                    left += slot;
                }
                button.Tag = item;
                button.Bounds = new Rectangle(x + 1, 2, slot - 2, Height - 4);
                button.Text = ItemText(item) + (item.MenuItems.Count > 0 ? " \u25B4" : string.Empty);
                button.Enabled = item.Enabled;
                // An item without text leaves its slot empty.
                button.Visible = item.Text.Length > 0;
            }
        }

        private static string ItemText(MenuItem item)
        {
            return item.Checked ? "\u2713 " + item.Text : item.Text;
        }

        private void Button_Click(object sender, EventArgs e)
        {
            MenuItem item = ((Control)sender).Tag as MenuItem;
            if (item == null)
            {
                return;
            }
            if (item.MenuItems.Count > 0)
            {
                if (_popupItem == item)
                {
                    ClosePopup();
                }
                else
                {
                    OpenPopup(item, (Control)sender);
                }
                return;
            }
            ClosePopup();
            item.PerformClick();
        }

        /// <summary>Shows the sub items of item in a small list above its button, in the bar's parent.</summary>
        private void OpenPopup(MenuItem item, Control button)
        {
            Control host = Parent;
            if (host == null)
            {
                return;
            }
            if (_popup == null)
            {
                _popup = new Panel();
                _popup.Name = "CommandBarPopup";
                _popup.BorderStyle = BorderStyle.FixedSingle;
                _popup.BackColor = Color.White;
            }
            if (_popup.Parent != host)
            {
                host.Controls.Add(_popup);
            }
            int count = item.MenuItems.Count;
            int width = Math.Max(button.Width, 180);
            while (_popupButtons.Count < count)
            {
                System.Windows.Forms.Button child = new System.Windows.Forms.Button();
                child.Font = TpsFont.Font10b;
                child.TextAlign = ContentAlignment.MiddleLeft;
                child.Click += PopupButton_Click;
                _popupButtons.Add(child);
                _popup.Controls.Add(child);
            }
            for (int i = 0; i < _popupButtons.Count; i++)
            {
                System.Windows.Forms.Button child = _popupButtons[i];
                if (i >= count)
                {
                    child.Visible = false;
                    child.Tag = null;
                    continue;
                }
                MenuItem sub = item.MenuItems[i];
                child.Tag = sub;
                child.Bounds = new Rectangle(0, i * PopupRowHeight, width, PopupRowHeight);
                child.Text = ItemText(sub);
                child.Enabled = sub.Enabled;
                child.Visible = true;
            }
            int height = count * PopupRowHeight + 2;
            int x = Math.Min(Left + button.Left, Math.Max(0, host.ClientSize.Width - width - 2));
            _popup.Bounds = new Rectangle(x, Math.Max(0, Top - height), width + 2, height);
            _popupItem = item;
            _popup.Visible = true;
            _popup.BringToFront();
        }

        private void PopupButton_Click(object sender, EventArgs e)
        {
            MenuItem item = ((Control)sender).Tag as MenuItem;
            ClosePopup();
            if (item != null)
            {
                item.PerformClick();
            }
        }

        private void ClosePopup()
        {
            _popupItem = null;
            if (_popup != null)
            {
                _popup.Visible = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_menu != null)
                {
                    _menu.MenuItems.Changed -= MenuItems_Changed;
                }
                if (_popup != null)
                {
                    _popup.Dispose();
                    _popup = null;
                }
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The pendant dialog frame: a title bar showing Text, MainPanel in the middle and Menu as a
    /// command bar at the bottom. Fills its parent unless FormAppearance gives it the framed popup look.
    /// </summary>
    public class GTPUMasterDialog : TpsControl
    {
        private const int TitleHeight = 25;

        private readonly Panel _mainPanel;
        private readonly CommandBar _commandBar;
        private bool _formAppearance;

        public GTPUMasterDialog()
        {
            _mainPanel = new Panel();
            _mainPanel.Name = "MainPanel";
            _commandBar = new CommandBar();
            _commandBar.Name = "CommandBar";
            _commandBar.Visible = false;
            Controls.Add(_mainPanel);
            Controls.Add(_commandBar);
            Dock = DockStyle.Fill;
            LayoutParts();
        }

        /// <summary>The client area between the title bar and the menu row.</summary>
        public Panel MainPanel
        {
            get { return _mainPanel; }
        }

        public MainMenu Menu
        {
            get { return _commandBar.Menu; }
            set
            {
                _commandBar.Menu = value;
                _commandBar.Visible = value != null;
                LayoutParts();
            }
        }

        /// <summary>True: a framed 472x333 popup; false: fills the parent.</summary>
        public bool FormAppearance
        {
            get { return _formAppearance; }
            set
            {
                _formAppearance = value;
                if (value)
                {
                    Dock = DockStyle.None;
                    Size = new Size(472, 333);
                }
                else
                {
                    Dock = DockStyle.Fill;
                }
                LayoutParts();
                Invalidate();
            }
        }

        private void LayoutParts()
        {
            int frame = _formAppearance ? 2 : 0;
            int width = Math.Max(0, ClientSize.Width - 2 * frame);
            int barHeight = _commandBar.Menu == null ? 0 : _commandBar.Height;
            int bottom = ClientSize.Height - frame;
            if (barHeight > 0)
            {
                _commandBar.Bounds = new Rectangle(frame, bottom - barHeight, width, barHeight);
            }
            _mainPanel.Bounds = new Rectangle(frame, TitleHeight, width, Math.Max(0, bottom - barHeight - TitleHeight));
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutParts();
            Invalidate();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate(new Rectangle(0, 0, Width, TitleHeight));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Color titleBack = _formAppearance ? TpsControl.DRAVEVIO_BG_Head_B : Color.FromArgb(214, 222, 232);
            Color titleFore = _formAppearance ? Color.White : Color.Black;
            using (SolidBrush back = new SolidBrush(titleBack))
            using (SolidBrush fore = new SolidBrush(titleFore))
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
            {
                e.Graphics.FillRectangle(back, 0, 0, Width, TitleHeight);
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;
                e.Graphics.DrawString(Text, TpsFont.Font10b, fore, new RectangleF(6, 0, Math.Max(0, Width - 12), TitleHeight), format);
                if (_formAppearance)
                {
                    using (Pen pen = new Pen(titleBack, 2))
                    {
                        e.Graphics.DrawRectangle(pen, 1, 1, Width - 2, Height - 2);
                    }
                }
            }
            base.OnPaint(e);
        }
    }
}
