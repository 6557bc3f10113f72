// Stand-in for the pendant framework's control library (Tps.Windows.Forms): plain WinForms controls.
// This file: the non-modal message box, the save file dialog and the numeric and text keypads.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>Called when the user closes a GTPUMessageBox.</summary>
    public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

    /// <summary>The button the user pressed in a GTPUMessageBox.</summary>
    public class MessageBoxEventArgs : EventArgs
    {
        public MessageBoxEventArgs(DialogResult dialogResult)
        {
            DialogResult = dialogResult;
        }

        public DialogResult DialogResult { get; private set; }
    }

    /// <summary>
    /// A non-modal message box: Show puts a panel named "GTPUMessageBox" on top of the owner's
    /// top-level control and returns at once. A button click removes the panel and calls the
    /// callback with the pressed button.
    /// </summary>
    public static class GTPUMessageBox
    {
        public static void Show(Control owner, MessageBoxEventHandler callback, string text)
        {
            Show(owner, callback, text, string.Empty, MessageBoxIcon.None, MessageBoxButtons.OK);
        }

        public static void Show(Control owner, MessageBoxEventHandler callback, string text, string caption, MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            Control host = owner == null ? null : (owner.TopLevelControl ?? owner);
            // Without an owner the box goes on top of the pendant's screen: into the window shown last.
            for (int i = Application.OpenForms.Count - 1; host == null && i >= 0; i--)
            {
                if (Application.OpenForms[i].Visible)
                {
                    host = Application.OpenForms[i];
                }
            }
            if (host == null)
            {
                Console.Error.WriteLine("GTPUMessageBox: no window to show \"{0}\" in", text);
                return;
            }

            Panel panel = new Panel();
            panel.Name = "GTPUMessageBox";
            panel.BorderStyle = BorderStyle.FixedSingle;
            panel.BackColor = Color.White;
            int width = Math.Min(460, Math.Max(200, host.ClientSize.Width - 20));
            int height = 240;
            panel.Bounds = new Rectangle((host.ClientSize.Width - width) / 2, Math.Max(0, (host.ClientSize.Height - height) / 2), width, height);

            Label captionLabel = new Label();
            captionLabel.Name = "Caption";
            captionLabel.Bounds = new Rectangle(0, 0, width - 2, 28);
            captionLabel.BackColor = TpsControl.DRAVEVIO_BG_Head_B;
            captionLabel.ForeColor = Color.White;
            captionLabel.Font = TpsFont.Font10b;
            captionLabel.TextAlign = ContentAlignment.MiddleLeft;
            captionLabel.Text = caption ?? string.Empty;
            panel.Controls.Add(captionLabel);

            int textLeft = 10;
            Icon systemIcon = IconOf(icon);
            if (systemIcon != null)
            {
                PictureBox picture = new PictureBox();
                picture.Name = "Icon";
                picture.Bounds = new Rectangle(10, 40, 32, 32);
                picture.Image = systemIcon.ToBitmap();
                panel.Controls.Add(picture);
                textLeft = 52;
            }

            Label textLabel = new Label();
            textLabel.Name = "Text";
            textLabel.Bounds = new Rectangle(textLeft, 38, width - textLeft - 10, height - 38 - 60);
            textLabel.Font = TpsFont.Font12;
            textLabel.Text = text ?? string.Empty;
            panel.Controls.Add(textLabel);

            DialogResult[] results = ResultsOf(buttons);
            int x = width - 2 - results.Length * 108;
            foreach (DialogResult result in results)
            {
                System.Windows.Forms.Button button = CloseButton(result, new Rectangle(x, height - 52, 100, 40), pressed =>
                {
                    if (panel.Parent != null)
                    {
                        panel.Parent.Controls.Remove(panel);
                    }
                    if (callback != null)
                    {
                        callback(panel, new MessageBoxEventArgs(pressed));
                    }
                });
                button.Font = TpsFont.Font10b;
                panel.Controls.Add(button);
                x += 108;
            }

            host.Controls.Add(panel);
            panel.BringToFront();
        }

        /// <summary>A button named and labelled after its result that closes its box, pad or dialog with it.</summary>
        internal static System.Windows.Forms.Button CloseButton(DialogResult result, Rectangle bounds, Action<DialogResult> close)
        {
            System.Windows.Forms.Button button = new System.Windows.Forms.Button();
            button.Name = result.ToString();
            button.Text = result.ToString();
            button.Bounds = bounds;
            button.Click += delegate { close(result); };
            return button;
        }

        private static DialogResult[] ResultsOf(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.YesNo:
                    return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.YesNoCancel:
                    return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.RetryCancel:
                    return new[] { DialogResult.Retry, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore:
                    return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                default:
                    return new[] { DialogResult.OK };
            }
        }

        private static Icon IconOf(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error:
                    return SystemIcons.Error;
                case MessageBoxIcon.Question:
                    return SystemIcons.Question;
                case MessageBoxIcon.Warning:
                    return SystemIcons.Warning;
                case MessageBoxIcon.Information:
                    return SystemIcons.Information;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// A non-blocking file dialog shown inside a parent: a file name box (FileName to start with),
    /// OK and Cancel. Closing hides it and raises Closed; after OK FileName is the full path.
    /// </summary>
    public class GTPUFileDialog : TpsControl
    {
        private readonly Label _directoryLabel;
        private readonly System.Windows.Forms.TextBox _nameBox;

        public GTPUFileDialog()
        {
            FileName = string.Empty;
            InitialDirectory = string.Empty;
            Filter = string.Empty;
            Size = new Size(480, 180);
            BorderStyle = BorderStyle.FixedSingle;
            BackColor = Color.White;
            Visible = false;

            _directoryLabel = new Label();
            _directoryLabel.Name = "Directory";
            _directoryLabel.Bounds = new Rectangle(10, 10, 458, 24);
            _directoryLabel.Font = TpsFont.Font10b;
            _nameBox = new System.Windows.Forms.TextBox();
            _nameBox.Name = "FileName";
            _nameBox.Bounds = new Rectangle(10, 44, 458, 30);
            _nameBox.Font = TpsFont.Font12;
            System.Windows.Forms.Button ok = GTPUMessageBox.CloseButton(DialogResult.OK, new Rectangle(260, 124, 100, 40), Close);
            System.Windows.Forms.Button cancel = GTPUMessageBox.CloseButton(DialogResult.Cancel, new Rectangle(368, 124, 100, 40), Close);
            Controls.Add(_directoryLabel);
            Controls.Add(_nameBox);
            Controls.Add(ok);
            Controls.Add(cancel);
        }

        public event EventHandler Closed;

        public DialogResult DialogResult { get; private set; }

        /// <summary>The name offered when shown; after OK the chosen path ('/' separators).</summary>
        public string FileName { get; set; }

        /// <summary>The folder a typed name without '/' goes into.</summary>
        public string InitialDirectory { get; set; }

        public string Filter { get; set; }

        public bool OverwritePrompt { get; set; }

        /// <summary>Shows the dialog on top of parent and returns at once.</summary>
        public void ShowMe(Control parent)
        {
            DialogResult = DialogResult.None;
            _directoryLabel.Text = InitialDirectory;
            _nameBox.Text = FileName;
            if (Parent != parent)
            {
                parent.Controls.Add(this);
            }
            Location = new Point(Math.Max(0, (parent.ClientSize.Width - Width) / 2), Math.Max(0, (parent.ClientSize.Height - Height) / 2));
            Visible = true;
            BringToFront();
            _nameBox.Focus();
        }

        private void Close(DialogResult result)
        {
            DialogResult = result;
            if (result == DialogResult.OK)
            {
                string name = _nameBox.Text;
                string directory = InitialDirectory ?? string.Empty;
                if (name.IndexOf('/') < 0 && directory.Length > 0 && !directory.EndsWith("/"))
                {
                    directory += "/";
                }
                FileName = name.IndexOf('/') < 0 ? directory + name : name;
            }
            Visible = false;
            if (Parent != null)
            {
                Parent.Controls.Remove(this);
            }
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>The save variant of the file dialog.</summary>
    public class GTPUSaveFileDialog : GTPUFileDialog
    {
    }

    /// <summary>An on-screen numeric keypad typing into Target: digits, minus, point and backspace.</summary>
    public class NumPad : TpsControl
    {
        private const int Key = 44;
        private const int Gap = 2;

        private readonly System.Windows.Forms.Button _point;

        public NumPad()
        {
            Size = new Size(4 * Key + 3 * Gap, 4 * Key + 3 * Gap);
            string[] rows = { "789\b", "456-", "123.", "0" };
            for (int row = 0; row < rows.Length; row++)
            {
                for (int col = 0; col < rows[row].Length; col++)
                {
                    char key = rows[row][col];
                    System.Windows.Forms.Button button = new System.Windows.Forms.Button();
                    button.Font = TpsFont.Font12;
                    button.Text = key == '\b' ? "\u2190" : key.ToString();
                    button.Name = key == '\b' ? "NumPadBack" : key == '-' ? "NumPadMinus" : key == '.' ? "NumPadPoint" : "NumPad" + key;
                    int width = key == '0' ? 2 * Key + Gap : Key;
                    button.Bounds = new Rectangle(col * (Key + Gap), row * (Key + Gap), width, Key);
                    button.Click += delegate { Press(key); };
                    Controls.Add(button);
                    if (key == '.')
                    {
                        _point = button;
                    }
                }
            }
        }

        /// <summary>The control the keys type into (an SWF TextBox).</summary>
        public Control Target { get; set; }

        /// <summary>False hides the decimal point key.</summary>
        public bool EnablePoint
        {
            get { return _point.Visible; }
            set { _point.Visible = value; }
        }

        private void Press(char key)
        {
            TextBoxBase box = Target as TextBoxBase;
            if (box == null)
            {
                return;
            }
            if (key != '\b')
            {
                box.SelectedText = key.ToString();
            }
            else if (box.SelectionLength > 0)
            {
                box.SelectedText = string.Empty;
            }
            else if (box.SelectionStart > 0)
            {
                int start = box.SelectionStart;
                box.Text = box.Text.Remove(start - 1, 1);
                box.SelectionStart = start - 1;
            }
        }
    }

    /// <summary>
    /// A full-panel text keypad: an SWF Panel child with a text box, OK and Cancel. ShowMe adds it
    /// to a parent and returns at once; OK or Cancel hides it and raises Closed.
    /// </summary>
    public class AlphaPad : Control
    {
        private readonly System.Windows.Forms.TextBox _textBox;

        public AlphaPad()
        {
            SelectedText = string.Empty;
            Size = new Size(640, 390);
            Visible = false;

            Panel panel = new Panel();
            panel.Name = "AlphaPadPanel";
            panel.Bounds = new Rectangle(0, 40, 640, 343);
            panel.BackColor = Color.FromArgb(214, 222, 232);
            _textBox = new System.Windows.Forms.TextBox();
            _textBox.Name = "AlphaPadText";
            _textBox.Bounds = new Rectangle(10, 10, 620, 30);
            _textBox.Font = TpsFont.Font12;
            System.Windows.Forms.Button ok = GTPUMessageBox.CloseButton(DialogResult.OK, new Rectangle(420, 290, 100, 40), Close);
            System.Windows.Forms.Button cancel = GTPUMessageBox.CloseButton(DialogResult.Cancel, new Rectangle(530, 290, 100, 40), Close);
            panel.Controls.Add(_textBox);
            panel.Controls.Add(ok);
            panel.Controls.Add(cancel);
            Controls.Add(panel);
        }

        public event EventHandler Closed;

        public DialogResult DialogResult { get; private set; }

        /// <summary>The text to start with; after OK the typed text.</summary>
        public string SelectedText { get; set; }

        /// <summary>Shows the pad on top of parent and returns at once.</summary>
        public void ShowMe(Control parent)
        {
            DialogResult = DialogResult.None;
            _textBox.Text = SelectedText ?? string.Empty;
            parent.Controls.Add(this);
            Visible = true;
            BringToFront();
            _textBox.Focus();
        }

        private void Close(DialogResult result)
        {
            DialogResult = result;
            if (result == DialogResult.OK)
            {
                SelectedText = _textBox.Text;
            }
            Visible = false;
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }
    }
}
