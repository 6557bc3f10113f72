/*
 * A status bar button that opens a StatusBarForm holding the parent status bar's _opBarBase just
 * below the top-level window. Drawing goes through BlinkHelper, which is given normal, pressed and
 * blink images. A red cross is added when the button is disabled while DclBase.SysFailState is
 * set. The last created form is kept in a static field so IsVisible can be queried without an
 * instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


using Taf = DRAVEVIO.Robotics.Taf.Base;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    internal class TpsCtrlOpLauncher : TacFormLauncherBase
    {
        private TpsCtrlStatusBar _parent = null;
        private BlinkHelper _blHelper = null;
        private Pen _redPen = null;

        /// <summary>
        /// Shared by all instances and overwritten by each CreateForm call; IsVisible returns false
        /// while it is null.
        /// </summary>
        private static StatusBarForm _form = null;

        internal TpsCtrlOpLauncher(TpsCtrlStatusBar parent)
        {
            _parent = parent;
            _blHelper = new BlinkHelper(this);
            Name = "OpWnd";

            _redPen = new Pen(Color.Red);
        }

        public bool Blink
        {
            get { return _blHelper.Blink; }
            set { _blHelper.Blink = value; }
        }
        public bool Pressed
        {
            get { return base.Pressed; }
            set 
            {
                // Acts only on a change: a synthetic left-button mouse-down is passed to the base
                // class rather than setting the state directly.
                if (base.Pressed != value)
                {
                    MouseEventArgs args = new MouseEventArgs(MouseButtons.Left,
                        1, 1, 1, 0);
                    base.OnMouseDown(args);
                }
            }
        }

        public static bool IsVisible
        {
            get {
                bool ret = false;
                try
                {
                    if (_form != null)
                        ret = _form.IsVisible;
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException("TpsCtrlOpLauncher.cs", "IsVisible", e);
                }
                return ret;
            }
        }

        #region Event handlers

        /// <summary>
        /// Left empty so the background is not erased before OnPaint draws the image.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            _blHelper.CreateImage(e, Pressed);
            if (!Enabled && DclBase.SysFailState)
            {
                // Two lines from corner to corner form the cross.
                e.Graphics.DrawLine(_redPen, 2, 2, Width - 2, Height - 3);
                e.Graphics.DrawLine(_redPen, Width - 2, 2, 2, Height - 3);
            }

            base.OnPaint(e);
        }
        #endregion


        #region Overriden TafFormLauncherBase methods

        protected override TafFormBase CreateForm()
        {
            StatusBarForm form = new StatusBarForm(_parent);
            form.Name = "OpMsgWnd";
            // The parent's _opBarBase is added to each new form.
            form.Controls.Add(_parent._opBarBase);
            _form = form;
            return form;
        }

        // Called when the window is created
        protected override Point GetNewFormPos()
        {
            // Uses the top-level control's client origin and this button's height; an origin of
            // (100, 50) and a height of 40 give (100, 90).
            Point point = base.TopLevelControl.PointToScreen(new Point(0, 0));
            point.Y += base.Height;

            return point;
        }

        protected override void Dispose(bool disposing)
        {
            // Guarded so a second Dispose does nothing; the pen and helper are released only on
            // explicit disposal.
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    _redPen.Dispose();
                    _blHelper.Dispose();
                }
                base.Dispose(disposing);
            }
        }
        #endregion

        public void InitImages(Image normal, Image pressed, Image blink)
        {
            _blHelper.InitImages(normal, pressed, blink);
        }
    }
}
