// Stand-in for the pendant framework's control library (Tps.Windows.Forms): plain WinForms controls.
// This file: the base panel, the form launcher, fonts, the simple controls, the title strip and the delegates.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>Invoked through Control.Invoke to run a handler on the UI thread.</summary>
    public delegate void SendEventHandler(object sender, EventArgs e);

    /// <summary>Fonts of the pendant screen.</summary>
    public static class TpsFont
    {
        public static Font Font8 { get; } = new Font(FontFamily.GenericSansSerif, 8f);
        public static Font Font8b { get; } = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold);
        public static Font Font9b { get; } = new Font(FontFamily.GenericSansSerif, 9f, FontStyle.Bold);
        public static Font Font10b { get; } = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold);
        public static Font Font12 { get; } = new Font(FontFamily.GenericSansSerif, 12f);
        public static Font Font14 { get; } = new Font(FontFamily.GenericSansSerif, 14f);
    }

    /// <summary>
    /// A plain owner-drawn panel. The constructor leaves Text alone: subclasses may forward Text
    /// to children they create later.
    /// </summary>
    public class TpsControl : UserControl
    {
        public TpsControl()
        {
        }

        /// <summary>Highlight colour of head frames (the active unit's frame).</summary>
        public static Color DRAVEVIO_BG_Head_B
        {
            get { return Color.FromArgb(0, 85, 160); }
        }

        /// <summary>Returns an inverted ("pressed") copy of the image; magenta pixels stay magenta.</summary>
        public static Image InvertImage(Image source)
        {
            if (source == null)
            {
                return null;
            }
            Bitmap copy = new Bitmap(source);
            for (int y = 0; y < copy.Height; y++)
            {
                for (int x = 0; x < copy.Width; x++)
                {
                    Color c = copy.GetPixel(x, y);
                    if (c.R == 255 && c.G == 0 && c.B == 255)
                    {
                        continue;
                    }
                    copy.SetPixel(x, y, Color.FromArgb(c.A, 255 - c.R, 255 - c.G, 255 - c.B));
                }
            }
            return copy;
        }
    }

    /// <summary>
    /// A status-bar button that drops down a form: each mouse-down toggles Pressed. Pressing shows
    /// the form (created on the first press, or again after it was disposed) at GetNewFormPos();
    /// releasing hides it.
    /// </summary>
    public abstract class TacFormLauncherBase : TpsControl
    {
        private bool _pressed;
        private TafFormBase _form;

        public bool Pressed
        {
            get { return _pressed; }
        }

        protected abstract TafFormBase CreateForm();

        protected abstract Point GetNewFormPos();

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _pressed = !_pressed;
            Invalidate();
            if (_pressed)
            {
                ShowForm();
            }
            else
            {
                HideForm();
            }
        }

        private void ShowForm()
        {
            if (_form == null || _form.IsDisposed)
            {
                _form = CreateForm();
            }
            if (_form == null)
            {
                return;
            }
            _form.StartPosition = FormStartPosition.Manual;
            _form.Location = GetNewFormPos();
            Form owner = TopLevelControl as Form;
            if (owner != null && owner != _form && _form.Owner == null)
            {
                _form.Owner = owner;
            }
            _form.Show();
            _form.Notify(true);
        }

        private void HideForm()
        {
            if (_form == null || _form.IsDisposed)
            {
                return;
            }
            _form.Hide();
            _form.Notify(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _form != null && !_form.IsDisposed)
            {
                // The form goes with the launcher: a shown form is hidden (and told so) before it is disposed.
                if (_form.Visible)
                {
                    HideForm();
                }
                _form.Dispose();
            }
            _form = null;
            base.Dispose(disposing);
        }
    }

    /// <summary>A title strip that draws Text with the ForeColor brush.</summary>
    public class TpsCtrlTitlePanel : TpsControl
    {
        private Brush _foreBrush = Brushes.Black;
        private bool _formAppearance;

        public TpsCtrlTitlePanel()
        {
            Size = new Size(639, 25);
        }

        /// <summary>The brush the title is drawn with (hides Control.ForeColor).</summary>
        public new Brush ForeColor
        {
            get { return _foreBrush; }
            set { _foreBrush = value; Invalidate(); }
        }

        /// <summary>True: the popup style (tinted strip); false: a plain white strip.</summary>
        public bool FormAppearance
        {
            get { return _formAppearance; }
            set { _formAppearance = value; Invalidate(); }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Color back = _formAppearance ? Color.FromArgb(214, 222, 232) : Color.White;
            using (SolidBrush brush = new SolidBrush(back))
            {
                e.Graphics.FillRectangle(brush, ClientRectangle);
            }
            Rectangle rect = new Rectangle(6, 0, Math.Max(0, Width - 12), Height);
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
            {
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;
                e.Graphics.DrawString(Text, TpsFont.Font10b, _foreBrush ?? Brushes.Black, rect, format);
            }
            base.OnPaint(e);
        }
    }

    /// <summary>
    /// A text box of the pendant dialogs. Mono wraps a multi-line box that is created inside a shown window at a
    /// stale, narrow width; the box wraps again once its handle exists.
    /// </summary>
    public class TextBox : System.Windows.Forms.TextBox
    {
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (Multiline && WordWrap)
            {
                WordWrap = false;
                WordWrap = true;
            }
        }
    }

    /// <summary>A push button of the pendant panels.</summary>
    public class Button : System.Windows.Forms.Button
    {
    }

    /// <summary>The bold header line of the pendant panels.</summary>
    public class TpsLabel : Label
    {
    }
}
