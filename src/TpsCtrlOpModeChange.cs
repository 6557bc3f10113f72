/*
 * Builds and runs a confirmation dialog for a change of controller operating mode. The constructor
 * reads whether the KLMODESWITCH option is present, lays out the buttons for that mode, and then
 * calls ShowOperationalModeChange. That method builds a message from the target mode and any auto
 * conditions, and ChangeMessage adds a closing line that depends on the logged-on user. Button
 * clicks raise OpModeChangeAcknowledged or OpModeChangeCancelled. When the user has the
 * auto-logoff grant, pressing OK also sends a logon request for the default user.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using DRAVEVIO.Robotics.Taf.Base;

using DRAVEVIO.Robotics.Taf;
using DRAVEVIO.Robotics;
using System.Drawing.Imaging;

using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl;


namespace DRAVEVIO.Robotics.Tps.Controls {

	/// <summary>
	/// Dialog that asks the user to confirm an operating mode change.
	/// </summary>
	internal class TpsCtrlOpModeChange : DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMasterDialog, DRAVEVIO.Robotics.Taf.Base.ITacDialog {

		/// <summary>
		/// A single button is centred at x = 161, since (472 - 150) / 2 = 161. A pair of buttons at
		/// x = 71 and x = 251 ends at x = 401, which leaves 71 px on each side and a 30 px gap
		/// between them.
		/// </summary>
		private const int _WIDTH = 472;
		private const int _BTN_WIDTH = 150;

		private ITafSite _itafSite;
		private TpsResourceManager	_tpsRM;

		/// <summary>
		/// Both events are raised only from the button click handlers; they are the way the result
		/// of this dialog reaches its caller.
		/// </summary>
		public event EventHandler OpModeChangeAcknowledged;
		public event EventHandler OpModeChangeCancelled;

		/// <summary>
		/// Set at the start of ShowOperationalModeChange and returned by
		/// OperationalModeTransitionToMode.
		/// </summary>
		private Controller.OperatingModeType _mode;
		private System.Windows.Forms.PictureBox _messageIcon;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox _textBoxInformation;
		private System.Windows.Forms.Button _btn_OK;
		private System.Windows.Forms.Button _btn_Cancel;
		private System.Windows.Forms.Button _btn_ack_conditions;

		// Member variable to determine the state after user select OK
		private bool		_logOutAfterAcknowledge;
		/// <summary>
		/// Set once in the constructor before InitializeComponent. It decides whether Cancel is
		/// shown, where OK sits, and which cancel text CancelMessage returns.
		/// </summary>
		private bool		_klMode;

		/// <summary>
		/// Owned by the dialog and disposed in Dispose. ChangeMessage uses its own short-lived
		/// controller instead of this one.
		/// </summary>
		private Controller		_dclController;

		/// <summary>
		/// Error message string, followed by the cancel message.
		/// </summary>
		public string ErrMsg {
			// Replaces the whole message, including any mode and condition text built earlier. It
			// also hides OK, so the change can no longer be acknowledged from this dialog.
			set {
				StringBuilder strBuilder = new StringBuilder();

				strBuilder.Append(value);
				strBuilder.Append("\n\n");
				strBuilder.Append(CancelMessage());
				_textBoxInformation.Text = strBuilder.ToString();
				_btn_OK.Visible  = false;
			}
		}
		/// <summary>
		/// Indicate that the user should acknowledge the auto conditions
		/// </summary>
		public void RequireAutoConditionAcknowledge() {
			// Shall show "Ack Condition" button 
			_btn_ack_conditions.Visible = true;

			// In KL mode the ack button takes the left slot and Cancel the right, with OK hidden
			// until _btn_ACK_COND_Click brings it back. Otherwise OK stays visible but disabled in
			// the right slot until conditions are acknowledged.
			if (_klMode) { 
				// Hide the OK button 
				_btn_OK.Visible = false;

				// Move buttons to center
				_btn_ack_conditions.Location = new Point(71, 248);
				_btn_Cancel.Location = new Point(251, 248);
			}
			else {
				// Lock the OK button
				_btn_OK.Enabled = false;

				// Move buttons to center
				_btn_ack_conditions.Location = new Point(71, 248);
				_btn_OK.Location = new Point(251, 248);
			}
		}

		/// <summary>
		/// Property to return the Mode
		/// </summary>
		public Controller.OperatingModeType OperationalModeTransitionToMode{
			// Just a return mode property
			get {
				return(_mode);
			}	
		}

		// Raise evnent when Ok button pressed
		protected virtual void OnOpModeChangeAcknowledged(EventArgs e) {
			// The null check covers the case of no subscribers. An exception thrown by a
			// subscriber is handled here, so it does not reach the click handler.
			try {
				if (OpModeChangeAcknowledged != null)
					OpModeChangeAcknowledged(this, e);
			}
			catch (Exception exc) {
				ExceptionHelp.HandleException(this, "OnOpModeChangeAcknowledged", exc);
			}
		}	

		// Raise evnent when Cancel button pressed
		protected virtual void OnOpModeChangeCancelled(EventArgs e) {
			try {
				if (OpModeChangeCancelled != null)
					OpModeChangeCancelled(this, e);
			}
			catch (Exception exc) {
				ExceptionHelp.HandleException(this, "OpModeChangeCancelled", exc);
			}
		}
		/// <summary>
		/// The constructor
		/// </summary>
		public TpsCtrlOpModeChange(Controller.OperatingModeType mode, ITafSite itafSite, AutoCondition[] autoconditions, ExecutionCycle execuctionCycle) {
			// The order of steps matters. _tpsRM and _klMode must exist before
			// InitializeComponent, which reads strings and places buttons by _klMode. The controls
			// must exist before ShowOperationalModeChange writes text and moves buttons.
			try {
				_itafSite = itafSite;

				_dclController = new Controller();
				_tpsRM = new TpsResourceManager();

				_klMode = _dclController.IsOptionPresent("KLMODESWITCH");

				// add message to desription text box
				InitializeComponent();

				_messageIcon.Image = _tpsRM.GetImage("tpu-waringSign32.png");

				ShowOperationalModeChange(mode, autoconditions, execuctionCycle);

				_btn_OK.Text = _tpsRM.GetString("COMMON_TXT_OK");
				_btn_ack_conditions.Text = _tpsRM.GetString("STBOPM_TXT_ACK_CONDITION");
				_textBoxInformation.Font = TpsFont.Font14;
				_btn_OK.Font = _textBoxInformation.Font;
				_btn_Cancel.Font = _textBoxInformation.Font;
				_btn_ack_conditions.Font = _textBoxInformation.Font;
				// The dialog title uses the same test as ShowOperationalModeChange: a non-empty
				// condition array selects the auto-condition warning, while null or empty selects
				// the general warning.
				if ((autoconditions!= null) && (autoconditions.Length > 0))
					this.Text = _tpsRM.GetString("STBOPM_TXT_GTPUWARNING_AUTOCONDITION");
				else
					this.Text = _tpsRM.GetString("STBOPM_TXT_GTPUWARNING");
			}
			catch (GeneralException ge) {
				// A GeneralException is rethrown as is; any other exception is passed to
				// GenerateException instead.
				ExceptionHelp.ReThrowException(this, "TpsCtrlOpModeChange", ge);
			}
			catch(Exception exc) {
				ExceptionHelp.GenerateException(this, "TpsCtrlOpModeChange", exc);
			}
		}

		protected override void Dispose( bool disposing ) {
			try {
				// The IsDisposed guard makes a repeated Dispose do nothing. The controller is
				// released only on the explicit dispose path.
				if(!IsDisposed)	{
					if (disposing && _dclController != null)
						_dclController.Dispose();
					base.Dispose(disposing);
				}
			}
			catch(Exception excep){
				ExceptionHelp.GenerateException(this, "Dispose", excep);
			}
		}

		/// <summary>
		/// Appends the ack prompt only when noRestriction is true, then a newline and one closing
		/// line. For example, with MANR, no conditions and the default user, the text is the
		/// MANAUTO string, "\n\n", the ACK string, "\n", and the cancel text.
		/// </summary>
		private void ChangeMessage(string title, bool noRestriction) {
			try {
				StringBuilder	messageString;

				messageString = new StringBuilder();

				messageString.Append(title);
				if (noRestriction) {
					messageString.Append("\n\n");
					messageString.Append(_tpsRM.GetString("STBOPM_TXT_ACK"));
				}
                messageString.Append("\n");

				// Check if a user other than the default user is logged on
				using (Controller dclController = new Controller()) {
					string	currUser;

					dclController.GetCurrentUser(out currUser);
					
					if (!(currUser.Equals("Default User"))) {
						Controller.Grant currGrant;
						
						// Check if the current user has the auto logoff grant
						if (dclController.GetUserGrant("FP_UAS_AUTO_LOGOFF", out currGrant)) {
							messageString.Append("\n");
							messageString.Append(_tpsRM.GetString("STBOPM_TXT_UAS_LOGOFF"));

							// Read by _btn_OK_Click to decide whether to log the user off after
							// acknowledgement.
							_logOutAfterAcknowledge = true;
						}
						else {
							messageString.Append(CancelMessage());
						}
					}
					else {
						messageString.Append(CancelMessage());
					}
				}

				_textBoxInformation.Text = messageString.ToString();
			} catch(Exception exc) {
				ExceptionHelp.GenerateException(this, "ChangeMessage", exc);
			}
		}

		/// <summary>
		/// KL mode selects the on-screen cancel wording; otherwise the plain cancel wording is
		/// returned.
		/// </summary>
		private string CancelMessage() {
			if (!_klMode)
				return _tpsRM.GetString("STBOPM_TXT_OPCANCEL");
			else
				return _tpsRM.GetString("STBOPM_TXT_OPCANCEL_ONSCREEN");
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this._messageIcon = new System.Windows.Forms.PictureBox();
			this._textBoxInformation = new DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox();
			this._btn_OK = new System.Windows.Forms.Button();
			this._btn_Cancel = new System.Windows.Forms.Button();
			_btn_Cancel.Visible = false;
			this._btn_ack_conditions = new System.Windows.Forms.Button();
			_btn_ack_conditions.Visible = false;


			// 
			// messageIcon
			// 
			this._messageIcon.Location = new System.Drawing.Point(10, 10);
			this._messageIcon.Size = new System.Drawing.Size(50, 50);

			// 
			// textBoxInformation
			// 
			this._textBoxInformation.Location = new System.Drawing.Point(88, 10);
			this._textBoxInformation.Multiline = true;
			this._textBoxInformation.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this._textBoxInformation.Size = new System.Drawing.Size(376, 210);
			this._textBoxInformation.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
			this._textBoxInformation.WordWrap = true;

			// 
			// btn_OK
			// 
			this._btn_OK.Location = _klMode ? new Point(71, 248) : new Point(161, 248);
			this._btn_OK.Size = new System.Drawing.Size(_BTN_WIDTH, 45);
			this._btn_OK.Text = _tpsRM.GetString("COMMON_TXT_OK");
			this._btn_OK.Click += new System.EventHandler(_btn_OK_Click);

			// 
			// btn_Cancel
			// 
			this._btn_Cancel.Location = new System.Drawing.Point(251, 248);
			this._btn_Cancel.Size = new System.Drawing.Size(_BTN_WIDTH, 45);
			this._btn_Cancel.Text = _tpsRM.GetString("COMMON_TXT_CANCEL");
			this._btn_Cancel.Click += new System.EventHandler(_btn_Cancel_Click);
			if (_klMode)
				_btn_Cancel.Visible = true;

			// 
			// btn_ack_conditions
			// 
			this._btn_ack_conditions.Location = new System.Drawing.Point(71, 248);
			this._btn_ack_conditions.Size = new System.Drawing.Size(_BTN_WIDTH, 45);
			this._btn_ack_conditions.Text = _tpsRM.GetString("STBOPM_TXT_ACK_CONDITION");
			this._btn_ack_conditions.Click += new System.EventHandler(_btn_ACK_COND_Click);

			// 
			// Form
			// 
			this.MainPanel.Controls.Add(this._messageIcon);
			this.MainPanel.Controls.Add(this._textBoxInformation);
			this.MainPanel.Controls.Add(this._btn_OK);
			this.MainPanel.Controls.Add(this._btn_Cancel);
			this.MainPanel.Controls.Add(this._btn_ack_conditions);

			this.FormAppearance = true;
			this.Size = new System.Drawing.Size(_WIDTH, 333);
		}

		#endregion
		/// <summary>
		/// Taf interface. Opens the dialog
		/// </summary>
        void ITacDialog.OpenDialog()
        {
        }
		/// <summary>
		/// Taf interface. Closes the dialog
		/// </summary>
		void ITacDialog.CloseDialog(out object dialogResultObject){
			// No result object is returned here; the outcome reaches the caller through the two
			// events.
			dialogResultObject = null;
		}

		/// <summary>
		/// Method to display mode change,
		/// Do not required if the TpsCtrlOpModeChange object is initialized
		/// with the property set.
		/// </summary>
		public void ShowOperationalModeChange(Controller.OperatingModeType mode, AutoCondition[] autoconditions,  DRAVEVIO.Robotics.Dcl.Rapid.ExecutionCycle execuctionCycle) {
			try {
				// Set the mode property, so cokmp can query this object 
				_mode = mode;
				// messageString to store messages
				StringBuilder	messageString;
				// This stays true only when there are no auto conditions. In that case
				// ChangeMessage adds the plain ack prompt, whereas conditions end with the
				// ack-condition prompt instead.
				bool noRestriction = true;

				messageString = new StringBuilder();

				// Add base on the current mode and new mode
				switch(mode) {
					case Controller.OperatingModeType.MANR: // Manual auto
						messageString.Append(_tpsRM.GetString("STBOPM_TXT_MANAUTO"));
						break;
					case Controller.OperatingModeType.MANF: // Manual full
						messageString.Append(_tpsRM.GetString("STBOPM_TXT_MANFULL"));
						break;
					default:
						messageString.Append(_tpsRM.GetString("STBOPM_TXT_GENERAL"));
						break;
				}

				// Each condition adds a newline and then its line of text. For example,
				// DisableTasks Enabled followed by OverrideSpeed with another config gives: the
				// header, "\n", "\n" plus the disabled-tasks-enabled text, "\n" plus the
				// speed-kept text, then "\n\n" and the ack-condition prompt.
				if ((autoconditions!= null) && (autoconditions.Length > 0)) {
					int i;

					messageString.Append("\n");
					noRestriction = false;

					for(i=0; i<autoconditions.Length; i++) {
						messageString.Append("\n");

						switch(autoconditions[i].Type) {
						case AutoConditionType.DisableTasks:
							if (autoconditions[i].Config == AutoConditionConfiguration.Enabled) {
								messageString.Append(_tpsRM.GetString("STBOPM_TXT_DISABLEDTASKS_ENABLED"));
							}
							else {
								messageString.Append(_tpsRM.GetString("STBOPM_TXT_DISABLEDTASKS_KEPT"));
							}
							break;
						case AutoConditionType.BlockedSignals:
							if (autoconditions[i].Config == AutoConditionConfiguration.Enabled) {
								messageString.Append(_tpsRM.GetString("STBOPM_TXT_BLOCKEDSIGNALS_REMOVED_SIMULATION"));
							}
							else {
								messageString.Append(_tpsRM.GetString("STBOPM_TXT_BLOCKEDSIGNALS_KEPT"));
							}
							break;

						case AutoConditionType.RemoveIllegalTPPosition:
							if (autoconditions[i].Config == AutoConditionConfiguration.Enabled) {
								messageString.Append(_tpsRM.GetString("STBOPM_TXT_ILLEGALENTRYPOINTMSG_MOVE_PP"));
							}
							else {
								messageString.Append(_tpsRM.GetString("STBOPM_TXT_ILLEGALENTRYPOINTMSG_KEPT"));
							}
							break;

						case AutoConditionType.OverrideSpeed:
							if (autoconditions[i].Config == AutoConditionConfiguration.Enabled) {
								messageString.Append(_tpsRM.GetString("STBOPM_TXT_SPEED_OVERRIDE"));
							}
							else {
								messageString.Append(_tpsRM.GetString("STBOPM_TXT_SPEED_KEPT"));
							}
							break;

						// This case ignores Config and uses the execution cycle argument instead.
						// Any value other than Once or Forever gets the generic run-mode text.
						case AutoConditionType.ApplyExecutionCycle:
							if (execuctionCycle == ExecutionCycle.Once) {
								messageString.Append(_tpsRM.GetString("STBOPM_TXT_RUNMODE_ONCE"));
							}
							else if (execuctionCycle == ExecutionCycle.Forever) {
								messageString.Append(_tpsRM.GetString("STBOPM_TXT_RUNMODE_FOREVER"));
							}
							else {
								messageString.Append(_tpsRM.GetString("STBOPM_TXT_RUNMODE"));
							}
							break;

						case AutoConditionType.ApplyStartStatement:
							if (autoconditions[i].Config == AutoConditionConfiguration.Enabled) {
								messageString.Append(_tpsRM.GetString("STBOPM_TXT_STEXEC_STARTED"));
							}
							else {
								messageString.Append(_tpsRM.GetString("STBOPM_TXT_STEXEC_KEPT"));
							}
							break;

						// Here Enabled selects the _OFF string and any other config selects the
						// _ON string; the ProfiEnergy case below follows the same mapping.
						case AutoConditionType.ApplyRapidSpyingInstr:
							if (autoconditions[i].Config == AutoConditionConfiguration.Enabled) {
								messageString.Append(_tpsRM.GetString("STBOPM_TXT_RAPIDSPY_OFF"));
							}
							else {
								messageString.Append(_tpsRM.GetString("STBOPM_TXT_RAPIDSPY_ON"));
							}
							break;

						case AutoConditionType.ApplyProfiEnergOrder:
							if (autoconditions[i].Config == AutoConditionConfiguration.Enabled) {
								messageString.Append(_tpsRM.GetString("STBOPM_TXT_PROFIENERGY_OFF"));
							}
							else {
								messageString.Append(_tpsRM.GetString("STBOPM_TXT_PROFIENERGY_ON"));
							}
							break;

						// An unsupported type is only traced, so its line in the message stays
						// empty after the newline already appended.
						default:
							NetTrace.Write("TpsCtrlStatusBar::TpsCtrlOpModeChange Unsupported autocondition {0}\n", autoconditions[i].Type.ToString());
							break;
						}
					}
					// This shows the ack-condition button and moves or locks OK, so OK cannot be
					// used until the conditions are acknowledged.
					RequireAutoConditionAcknowledge();

					messageString.Append("\n\n");
					messageString.Append(_tpsRM.GetString("STBOPM_TXT_OP_ACK_COND"));
				}

				ChangeMessage(messageString.ToString(), noRestriction);
			}
			catch (GeneralException ge) {
				ExceptionHelp.ReThrowException(this, "ShowOperationalModeChange", ge);
			}
			catch(Exception exc) {
				ExceptionHelp.GenerateException(this, "ShowOperationalModeChange", exc);
			}
		}

		private void _btn_Cancel_Click(object sender, System.EventArgs e) {
			try {
				OnOpModeChangeCancelled(e);
			}
			catch (Exception exc) {
				ExceptionHelp.HandleException(this, "_btn_Cancel_Click", exc);
			}
		}

		/// <summary>
		/// Subscribers are notified before any logoff request is sent. The logon request goes
		/// through the reflector to the UAS target and switches the session to the default user;
		/// the wait cursor is not reset in this handler.
		/// </summary>
		private void _btn_OK_Click(object sender, System.EventArgs e) {
			try {
				// Send an event which can be subscribed to
				OnOpModeChangeAcknowledged(e);
				if (_logOutAfterAcknowledge) {

					// Show a wait cursor test, then send a logoff request
					Cursor.Current = Cursors.WaitCursor;
			
					// Log off current user
					TafReflectionMessage	reflectorMessage;
					reflectorMessage = new TafReflectionMessage("UAS", "Logon");
					reflectorMessage.Data = new LogonInfo("Default User", "DEFAULT_USER_PASSWORD");
					TafReflector.SendTafReflectorMessage(reflectorMessage);
				}
			}
			catch (Exception exc) {
				ExceptionHelp.HandleException(this, "_btn_OK_Click", exc);
			}
		}

		/// <summary>
		/// Each dialog allows one acknowledgement because the ack button disables itself. In non-KL
		/// mode OK is already in the right slot and only needs enabling; in KL mode OK takes the
		/// left slot and Cancel the right.
		/// </summary>
		private void _btn_ACK_COND_Click(object sender, EventArgs e) {
			try {
				// Unlock the OK button, just in case it is locked
				_btn_OK.Enabled = true;

				// lock the button
				_btn_ack_conditions.Enabled = false;

				if (_klMode) {
					// Hide the acknowledge button, then show the "Ok" button
					_btn_ack_conditions.Visible = false;
					_btn_OK.Visible = true;
					_btn_OK.Location = new Point(71, 248);
					_btn_Cancel.Location = new Point(251, 248);
				}
			}
			catch (Exception exc) {
				ExceptionHelp.HandleException(this, "_btn_ACK_COND_Click", exc);
			}
		}
		
	}  // class TpsCtrlOpModeChange
}
