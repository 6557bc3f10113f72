/*
 * Asks the local user to grant or deny a request from another party, named by the alias, location
 * and application passed to the constructor. The answer is reported through ManualModeRequest.
 * Grant switches the dialog to a granted state that hides Grant and Deny and shows a single Take
 * button; Deny and Take both report Deny. The event is declared as EventHandler, so subscribers
 * receive ManualModeRequestArgs as EventArgs and must cast it to read Answer. A one-pixel black
 * border is painted around the client area.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Dcl;


namespace DRAVEVIO.Robotics.Tps.Controls
{
      #region 'ManualModeRequest'
	   
    internal class TpsCtrlMasterShip : DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMasterDialog, DRAVEVIO.Robotics.Taf.Base.ITacDialog
	{
        /// <summary>
        /// Deny is 0 and Grant is 1.
        /// </summary>
        public enum ManualModeRequestAnswer
        {
            Deny		= 0,
            Grant		= 1
        }

        public class ManualModeRequestArgs : System.EventArgs 
        {
            ManualModeRequestAnswer _answer;
            public ManualModeRequestArgs(ManualModeRequestAnswer answer)
            {
                _answer = answer;
            }
            public ManualModeRequestAnswer Answer
            {
                get
                {
                    return _answer;
                }
            }
        }

        private EventHandler manualModeRequest;		
		public event EventHandler ManualModeRequest
		{
			add		{ manualModeRequest += value; }
			remove	{ manualModeRequest -= value; }
		}

	    protected virtual void OnManualModeRequest(ManualModeRequestArgs e)
		{
			try
			{
				if( manualModeRequest != null ) manualModeRequest( this, e );
			}
			catch( Exception ex )
			{
				Dcl.ExceptionHelp.HandleException(this, "OnManualModeRequest", ex);
			}
		}

        /// <summary>
        /// Builds no controls, resource manager or pen; only the three-argument constructor sets
        /// these up.
        /// </summary>
        public TpsCtrlMasterShip() : base()
		{
		}

        public TpsCtrlMasterShip(string UserAlias, string Location, string Appl) 
            : base()
        {
            try
            {
                _userAlias = UserAlias;
                _location = Location;
                _appl = Appl;

                _blackPen = new Pen(Color.Black);

                _tpsRM = new TpsResourceManager();

                // The three strings and _tpsRM are assigned first because InitializeComponent
                // formats the request text from them.
                InitializeComponent();

                _messageIcon.Image = _tpsRM.GetImage("tpu-waringSign32.png");
                this.Text = _tpsRM.GetString("STBINFO_TXT_MASTERSHIPTITLE");
            }
            catch (GeneralException ge)
            {
                Dcl.ExceptionHelp.ReThrowException(this, "TpsCtrlMasterShip", ge);
            }
            catch (System.Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "TpsCtrlMasterShip", ex);
            }
        }

		/// <summary>
		/// _blackPen is disposed only on explicit disposal, and only exists when the three-argument
		/// constructor was used.
		/// </summary>
		protected override void  Dispose(bool disposing)
		{
            if( disposing && _blackPen != null ) _blackPen.Dispose();
            base.Dispose(disposing);
        }

        #region component designer generated code

        private void InitializeComponent()
        {
          this._messageIcon = new System.Windows.Forms.PictureBox();
          this._lbText = new System.Windows.Forms.Label();
          this._btn_Grant = new System.Windows.Forms.Button();
          this._btn_Deny = new System.Windows.Forms.Button();
          this._btn_Take = new System.Windows.Forms.Button();

          _messageIcon.Location = new System.Drawing.Point(10, 10);
          _messageIcon.Size = new Size(50, 50);

          _lbText.Location = new System.Drawing.Point(88, 10);
          _lbText.Size = new Size(376, 210);
          _lbText.Font = TpsFont.Font14;
          _lbText.Text = String.Format(_tpsRM.GetString("STBINFO_TXT_MASTERSHIPREQUEST"), _userAlias, _location, _appl);


		  _btn_Grant.Location = new System.Drawing.Point(50, 248);
		  _btn_Grant.Size = new Size(120, 45);
		  _btn_Grant.Text = _tpsRM.GetString("STBINFO_TXT_MASTERSHIPGRANT_CMD");
          _btn_Grant.Click+=new EventHandler(_btn_Grant_Click);
		  _btn_Grant.Font = TpsFont.Font14;

		  _btn_Deny.Location = new System.Drawing.Point(280, 248);
		  _btn_Deny.Size = new Size(120, 45);
		  _btn_Deny.Text = _tpsRM.GetString("STBINFO_TXT_MASTERSHIPDENY_CMD");
		  _btn_Deny.Click+=new EventHandler(_btn_Deny_Click);
		  _btn_Deny.Font = TpsFont.Font14;

		  _btn_Take.Location = new System.Drawing.Point(116, 248);
		  _btn_Take.Size = new Size(240, 45);
		  _btn_Take.Text = _tpsRM.GetString("STBINFO_TXT_MASTERSHIPTAKE_CMD");
		  _btn_Take.Click+=new EventHandler(_btn_Take_Click);
		  _btn_Take.Visible = false;
		  _btn_Take.Font = TpsFont.Font14;
           
		  MainPanel.Controls.Add(_messageIcon );
          MainPanel.Controls.Add(_lbText);
		  MainPanel.Controls.Add(_btn_Grant);
		  MainPanel.Controls.Add(_btn_Deny);
		  MainPanel.Controls.Add(_btn_Take);
          FormAppearance = true;
          this.Size = new System.Drawing.Size(472, 333);
        }
        #endregion
		
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				base.OnPaint(e);

				Rectangle rect = this.ClientRectangle;
					
				// DrawRectangle covers width plus one by height plus one pixels, so shrinking by
				// one keeps the outline inside the client area; a client area 400 wide gives a
				// rectangle whose right edge is at x = 399.
				rect.Height -=1;
				rect.Width -=1;
				
				e.Graphics.DrawRectangle(_blackPen, rect);
			}
		    catch (Exception ex)
		    {
				Dcl.ExceptionHelp.HandleException(this, "OnPaint", ex);
		    }
		}

		#region private data
		private TpsResourceManager _tpsRM;
        private System.Windows.Forms.PictureBox _messageIcon;
        private System.Windows.Forms.Label _lbText;
        private System.Windows.Forms.Button _btn_Grant;
        private System.Windows.Forms.Button _btn_Deny;
        private System.Windows.Forms.Button _btn_Take;
        private string _userAlias;
        private string _location;
        private string _appl;
        private Pen _blackPen;

		#endregion
		
		#region Button Eventhandlers	

		private void _btn_Grant_Click(object sender, System.EventArgs e)
		{
            try
            {
			    // Take replaces Grant and Deny in the same row, and the text and title switch to
			    // the granted wording before subscribers are told.
			    _btn_Take.Visible=true;
			    _btn_Grant.Visible=false;
			    _btn_Deny.Visible=false;

			    _lbText.Text = String.Format(_tpsRM.GetString("STBINFO_TXT_MASTERSHIPGRANTED"), _userAlias, _location, _appl);
                Text = _tpsRM.GetString("STBINFO_TXT_MASTERSHIPGRANTEDTITLE");
                OnManualModeRequest(new ManualModeRequestArgs(ManualModeRequestAnswer.Grant));
            }
      	    catch (GeneralException ge)
            {
                Dcl.ExceptionHelp.HandleException(this, "_btn_Grant_Click", ge);
            }
    		catch( Exception ex)
    		{
    			Dcl.ExceptionHelp.HandleException(this, "_btn_Grant_Click", ex);
    		}
		}

		private void _btn_Deny_Click(object sender, System.EventArgs e)
		{
            try
            {
                OnManualModeRequest(new ManualModeRequestArgs(ManualModeRequestAnswer.Deny));
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "_btn_Deny_Click", ex);
            }
		}

		private void _btn_Take_Click(object sender, System.EventArgs e)
		{
            try
            {
                // Take reports Deny, the same answer as the Deny button.
                OnManualModeRequest(new ManualModeRequestArgs(ManualModeRequestAnswer.Deny));
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "_btn_Take_Click", ex);
            }
		}
		#endregion Button Eventhandlers	

        void DRAVEVIO.Robotics.Taf.Base.ITacDialog.OpenDialog()
        {
        }
        /// <summary>
        /// The ITacDialog members do nothing; CloseDialog always returns a null result object.
        /// </summary>
        void DRAVEVIO.Robotics.Taf.Base.ITacDialog.CloseDialog(out object dialogResultObject)
        {
            dialogResultObject = null;
        }
    }
    #endregion 'ManualModeRequest'
}
