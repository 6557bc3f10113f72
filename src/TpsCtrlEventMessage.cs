/*
 * Shows one event message in a dialog and turns its menu clicks into public events. A caller
 * passes an EventMessage to ShowEvent or ShowEventWithAcknowledge. That call sets the type icon,
 * number, title, date and a text body built from the non-empty sections, and switches the menu
 * between acknowledge mode and browsing mode with Prev and Next. The mode is kept in
 * IsAcknowledgeDialog, so the OK item raises Clicked_Acknowledge or Clicked_OK depending on the
 * most recent ShowEvent call. Exceptions thrown by subscribers go to ExceptionHelp.HandleException
 * and do not leave the click handlers.
 */
using System;

using System.Drawing;
using System.Resources;
using System.Globalization;

using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Dcl;


namespace DRAVEVIO.Robotics.Tps.Controls
{
	public class TpsCtrlEventMessage : GTPUMasterDialog
	{
		TpsResourceManager _tpsRM = new TpsResourceManager();

		/// <summary>
		/// Set by each ShowEvent call and read by _miOk_Click to choose which event the OK item
		/// raises.
		/// </summary>
		private bool IsAcknowledgeDialog;
		private System.Windows.Forms.Label _messageNumber;
		private System.Windows.Forms.Label _messageTitle;
		private System.Windows.Forms.Label _messageDate;
		private TextBox _messageText;
		private System.Windows.Forms.PictureBox _messageType;
		private MenuItem _miShowLog;
		private MenuItem _miOk;
		private MenuItem _miPrev;
		private MenuItem _miNext;

		/// <summary>
		/// Backing delegates for the public events below; each stays null until a handler is added,
		/// which the Send methods check before invoking.
		/// </summary>
		private EventHandler clicked_Acknowledge;
		private EventHandler clicked_OK;
		private EventHandler clicked_ShowEventLog;
		private EventHandler clicked_ShowPrevLog;
		private EventHandler clicked_ShowNextLog;

		public event EventHandler Clicked_Acknowledge
		{
			add { clicked_Acknowledge += value; }
			remove { clicked_Acknowledge-=value; }
		}

		public event EventHandler Clicked_OK
		{
			add { clicked_OK += value; }
			remove { clicked_OK-=value; }
		}

		public event EventHandler Clicked_ShowEventLog
		{
			add { clicked_ShowEventLog += value; }
			remove { clicked_ShowEventLog-=value; }
		}

		public event EventHandler Clicked_ShowPrevLog
		{
			add { clicked_ShowPrevLog += value; }
			remove { clicked_ShowPrevLog-=value; }
		}

		public event EventHandler Clicked_ShowNextLog
		{
			add { clicked_ShowNextLog += value; }
			remove { clicked_ShowNextLog-=value; }
		}
		/// <summary>
		/// Each Send method invokes its delegate only when a handler is attached and hands any
		/// exception from a handler to HandleException, so a failing subscriber does not propagate
		/// out of the menu click.
		/// </summary>
		protected virtual void SendClicked_Acknowledge(EventArgs e)
		{
			try
			{
				if (clicked_Acknowledge != null)
				{
					clicked_Acknowledge(this, e);
				}
			}
			catch(Exception ex)
			{
			    Dcl.ExceptionHelp.HandleException(this, "SendClicked_Acknowledge", ex);
			}
		}

		protected virtual void SendClicked_OK(EventArgs e)
		{
			try
			{
				if (clicked_OK != null)
				{
					clicked_OK(this, e);
				}
			}
			catch(Exception ex)
			{
			    Dcl.ExceptionHelp.HandleException(this, "SendClicked_OK", ex);
			}
		}

		protected virtual void SendClicked_ShowEventLog(EventArgs e)
		{
			try
			{
				if (clicked_ShowEventLog != null)
				{
					clicked_ShowEventLog(this, e);
				}
			}
			catch(Exception ex)
			{
			    Dcl.ExceptionHelp.HandleException(this, "SendClicked_ShowEventLog", ex);
			}
		}

		protected virtual void SendClicked_ShowPrevLog(EventArgs e)
		{
			try
			{
				if (clicked_ShowPrevLog != null)
				{
					clicked_ShowPrevLog(this, e);
				}
			}
			catch(Exception ex)
			{
			    Dcl.ExceptionHelp.HandleException(this, "SendClicked_ShowPrevLog", ex);
			}
		}

		protected virtual void SendClicked_ShowNextLog(EventArgs e)
		{
			try
			{
				if (clicked_ShowNextLog != null)
				{
					clicked_ShowNextLog(this, e);
				}
			}
			catch(Exception ex)
			{
			    Dcl.ExceptionHelp.HandleException(this, "SendClicked_ShowNextLog", ex);
			}
		}		

		#region Public properties

		/// <summary>
		/// Write-only; the caller enables Next when an older message exists. In acknowledge mode
		/// ShowEvent disables it again, so set it after ShowEvent.
		/// </summary>
		public bool NextButton
		{
			set
			{
				try
				{
					_miNext.Enabled = value;
					Invalidate();
				}
				catch(Exception ex)
				{
					Dcl.ExceptionHelp.GenerateException(this, "NextButton", ex);
				}
			}
		}
		/// <summary>
		/// Write-only like NextButton; Prev starts disabled in InitializeComponent and
		/// acknowledge-mode ShowEvent disables it again, so set it after ShowEvent.
		/// </summary>
		public bool PrevButton
		{
			set
			{
				try
				{
					_miPrev.Enabled = value;
					Invalidate();
				}
				catch(Exception ex)
				{
					Dcl.ExceptionHelp.GenerateException(this, "PrevButton", ex);
				}
			}
		}
		#endregion Public properties

		#region Internal Methods
		/// <summary>
		/// Acknowledge-mode entry point; a GeneralException goes to ReThrowException and any other
		/// exception to GenerateException, the same split ShowEvent uses.
		/// </summary>
		internal void ShowEventWithAcknowledge(EventMessage eventMessage)
		{
			try
			{
				ShowEvent(eventMessage, true);
			}
			catch (GeneralException ge)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "ShowEventWithAcknowledge", ge);
			}
			catch( Exception ex)
			{
				Dcl.ExceptionHelp.GenerateException(this, "ShowEventWithAcknowledge", ex);
			}
		}

		internal void ShowEvent(EventMessage eventMessage)
		{
			try
			{
				ShowEvent(eventMessage, false);
			}
			catch (GeneralException ge)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "ShowEvent", ge);
			}
			catch( Exception ex)
			{
				Dcl.ExceptionHelp.GenerateException(this, "ShowEvent", ex);
			}
		}

		/// <summary>
		/// Fills every display field from eventMessage; acknowledge selects the menu texts and
		/// enabled states and is stored for later OK clicks.
		/// </summary>
		private void ShowEvent(EventMessage eventMessage, bool acknowledge)
		{
			try
			{
				string title = string.Empty;
				string description = string.Empty;
				string consequences = string.Empty;
				string causes = string.Empty;
				string actions = string.Empty;

				Image img;

				// Only Error, Info and Warning set an icon; any other type leaves the previous
				// message's image in the picture box.
				switch(eventMessage.Type)
				{
					case EventType.Error:
						img  = _tpsRM.GetImage("tpu-error32.png");
						_messageType.Image = img;
						break;

					case EventType.Info:
						img = _tpsRM.GetImage("tpu-information32.png");
						_messageType.Image = img;
						break;

					case EventType.Warning:
						img = _tpsRM.GetImage("tpu-waringSign32.png");
						_messageType.Image = img;
						break;
				}
				// Reset to a single space so a message whose four sections are all empty does not
				// keep the previous message's text; the block below replaces it otherwise.
				_messageText.Text = " ";

				_messageNumber.Text = _tpsRM.GetString("STBEVT_TXT_MSGTITLE") + " " + eventMessage.Id;
				// checkText turns null fields into empty strings, so the Trim and Length calls
				// below can run on every section.
				checkText(eventMessage.Title,ref title);
				checkText(eventMessage.Description,ref description);
				checkText(eventMessage.Consequences, ref consequences);
				checkText(eventMessage.Causes, ref causes);
				checkText(eventMessage.Actions, ref actions);
				_messageTitle.Text=title;

				// Trimming makes whitespace-only sections count as empty, so their headings are
				// left out; a description of "  Motor hot " becomes "Motor hot".
				description=description.Trim();
				consequences=consequences.Trim();
				causes=causes.Trim();
				actions=actions.Trim();

				if (description.Length>0 || consequences.Length>0 || causes.Length>0 || actions.Length>0)
				{
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					// Each present section is a localized heading line, its body and a blank line;
					// actions comes last with no trailing blank line. With only description "A"
					// and actions "B" the body is heading, "A", blank line, heading, "B".
					if (description.Length>0)  sb.Append(String.Format("{0}\n{1}\n\n",_tpsRM.GetString("STBEVT_TXT_DESCRIPTION"),description));
					if (consequences.Length>0) sb.Append(String.Format("{0}\n{1}\n\n",_tpsRM.GetString("STBEVT_TXT_CONSEQUENCES"),consequences));
					if (causes.Length>0)       sb.Append(String.Format("{0}\n{1}\n\n",_tpsRM.GetString("STBEVT_TXT_CAUSES"),causes));
					if (actions.Length>0)      sb.Append(String.Format("{0}\n{1}",    _tpsRM.GetString("STBEVT_TXT_ACTION"),actions));
					_messageText.Text = sb.ToString(); 
				}

				// The invariant format gives a four-digit year, month, day and 24-hour time
				// regardless of the device culture.
				_messageDate.Text =eventMessage.Time.ToString("yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);

				// Cleared first; only acknowledge mode with a non-empty Id shows the Show Log text
				// again.
				_miShowLog.Text=string.Empty;
				if(acknowledge)
				{
					_miOk.Text		= _tpsRM.GetString("STBEVT_TXT_ACK");
					// An empty Id also blanks the date set just above. In this mode Prev and Next
					// are blanked and disabled, whatever NextButton and PrevButton set before.
					if (eventMessage.Id != string.Empty)
					{
						_miShowLog.Text = _tpsRM.GetString("STBEVT_TXT_SHOWLOG");	
					}
					else
					{
						_miShowLog.Text	= String.Empty;	
						_messageDate.Text = string.Empty;
					}
					_miPrev.Text= string.Empty;
					_miNext.Text= string.Empty;
					_miPrev.Enabled  = false;
					_miNext.Enabled = false;
				}
				else
				{
					// Browsing mode restores the Prev and Next texts but leaves their Enabled
					// state to the NextButton and PrevButton setters.
					_miOk.Text		= _tpsRM.GetString("COMMON_TXT_OK");
					// _miPrev gets the PREV text and _miNext the NEXT text; the same pairing is
					// used in InitializeComponent.
					_miPrev.Text	= _tpsRM.GetString("STBEVT_TXT_PREV");
					_miNext.Text	= _tpsRM.GetString("STBEVT_TXT_NEXT");
					_miShowLog.Text	= string.Empty;
				}
				// Show Log can only be clicked in acknowledge mode.
				_miShowLog.Enabled= acknowledge;
			
				IsAcknowledgeDialog = acknowledge;
				Invalidate();
			}
			catch (GeneralException ge)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "ShowEvent", ge);
			}
			catch( Exception ex)
			{
				Dcl.ExceptionHelp.GenerateException(this, "ShowEvent", ex);
			}
		}

		#endregion Internal Methods

		#region Private Methods
		/// <summary>
		/// Copies evtMsg into msg, substituting an empty string for null.
		/// </summary>
		private void checkText(string evtMsg, ref string msg)
		{
			try
			{
				if (evtMsg == null )
				{
					msg = String.Empty;
				}
				else
				{
					msg = evtMsg;
				}
			}
			catch( Exception e )
			{
				Dcl.ExceptionHelp.GenerateException(this, "checkText", e );
			}
		}

		#endregion	Private Methods

		#region constructor, destructor, initalize

		/// <summary>
		/// ABBinit must follow InitializeComponent because it names the text box created there; the
		/// title joins two localized strings with " - ".
		/// </summary>
		public TpsCtrlEventMessage() : base()
		{
            this.InitializeComponent();
            this.Text = _tpsRM.GetString("VIEWEVT_TXT_TAF_ABBMENU") + " - " + _tpsRM.GetString("STBEVT_TXT_MSGTITLE");
			this.ABBinit();
			this.Name = "EventMes";
		}
		/// <summary>
		/// Calls base Dispose only when the form is not already disposed, so a second Dispose does
		/// nothing.
		/// </summary>
		protected  override void Dispose( bool disposing )
		{
			if (! this.IsDisposed)
			{
				base.Dispose(disposing);
			}
		}

		#region Class Initialize Code
		/// <summary>
		/// Creates the labels, text box, icon and menu with placeholder texts that ShowEvent
		/// replaces. The menu order is Show Log, Prev, Next and OK, with OK docked right. Prev and
		/// Next start disabled, and OK shows an acknowledge text until ShowEvent sets the mode.
		/// </summary>
		private void InitializeComponent()
		{
            this._messageNumber = new System.Windows.Forms.Label();
            this._messageTitle = new System.Windows.Forms.Label();
            this._messageDate = new System.Windows.Forms.Label();
            this._messageText = new DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox();
            this.Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
            this._miShowLog = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
            this._miOk = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
            this._miPrev = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
            this._miNext = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
            this._messageType = new System.Windows.Forms.PictureBox();

            this._messageNumber.Location = new System.Drawing.Point(16, 8);
            this._messageNumber.Size = new System.Drawing.Size(304, 25);
            this._messageNumber.Text = "Event message - xxyyyy";
            this._messageNumber.Font = TpsFont.Font14;

            //label message title
            this._messageTitle.Location = new System.Drawing.Point(16, 67);
            this._messageTitle.Size = new System.Drawing.Size(608, 25);
            this._messageTitle.Text = "012345678901234567890123456789012345678901234567890123456";
            this._messageTitle.Font = TpsFont.Font14;

			//label message date
            this._messageDate.Location = new System.Drawing.Point(329, 8);
            this._messageDate.Size = new System.Drawing.Size(295, 25);
            this._messageDate.Text = "Area where the message date is presented.";
            this._messageDate.TextAlign = ContentAlignment.TopRight;
            this._messageDate.Font = TpsFont.Font14;

            //text box message text
            this._messageText.Location = new System.Drawing.Point(16, 104);
            this._messageText.Multiline = true;
            this._messageText.Enabled = true;
            this._messageText.WordWrap = true;
            this._messageText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this._messageText.Size = new System.Drawing.Size(608, 210);
            this._messageText.Text = "This is the area where the message text will be presented.";
            this._messageText.Font = TpsFont.Font12;
            this._messageText.BackColor = Color.White;

            // commandBar
 			// add menu item to mainMenu//
            this.Menu = new MainMenu();
            //menuitems// 
            this.Menu.MenuItems.Add(this._miShowLog);
            this.Menu.MenuItems.Add(this._miPrev);
            this.Menu.MenuItems.Add(this._miNext);
            this.Menu.MenuItems.Add(this._miOk);

            // barImItemShowLog
            this._miShowLog.Text="Show Log";
			this._miShowLog.Click += new System.EventHandler(this._miShowLog_Click);

            // barImItemPrev
            this._miPrev.Enabled=false;
            this._miPrev.Text = _tpsRM.GetString("STBEVT_TXT_PREV");
            this._miPrev.Click	+= new System.EventHandler(this.cmdBarIItemPrev_Click); 

            //barImItemNext
            this._miNext.Enabled = false;
            this._miNext.Text = _tpsRM.GetString("STBEVT_TXT_NEXT");
			this._miNext.Click	+= new System.EventHandler(this._miNext_Click);
            //barImItemOk
            this._miOk.Text = "Acknowledge";
            this._miOk.DockToRight=true;
 			this._miOk.Click	+= new System.EventHandler(this._miOk_Click);
            
            //
            //MessageType
            //
            this._messageType.Location = new System.Drawing.Point(16, 35);
            this._messageType.Size = new System.Drawing.Size(32, 32);

			//
			//EventMes having the controls
			//
            this.BackColor = Color.White;
            MainPanel.Controls.Add(this._messageType);
            MainPanel.Controls.Add(this._messageText);
            MainPanel.Controls.Add(this._messageTitle);
            MainPanel.Controls.Add(this._messageDate);            
            MainPanel.Controls.Add(this._messageNumber);
		}
		#endregion Class Initialize Code

		#region DRAVEVIO specific initialize

		private void ABBinit()
		{
			_messageText.Name 	= "EventMesTB";
		}
		#endregion DRAVEVIO specific initialize

		#endregion constructor, destructor, initalize

		#region Eventhandlers

		/// <summary>
		/// One menu item serves both modes; IsAcknowledgeDialog from the last ShowEvent decides
		/// between Clicked_Acknowledge and Clicked_OK.
		/// </summary>
		private void _miOk_Click(object sender, System.EventArgs e)
		{
			try
			{
				if  (IsAcknowledgeDialog) 
				{
					SendClicked_Acknowledge(e);
				}
				else
				{
					SendClicked_OK(e);
				}
			}
			catch( Exception ex)
			{
				Dcl.ExceptionHelp.HandleException(this, "_miOk_Click", ex);
			}
		}

		/// <summary>
		/// Forwards the Prev click as Clicked_ShowPrevLog; the dialog changes none of its own
		/// fields here.
		/// </summary>
		private void cmdBarIItemPrev_Click(object sender, System.EventArgs e)
		{
			try
			{
				SendClicked_ShowPrevLog(e);
			}
			catch( Exception ex)
			{
				Dcl.ExceptionHelp.HandleException(this, "cmdBarIItemPrev_Click", ex);
			}
		}


		private void _miNext_Click(object sender, System.EventArgs e)
		{
			try
			{
				SendClicked_ShowNextLog(e);
			}
			catch( Exception ex)
			{
				Dcl.ExceptionHelp.HandleException(this, "_miNext_Click", ex);
			}
		}


		/// <summary>
		/// Forwards the Show Log click as Clicked_ShowEventLog; the item is enabled only in
		/// acknowledge mode.
		/// </summary>
		private void _miShowLog_Click(object sender, System.EventArgs e)
		{
			try
			{
				SendClicked_ShowEventLog(e);
			}
			catch( Exception ex)
			{
				Dcl.ExceptionHelp.HandleException(this, "_miShowLog_Click", ex);
			}
		}
		#endregion   Eventhandlers
	}
}
