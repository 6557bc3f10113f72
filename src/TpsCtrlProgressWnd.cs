using System;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls {

	/// <summary>
	/// Bordered progress panel placed inside a TpsCtrlEventLog while the log is saved. Its timer
	/// starts the save thread.
	/// </summary>
	public class TpsCtrlProgressWnd : DRAVEVIO.Robotics.Tps.Windows.Forms.TpsControl {

		private Label _lbAction;
		private Label _lbWait;
		private TpsResourceManager _tpsRM;
		private TpsCtrlTitlePanel _pnlTitle;
		private SolidBrush _brush;
		internal ProgressBar _pBar;
		private TpsCtrlEventLog _tpsEvLlog;
		internal System.Windows.Forms.Timer _timer;
		// create a delegate 
		private delegate void delstartSaveLog();
		private delstartSaveLog _dStartSaveLog;

		public TpsCtrlProgressWnd() {
			try {
				_tpsRM = new TpsResourceManager();

				this._brush = new SolidBrush(Color.Black);
				// Initializes the progress control
				//
				this._pBar = new System.Windows.Forms.ProgressBar();
				this._pBar.Visible = true;
				// The timer tick wraps the value back to 0 at this maximum, so the bar cycles
				// rather than reaching a final state.
				this._pBar.Maximum = 1000;
				this._pBar.Minimum = 0;
				this.InitializeComponent();
				this._lbAction.Font = TpsFont.Font14;
				this._lbWait.Font = TpsFont.Font14;
			}
			catch(GeneralException ge) {
				ExceptionHelp.ReThrowException(this, "TpsCtrlProgressWnd", ge);
			}
			catch(Exception e) {
				ExceptionHelp.GenerateException(this, "TpsCtrlProgressWnd", e);
			}
		}


		// Property to set the Title of the viewer
		//
		public override string Text {
			get {
				return this._pnlTitle.Text;
			}
			set {
				this._pnlTitle.Text = value;
			}
		}

		// Property to set the Action Category text.
		//
		public string ActionText {
			get {
				return(this._lbAction.Text);
			}
			set {
				this._lbAction.Text = value;
			}
		}
		
		// Property to set the wait text.
		//
		public string WaitText {
			get {
				return(this._lbWait.Text);
			}
			set {
				this._lbWait.Text = value;
			}
		}

		// Property to set maximum range for the progress control bar
		//
		public int Maximum {
			set {
				this._pBar.Maximum = value;
			}
		}

		/// <summary>
		/// Must be called before the timer can tick, since _timer_Tick dereferences _tpsEvLlog and
		/// _dStartSaveLog. The window is centred in the parent; e.g. in a 640x480 parent, this
		/// 288x152 window is placed at (176,164).
		/// </summary>
		internal void ShowMe(TpsCtrlEventLog newParent) {
			try {
				// local variable to this._tpsEvLlog 
				this._tpsEvLlog = newParent;
				// Create delegate
				this._dStartSaveLog = new delstartSaveLog(newParent._startSaveLogThread);

				// Set the location before add the controls
				this.Location = new System.Drawing.Point((newParent.Width-this.Width)/2, (newParent.Height-this.Height)/2);

				this._pBar.Visible = true;
				// create a new timer
				this._timer = new System.Windows.Forms.Timer();
				// get an event handler call when time expire
				// that is why it call after interval
				this._timer.Tick += new System.EventHandler(this._timer_Tick);
				// interval in millisecond
				this._timer.Interval = 100;
				// enable the timer
				this._timer.Enabled = true;
				// always reset the progress value before starting
				this._pBar.Value = 0;
				// Adding to the parent makes the panel visible. BringToFront then keeps it above
				// the log view.
				newParent.Controls.Add(this);
				// Show this window on top
				this.BringToFront();
			}
			catch (Exception e){
				ExceptionHelp.GenerateException(this, "ShowMe", e);
			}
		}

		// The following is just to update the progress bar
		private void _timer_Tick(object sender, System.EventArgs e) {
			try {
				// update the progress bar
				if (this._pBar.Value >= this._pBar.Maximum) {
					this._pBar.Value = 0;
				}
				this._pBar.Value++;

				// SaveLogFile acts as a started flag, so the save thread is launched only on the
				// first tick after it is false. The start runs on the UI thread, because Forms
				// timers tick there.
				if (!(this._tpsEvLlog.SaveLogFile)) {
					this._dStartSaveLog();
					this._tpsEvLlog.SaveLogFile = true;
				}
			}
			catch (Exception exces) {
				// Exception is thrown when Value is larger than controls' MaxValue.
				if (exces is ArgumentException) {
					this._pBar.Value = 0;
					return;
				}

				this._timer.Enabled = false;
				ExceptionHelp.HandleException(this, "_timer_Tick", exces);
			}
		}

		/// <summary>
		/// Each field is nulled after disposal, and IsDisposed guards the whole block, so repeated
		/// calls do nothing.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			try {
				if(!IsDisposed)	{
					// Release the managed resources you added in this derived class here.

					if (disposing) {
						if( this._brush != null) {
							this._brush.Dispose();
						}
						this._brush = null;

						
						if (this._pnlTitle != null) {
							this._pnlTitle.Dispose();
						}
						this._pnlTitle = null;
	
						if (this._lbAction != null) {
							this._lbAction.Dispose();
						}
						this._lbAction = null;

						if (this._lbWait != null) {
							this._lbWait.Dispose();
						}
						this._lbWait = null;

						if (this._pBar != null) {
							this._pBar.Dispose();
						}
						this._pBar = null;

						if (this._timer != null) {
							this._timer.Dispose();
						}
						this._timer = null;
					}

					base.Dispose(disposing);
				}
			}
			catch(Exception e) {
				ExceptionHelp.GenerateException(this, "Dispose", e);
			}
		}

		/// <summary>
		/// OnPaint Event
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e){
			// Draws a 1-pixel black frame at the control edges before base painting. For example,
			// at width 288 the right edge is the column at x=287.
			try{
				// draws a border around 
				// Top
				e.Graphics.FillRectangle(this._brush, 0, 0, Width, 1);
				// Right
				e.Graphics.FillRectangle(this._brush, Width-1, 0, 1, Height);
				// bottom
				e.Graphics.FillRectangle(this._brush, 0, Height-1, Width, 1);
				// left
				e.Graphics.FillRectangle(this._brush, 0, 0, 1, Height);

				base.OnPaint(e);
			}
			catch(Exception exc){
				ExceptionHelp.HandleException(this, "OnPaint", exc);
			}
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this._lbWait = new System.Windows.Forms.Label();
			this._lbAction = new System.Windows.Forms.Label();
			this._pnlTitle = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsCtrlTitlePanel();

			// 
			// lbAction
			// 
			this._lbAction.Location = new System.Drawing.Point(8, 40);
			this._lbAction.Size = new System.Drawing.Size(272, 30);
			this._lbAction.Text = this._tpsRM.GetString("VIEWELOG_TXT_PRGWINDMSG");
			this._lbAction.TextAlign = System.Drawing.ContentAlignment.TopCenter;

			// 
			// lbWait
			// 
			this._lbWait.Location = new System.Drawing.Point(8, 80);
			this._lbWait.Size = new System.Drawing.Size(272, 30);
			this._lbWait.Text = this._tpsRM.GetString("COMMON_TXT_PLEASEWAIT");
			this._lbWait.TextAlign = System.Drawing.ContentAlignment.TopCenter;

			//pnlTitle
			//
			this._pnlTitle.Text = "Title";
			this._pnlTitle.Bounds = new System.Drawing.Rectangle(0, 0, 639, 25);
			this._pnlTitle.ForeColor = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
			this._pnlTitle.FormAppearance = true;


			// 
			// pBar
			// 
			this._pBar.Location = new System.Drawing.Point(8, 120);
			this._pBar.Size = new System.Drawing.Size(272, 20);

			// 
			// Form1
			// 
			this.Controls.Add(this._lbWait);
			this.Controls.Add(this._lbAction);
			this.Controls.Add(this._pnlTitle);
			this.Controls.Add(this._pBar);
			this.Text = "Progress Window";
			this.Size = new System.Drawing.Size(288, 152);
		}
		#endregion
	}
}
