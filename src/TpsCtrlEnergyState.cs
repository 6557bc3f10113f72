/*
 * Shows a status dialog with an information icon, a title and a message for the controller's
 * energy state, all taken from the resource manager. Only the "Paused" state can show the switch
 * button, and only when the controller reports the KLMODESWITCH option. Each button click toggles
 * an embedded TpsKeyLessModeSwitchForm. Showing it saves the parent's and the dialog's geometry
 * and then enlarges both to 640x390. Hiding it removes and disposes the form and restores the
 * saved geometry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Dcl;

using TCL = DRAVEVIO.Robotics.Tps.Controls.TpsQuickSetBase;

namespace DRAVEVIO.Robotics.Tps.Controls
{
  internal class TpsCtrlEnergyState : GTPUMasterDialog, ITacDialog
  {
		/// <summary>
		/// Used with _BTN_WIDTH to centre the switch button: (472 - 200) / 2 gives an x position of
		/// 136.
		/// </summary>
		const int _WIDTH = 472;
		const int _BTN_WIDTH = 200;

		private TpsResourceManager _tpsRM;

		private PictureBox _msgIcon;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox _txtMessage;
		private Control Message { get { return _txtMessage; } }
		private System.Windows.Forms.Button _btn_Switch;

		/// <summary>
		/// Stays false when the controller is null, so the switch button is never shown in that
		/// case.
		/// </summary>
		bool _klMode;
		Controller _dclController;
		TpsKeyLessModeSwitchForm _keylessModeSwitchDlg;
		private bool _showingModeSwitch;
		/// <summary>
		/// The three saved geometry values hold meaning only while _showingModeSwitch is true and
		/// are read back when the form is hidden.
		/// </summary>
		private Size _oldParentSize;
		private Point _oldParentLocation;
		private Size _oldSize;

		public TpsCtrlEnergyState(Controller dclController)
		{
			try
			{
				_tpsRM = new TpsResourceManager();

				_dclController = dclController;
				if (dclController != null)
				{
				  _klMode = dclController.IsOptionPresent("KLMODESWITCH");
				}

				// InitializeComponent reads _tpsRM for the button caption, so it must run after
				// the resource manager is created.
				InitializeComponent();
				this._btn_Switch.Font = TpsFont.Font14;
			}
			catch ( Exception ex )
			{
				ExceptionHelp.HandleException( this, "TpsCtrlEnergyState", ex );
			}
		}

		/// <summary>
		/// Sets the paused text and title but leaves the switch button's visibility as it was,
		/// unlike the "Paused" case of the overload.
		/// </summary>
		public void ShowMessage()
		{
			try
			{
				_msgIcon.Image = _tpsRM.GetImage("tpu-information32.png");

				this.Message.Font = TpsFont.Font14;
				this.Message.Text = _tpsRM.GetString("ENERGY_SAVE_MSG");
				this.Text = _tpsRM.GetString("ENERGY_SAVE_TITLE");
			}
			catch (DRAVEVIO.Robotics.GeneralException generalException)
			{
				ExceptionHelp.ReThrowException(this, "ShowMessage", generalException);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ShowMessage", ex);
			}
		}

		/// <summary>
		/// Show the message matching the given energy state.
		/// </summary>
		/// <param name="energyState"></param>
		public void ShowMessage(string energyState)
		{
			try
			{
				// The constructor swallows exceptions, so the resource manager may not exist yet;
				// it is created here if needed.
				if (_tpsRM == null)
				{
					_tpsRM = new TpsResourceManager();
				}

				_msgIcon.Image = _tpsRM.GetImage("tpu-information32.png");

				Message.Font = TpsFont.Font14;
				switch (energyState)
				{
					case "Paused":
						Message.Text = _tpsRM.GetString("ENERGY_SAVE_MSG");
						this.Text = _tpsRM.GetString("ENERGY_SAVE_TITLE");
						// The paused state is the only one where the button can appear, and it is
						// gated by the KLMODESWITCH option.
						_btn_Switch.Visible = _klMode;
						break;

					case "Resuming":
						Message.Text = _tpsRM.GetString("ENERGY_RESUMING_MSG");
						this.Text = _tpsRM.GetString("ENERGY_RESUMING_TITLE");
						_btn_Switch.Visible = false;
						break;

					case "Pausing":
						Message.Text = _tpsRM.GetString("ENERGY_PAUSING_MSG");
						this.Text = _tpsRM.GetString("ENERGY_PAUSING_TITLE");
						_btn_Switch.Visible = false;
						break;

					default:
						// An unrecognised state only writes a trace line; the text, title and
						// button stay as they were.
						NetTrace.Write(string.Format("SystemEnergyState event - unexpected state: {0} [{1}]\n", energyState, Environment.TickCount));
						break;
				}

			}
			catch (DRAVEVIO.Robotics.GeneralException generalException)
			{
				ExceptionHelp.ReThrowException(this, "ShowMessage", generalException);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ShowMessage", ex);
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// Repeated Dispose calls do nothing once the dialog is disposed.
				if (!this.IsDisposed)
				{
					if (disposing)
					{
						if (_keylessModeSwitchDlg != null)
						{
							// The embedded form is detached from Controls before it is disposed.
							if (this.Controls.Contains(_keylessModeSwitchDlg))
							{
								this.Controls.Remove(_keylessModeSwitchDlg);
							}
							_keylessModeSwitchDlg.Dispose();
							_keylessModeSwitchDlg = null;
						}
					}
					base.Dispose(disposing);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "Dispose", ex);
			}
		}

		/// <summary>
		/// Must only run after ShowKeylessModeSwitchDialog, because it dereferences the form and
		/// the saved geometry without checks.
		/// </summary>
		private void HideKeylessModeSwitchDialog()
		{
			_showingModeSwitch = false;

			this.Controls.Remove(_keylessModeSwitchDlg);
			_keylessModeSwitchDlg.Dispose();
			_keylessModeSwitchDlg = null;

			this.Parent.Location = _oldParentLocation;
			this.Parent.Size = _oldParentSize;
			this.Size = _oldSize;
		}

		private void ShowKeylessModeSwitchDialog()
		{
			// Prevents a second form from being created and added while one is already embedded.
			if (_keylessModeSwitchDlg == null)
			{
				_showingModeSwitch = true;

				_oldParentLocation = this.Parent.Location;
				_oldParentSize = this.Parent.Size;
				_oldSize = this.Size;

				// Captured before the dialog is resized, so the quick bar is placed relative to
				// the dialog's earlier top edge.
				int dialogTop = this.Top;

				this.Parent.Width = 640;
				this.Parent.Height = 390;
				this.Parent.Location = new Point(0, 45);

				this.Width = this.Parent.Width;
				this.Height = this.Parent.Height;

				// Height is already 390 here, so the first argument is 195.
				DRAVEVIO.Robotics.Tps.Controls.TpsQuickSetBase.TpsQuickBarInfo quickBarInfo = new DRAVEVIO.Robotics.Tps.Controls.TpsQuickSetBase.TpsQuickBarInfo(
					this.Height / 2, 605, dialogTop + 3, 384);

				_keylessModeSwitchDlg = new TpsKeyLessModeSwitchForm(_dclController, TCL.TpsQuickFormModes.Default, quickBarInfo);
				this.Controls.Add(_keylessModeSwitchDlg);
				_keylessModeSwitchDlg.BringToFront();
			}
		}

		private void OnSwitchClick(object sender, EventArgs e)
		{
			try
			{
				if (_showingModeSwitch)
				{
					// The caption switches to the opposite action before toggling, so it always
					// names what the next click will do.
					_btn_Switch.Text = _tpsRM.GetString("COMMON_TXT_SWITCH_SHOW");
					HideKeylessModeSwitchDialog();
				}
				else
				{
					_btn_Switch.Text = _tpsRM.GetString("COMMON_TXT_SWITCH_HIDE");
					ShowKeylessModeSwitchDialog();
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "OnSwitchClick", ex);
			}
		}

		#region ITacDialog implement
		/// <summary>
		/// Both interface members are empty; CloseDialog always returns a null result.
		/// </summary>
		void ITacDialog.OpenDialog()
		{
		}

		void ITacDialog.CloseDialog(out object dialogResultObject)
		{
			dialogResultObject = null;
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._btn_Switch = new System.Windows.Forms.Button();
			this._btn_Switch.Location = new Point((_WIDTH - _BTN_WIDTH) / 2, 248);
			this._btn_Switch.Size = new System.Drawing.Size(_BTN_WIDTH, 45);
			this._btn_Switch.Text = this._tpsRM.GetString("COMMON_TXT_SWITCH_SHOW");
			this._btn_Switch.Click += new System.EventHandler(this.OnSwitchClick);

			this._btn_Switch.Visible = false;

			this._msgIcon = new PictureBox();
			this._txtMessage = new DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox();

			// ImageBox
			this._msgIcon.Location = new Point(10, 10);
			this._msgIcon.Size = new System.Drawing.Size(50, 50);

			// Message box
			this.Message.Location = new Point(88, 10);
			this._txtMessage.Multiline = true;
			this._txtMessage.ScrollBars = ScrollBars.Vertical;
			this.Message.Size = new System.Drawing.Size(376, 210);
			this._txtMessage.TextAlign = HorizontalAlignment.Left;
			this._txtMessage.WordWrap = true;
			this.Message.Text = "Message";

			MainPanel.Controls.Add(this._msgIcon);
			MainPanel.Controls.Add(this._txtMessage);
			MainPanel.Controls.Add(this._btn_Switch);

			// TpsCtrlEnergyState
			FormAppearance = true;
			this.Size = new Size(_WIDTH, 333);
			this.Text = "Caption";
		}
		#endregion
	}
}
