/*
 * Turns controller events into modal dialogs on a status-bar control: operating-mode changes,
 * another client's mastership requests, energy-state changes and I/O-system changes. The
 * controller handlers pass UI work through Invoke to the Show/Close dialog methods. Those methods
 * keep each open dialog in a field, open and close it through the ITafSite dialog site, and raise
 * RefreshData with a StatusRefreshArgs for the new info-bar state. Mastership of UAS and Motion is
 * requested in Automatic and ManualReduced modes. It is released on Undefined mode, when another
 * client is granted it, and in Dispose. The constructor must set up the I/O system before it
 * subscribes, because the subscription goes through _dclIO.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Dcl.IOSystem;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Summary description for InfoBarBase.
	/// </summary>
	internal class InfoBarBase : TpsControl
	{
        /// <summary>
        /// Guards the RefreshData delegate when handlers are added or removed and while it is
        /// raised, so a subscription change cannot interleave with a raise.
        /// </summary>
        private object _eLock = new object();

        /// <summary>
        /// Looks up localized message-box texts by key for the acknowledge-failure paths.
        /// </summary>
        private TpsResourceManager _tpsRM;

        /// <summary>
        /// Created by InitIOSystem at the start of the constructor. It carries the I/O-change
        /// subscription and the mode-key read and write. Dispose disposes it and sets it to null.
        /// </summary>
        private IOSystem _dclIO;
        /// <summary>
        /// Set to the first signal named VP_MODEKEY that InitIOSystem finds. It stays null when
        /// none is returned, and then Reset_MODEKEY does nothing.
        /// </summary>
        private IODataInfo _ios_VP_MODEKEY;

        #region Private fields

        /// <summary>
        /// DisplayDialogBox swallows the first I/O-system notification: it clears this flag and
        /// returns without showing anything.
        /// </summary>
        private bool bFirstTimeIOModDialogBox = true;
        /// <summary>
        /// True while the new-I/O-device message box is showing, so further notifications show no
        /// second box until View_Ack clears it.
        /// </summary>
        private bool bIOModDialogBox = false;

		/// <summary>
		/// Arguments of the mastership request now shown. OnMastershipRequest reads its UserID and
		/// Privileges, and CloseMastershipDlg sets it back to null.
		/// </summary>
		private MastershipPrivilegesArgs _privileges = null;
		/// <summary>
		/// One field is shared by the pausing, paused and resuming dialogs, so any of the three
		/// Close methods closes whichever energy dialog is stored here.
		/// </summary>
		private TpsCtrlEnergyState _tpsCtrlEnergyState = null;
		/// <summary>
		/// Non-null while a mode-change dialog is open. ShowOpModeChange forwards a request only
		/// while this is null.
		/// </summary>
		private TpsCtrlOpModeChange _tpsCtrlOPModeChange = null;
		private TpsCtrlMasterShip _tpsCtrlMasterShip = null;
		/// <summary>
		/// Refilled from GetContainerContext before each open and close call, then passed by ref to
		/// the dialog site.
		/// </summary>
		private TacContainerContext _tacContainerContxt;
		private ITafSite _iTafSite;
		private Controller _dclController = null;
		/// <summary>
		/// Last state reported through OnRefreshData or set by ShowStatusInfo. It starts as
		/// Welcome.
		/// </summary>
		private InfoBarState currentOPState = InfoBarState.Welcome;
		/// <summary>
		/// Passed to GetContainerContext to find the container in which every dialog opens.
		/// </summary>
		private object _parent;
        #endregion Private Fields

        #region Public events

        /// <summary>
        /// Backing delegate for RefreshData. It is read and written only under _eLock.
        /// </summary>
        private event EventHandler _refreshDataInt = null;
		public event EventHandler RefreshData 
		{
			add 
			{
				lock(_eLock)
				{
					_refreshDataInt += value;
				}
			}
			remove 
			{
				lock(_eLock)
				{
					_refreshDataInt -= value;
				}
			}
		}

		/// <summary>
		/// Records the new state first, then raises RefreshData under the lock. A handler exception
		/// is caught here and handed to HandleException, so it does not reach the Show or Close
		/// method that triggered the refresh.
		/// </summary>
		protected virtual void OnRefreshData(StatusRefreshArgs e) 
		{
			try 
			{
				currentOPState = e.State;
				lock (_eLock)
				{
					if (_refreshDataInt != null)
						_refreshDataInt(this, e);
				}
			}
			catch (Exception ex) 
			{
				ExceptionHelp.HandleException(this, "OnRefreshData", ex);
			}
		}

		#endregion Public events
		
		#region Public methods

		/// <summary>
		/// Only records the Info state. No RefreshData event is raised and no dialog opens.
		/// </summary>
		public void ShowStatusInfo()
		{
			try 
			{
				currentOPState = InfoBarState.Info;
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "ShowStatusInfo", e);				
			}
		}

		/// <summary>
		/// Lets a caller replay an AutoChange or ManualFullSpeedChange event through the same path
		/// as the controller event. If a mode dialog is already open, the call does nothing. A null
		/// argument or any other mode raises an argument exception, which the general catch passes
		/// to GenerateException.
		/// </summary>
		internal void ShowOpModeChange(OperatingModeTypeArgs opModeArgs)
		{
			try 
			{
				if (opModeArgs == null)
				{
					throw new System.ArgumentNullException(" opModeArgs is null! ");	
				}

				// For example, AutoChange with no dialog open goes to OnOpModeChange. That opens a
				// mode dialog, or acknowledges at once when the controller uses soft safety.
				if ((opModeArgs.OperatingMode == OperatingModeType.AutoChange) ||
					(opModeArgs.OperatingMode == OperatingModeType.ManualFullSpeedChange))
				{
					if (_tpsCtrlOPModeChange == null)
					{
						OnOpModeChange(this, opModeArgs); 
						return;
					}
				}
				else
				{
					throw new System.ArgumentException(" opModeArgs.OperatingMode is not of type AutoChange or ManualFullSpeedChange! ");
				}
			}
			catch (GeneralException appEx)
			{
				ExceptionHelp.ReThrowException(this, "ShowOpModeChange", appEx);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "ShowOpModeChange", e);				
			}
		}
		#endregion Public methods
		
		#region Constructor and Destructor

		/// <summary>
		/// Order matters: InitIOSystem runs first so _dclIO exists before the I/O subscription
		/// further down.
		/// </summary>
		public InfoBarBase(object parent, ITafSite tafSite, Controller dclController)
		{
            try
            {
                InitIOSystem();
                // check if we are running TPxx, TPxx creates the control automacally
                // so adding the sizing to TPU before calling this function leads to a flicker.
                // The call is now made on demand, from the reflection mechanism
                if (System.Environment.OSVersion.Platform != PlatformID.WinCE)
                {
                    // Outside Windows CE, the public CreateControl method is found by name and
                    // invoked with no arguments, so the control is created here instead of on
                    // demand.
                    MethodInfo mi = this.GetType().GetMethod("CreateControl");
                    if (mi != null)
                        mi.Invoke(this, null);
                }

                // localized strings from the resource
                _tpsRM = new TpsResourceManager();

                _parent = parent;
                _iTafSite = tafSite;
                _dclController = dclController;

				// Controller events and the I/O subscription are attached only when the controller
				// state is not Active. CheckRMMPRequest then handles a mastership request that was
				// already pending before the handler was attached.
				if (_dclController.State != StateType.Active) 
				{
					_dclController.MasterShipOtherClient +=new MastershipPrivilegesHandler(OnMasterShipOtherClient);
					_dclController.OperatingModeChange += new OperatingModeChangeHandler(OnOpModeChange);
					_dclController.EnergyStateChange += new EnergyStateChangeHandler(OnEnergyStateChange);

					CheckRMMPRequest();

                    _dclIO.SubscribeIOSystem(new IOSystemHandler(OnIOSyetemChange));
				}

				// Startup requests mastership in the same two modes for which OnOpModeChange
				// requests it later.
				OperatingModeType opMode = _dclController.OperatingMode;
				if (opMode == OperatingModeType.ManualReduced || opMode == OperatingModeType.Automatic) 
				{
					RequestMaster();
				}

				// 640x390 is the same minimum size that _getTabControl looks for among the
				// ancestors.
				Size = new System.Drawing.Size(640, 390);
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.ReThrowException(this, "InfoBarBase", appEx);				
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "InfoBarBase", e);				
			}
		}

        /// <summary>
        /// Runs for each I/O-system event. The message itself is not read; it only triggers
        /// DisplayDialogBox on the control's thread through Invoke.
        /// </summary>
        private void OnIOSyetemChange(DRAVEVIO.Robotics.Dcl.Internal.EventServerMsg evtMsg)
        {
            try
            {
                EventHandler functionCall = new EventHandler(DisplayDialogBox);
                object[] parameters = new object[] { null, null };
                Invoke(functionCall, parameters);
            }
            catch (GeneralException appEx)
            {
                ExceptionHelp.ReThrowException(this, "OnIOSyetemChange", appEx);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "OnIOSyetemChange", e);
            }
        }

        /// <summary>
        /// Trace: the first event only clears bFirstTimeIOModDialogBox. The second shows the box
        /// and sets bIOModDialogBox. Any event while the box is up returns early. After OK,
        /// View_Ack clears the flag, so the next event shows the box again.
        /// </summary>
        private void DisplayDialogBox(object sender, EventArgs e)
        {
            if (true == bFirstTimeIOModDialogBox)
            {
                bFirstTimeIOModDialogBox = false;
                return;
            }

            if (true == bIOModDialogBox)
                return;

            // View_Ack is the acknowledge callback. It is what re-enables the box for later I/O
            // events.
            GTPUMessageBox.Show(null, new MessageBoxEventHandler(this.View_Ack),
                                   "New I/O deivce(s) detected on EtherNetIP Network that must be configured to work properly with the controller system.",
                                   "New I/O deivce", MessageBoxIcon.Information, MessageBoxButtons.OK);
            bIOModDialogBox = true;
        }

        /// <summary>
        /// Clears the showing flag when the user acknowledges the new-I/O-device box.
        /// </summary>
        private void View_Ack(object sender, MessageBoxEventArgs e)
        {
            try
            {
                bIOModDialogBox = false;
            }
            catch (Exception error)
            {
                ExceptionHelp.HandleException(this, "View_Ack", error);
            }
        }
		
		/// <summary>
		/// The IsDisposed check makes a repeated Dispose skip the release steps, while base.Dispose
		/// still runs each time. The order is: dispose the dialogs, then the I/O system, then
		/// detach the controller handlers and force-release mastership.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			try 
			{
				if( !base.IsDisposed ) 
				{
					// Release the managed resources you added in this derived class here.
					if ( disposing ) 
					{

						if(_tpsCtrlMasterShip != null)
						{
							_tpsCtrlMasterShip.Dispose();
							_tpsCtrlMasterShip = null;
						}
						if (_tpsCtrlEnergyState != null)
						{
							_tpsCtrlEnergyState.Dispose();
							_tpsCtrlEnergyState = null;
						}
						if (_tpsCtrlOPModeChange != null)
						{
							_tpsCtrlOPModeChange.Dispose();
							_tpsCtrlOPModeChange = null;
						}

                        if (_dclIO != null)
                        {
                            _dclIO.Dispose();
                        }
                        _dclIO = null;

						// The field is set to null before unsubscribing, so handlers that test
						// _dclController for null skip their controller calls from then on. The
						// local copy is still used for the cleanup below.
						if (_dclController != null) 
						{
							Controller dcl = _dclController;
							_dclController = null;

							dcl.EnergyStateChange -= new EnergyStateChangeHandler(OnEnergyStateChange);
							dcl.MasterShipOtherClient -=new MastershipPrivilegesHandler(OnMasterShipOtherClient);
							dcl.OperatingModeChange -= new OperatingModeChangeHandler(OnOpModeChange);

							// Forced release of UAS and Motion goes through the local reference,
							// because the field is already null and RequestMaster or ReleaseMaster
							// called with the field would do nothing.
							ReleaseMaster(dcl, true);
						}
					}
				}
				base.Dispose( disposing );
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.ReThrowException(this, "Dispose", appEx);				
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "Dispose", e);				
			}
		}

		#endregion Constructor and Destructor
		
		#region Private Properties and methods

		/// <summary>
		/// Requests UAS first, then Motion. It does nothing once _dclController is null, for
		/// example after Dispose.
		/// </summary>
		private void RequestMaster()
		{
			try 
			{
                if (_dclController != null)
				{
                    _dclController.RequestMaster(MastershipResource.UAS);
                    _dclController.RequestMaster(MastershipResource.Motion);
				}
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.ReThrowException(this, "RequestMaster", appEx);				
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "RequestMaster", e);				
			}
		}

        /// <summary>
        /// Takes the controller as a parameter so Dispose can pass its local copy after the field
        /// has been cleared. The same forced flag applies to both resources.
        /// </summary>
        private void ReleaseMaster(Controller c, bool forced)
		{
			try 
			{
				if (c != null) 
				{
                    c.ReleaseMaster(MastershipResource.UAS, forced);
                    c.ReleaseMaster(MastershipResource.Motion, forced);
				}
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.ReThrowException(this, "ReleaseMaster", appEx);				
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "ReleaseMaster", e);				
			}
		}

		/// <summary>
		/// Acts only while the status bar is active and a controller is present. In Automatic or
		/// ManualReduced mode, a request opens the grant/deny dialog, and a non-request retakes
		/// mastership and closes that dialog. In any other mode, any mastership dialog is closed
		/// and a request is denied at once.
		/// </summary>
		private void OnMasterShipOtherClient(object sender, MastershipPrivilegesArgs e)
		{
			try
			{
				if (TpsCtrlStatusBar.Active)
				{
					if (_dclController != null)
					{
						// master is with the PC
						OperatingModeType currMode = _dclController.OperatingMode;
						if (currMode == OperatingModeType.Automatic || currMode == OperatingModeType.ManualReduced) 
						{
							// RequestType true is a new request from another client. False is
							// handled as mastership being reclaimed.
							if (e.RequestType)
							{
								// open dialog
								EventHandler functionCall = new EventHandler(ShowMastershipDlg);
								object[] parameters = new object[]{null, e};
								Invoke(functionCall, parameters);

							}
							else
							{
								// 'MASTERSHIP_RECLAIMED' event arrived while the PC still has master shiop 
								// 'request master' should return immediately as the PC has master ship
								RequestMaster();

								EventHandler functionCall = new EventHandler(CloseMastershipDlg);
								object[] parameters = new object[]{null, e};
								Invoke(functionCall, parameters);
							}

						}
						else	// master is NOT with the PC
						{
							// Close any MAnualMode Dialog box, logical dead humber
							EventHandler functionCall = new EventHandler(CloseMastershipDlg);
							object[] parameters = new object[]{null, e};
							Invoke(functionCall, parameters);

							// The denial uses the requesting client's UserID straight from the
							// event arguments, without showing a dialog.
							if (e.RequestType)
							{
								//deny rapid client, no matter what mode (auto or manual full)
								_dclController.DenyManualModePrivileges(e.UserID);
							}
						}
					}
				}
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.HandleException(this, "OnMasterShipOtherClient", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.HandleException(this, "OnMasterShipOtherClient", error);				
			}
		}

		/// <summary>
		/// Acts only while the status bar is active. AutoChange is acknowledged directly under soft
		/// safety; otherwise, like ManualFullSpeedChange, it replaces any open mode dialog with a
		/// new one. Automatic and ManualReduced close the dialog and request mastership. Undefined
		/// force-releases mastership, then closes the dialog. Any other mode is ignored.
		/// </summary>
		private void OnOpModeChange(object sender, OperatingModeTypeArgs e)
		{
			try
			{
				if (TpsCtrlStatusBar.Active)
				{
					switch(e.OperatingMode)
					{								
						case OperatingModeType.AutoChange:
							// IsSoftSafety is read from the Controller type, not from
							// _dclController.
							if (Controller.IsSoftSafety)
							{
								AcknowledgeAutoChange();
							}
							else
							{
								EventHandler functionCall = new EventHandler(CloseAndShow);
								// The event arguments are passed on so ShowOPModeDlg can read the
								// mode, auto conditions and execution cycle.
								object[] parameters = new object[]{null, e};
								Invoke(functionCall, parameters);
							}

							break;
						case OperatingModeType.ManualFullSpeedChange:
							{
								EventHandler functionCall = new EventHandler(CloseAndShow);
								object[] parameters = new object[]{null, e};
								Invoke(functionCall, parameters);
            
							}
							break;

						case OperatingModeType.Automatic:
						{
							EventHandler functionCall = new EventHandler(CloseOPModeDlg);
							object[] parameters = new object[]{null, EventArgs.Empty};
							Invoke(functionCall, parameters);
							RequestMaster();
						}
							break;

						case OperatingModeType.Undefined:
						{
							// Mastership is force-released before the dialog closes, through the
							// field, so nothing is released if the controller is already null.
							ReleaseMaster(_dclController, true);				
							EventHandler functionCall = new EventHandler(CloseOPModeDlg);
							object[] parameters = new object[]{null, EventArgs.Empty};
							Invoke(functionCall, parameters);		
						}
							break;

						case OperatingModeType.ManualReduced:
						{
							EventHandler functionCall = new EventHandler(CloseOPModeDlg);
							object[] parameters = new object[]{null, EventArgs.Empty};
							Invoke(functionCall, parameters);
							RequestMaster();
						}
							break;
					}					
				}					
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.HandleException(this, "OnOpModeChange", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.HandleException(this, "OnOpModeChange", error);				
			}
		}

		/// <summary>
		/// Reached through Invoke from AcknowledgeAutoChange. It passes no callback, so dismissing
		/// the box triggers nothing further.
		/// </summary>
		private void AutoAckRejectMessageBox(object sender, EventArgs e)
		{
			GTPUMessageBox.Show(
				null, 
				null,
				_tpsRM.GetString("STBOPM_TXT_AUTOACK_REJECTED_KEYLESS"),
				_tpsRM.GetString("VIEWCAL_TXT_GTPUERROR"), //GTPU Error
				MessageBoxIcon.Hand, 
				MessageBoxButtons.OK
				);
		}

		/// <summary>
		/// Any exception from the direct acknowledge is caught without being inspected. The
		/// mode-key signal is reset, then the rejection box is shown on the control's thread.
		/// </summary>
		private void AcknowledgeAutoChange()
		{
			try 
			{
				_dclController.AcknowledgeAutoChange();
			}
			catch
			{
				Reset_MODEKEY();
				EventHandler functionCall = new EventHandler(AutoAckRejectMessageBox);
				object[] parameters = new object[]{null, null};
				Invoke(functionCall, parameters);				
			}
		}

		/// <summary>
		/// Writes 0 only when the signal reads 1: a read of 1 writes 0, and a read of 0 writes
		/// nothing. Every exception is swallowed, so a failed reset stays silent and does not stop
		/// the message box that follows.
		/// </summary>
		private void Reset_MODEKEY()
		{
			try
			{
				IOSignalState ioSigVal = new IOSignalState();

				if(_ios_VP_MODEKEY != null)
				{
					_dclIO.ReadSignal(_ios_VP_MODEKEY, out ioSigVal);
					if(ioSigVal.Value == 1)
					{
						_dclIO.WriteSignal(_ios_VP_MODEKEY, 0);
					}
				}

			}
			catch(GeneralException)
			{
			}
			catch(Exception)
			{
			}
		}

        /// <summary>
        /// Acts only while the status bar is active. Pausing opens the pausing dialog. OnPauseMode
        /// swaps it for the paused dialog. Resuming swaps that for the resuming dialog. Normal and
        /// ResumeTimedout close all three. Any other state is only traced, with the tick count.
        /// </summary>
        private void OnEnergyStateChange(object sender, EnergyStateArgs e)
        {
            try
            {
                if (TpsCtrlStatusBar.Active)
                {
                    switch (e.State)
                    {
                        case SystemEnergyState.Pausing:
                            Invoke(new EventHandler(ShowEnergySavingPausingDlg), new object[] { sender, e });
                            break;

                        case SystemEnergyState.OnPauseMode:
                            Invoke(new EventHandler(CloseEnergySavingPausingDlg), new object[] { sender, e });
                            Invoke(new EventHandler(ShowEnergySavingPausedDlg), new object[] { sender, e });
                            break;

                        case SystemEnergyState.Resuming:
                            Invoke(new EventHandler(CloseEnergySavingPausedDlg), new object[] { sender, e });
                            Invoke(new EventHandler(ShowEnergySavingResumingDlg), new object[] { sender, e });
                            break;

                        case SystemEnergyState.ResumeTimedout:
                        case SystemEnergyState.Normal:
                            // All three Close methods act on the shared _tpsCtrlEnergyState. The
                            // first call closes whichever energy dialog is open, and the later two
                            // find null and only raise a Welcome refresh.
                            Invoke(new EventHandler(CloseEnergySavingPausingDlg), new object[] { sender, e });
                            Invoke(new EventHandler(CloseEnergySavingPausedDlg), new object[] { sender, e });
                            Invoke(new EventHandler(CloseEnergySavingResumingDlg), new object[] { sender, e });
                            break;

                        default:
                            NetTrace.Write(String.Format("SystemEnergyState event - unexpected state: {0} [{1}]\n", e.State, Environment.TickCount));
                            break;
                    }
                }
            }
            catch (GeneralException appEx)
            {
                ExceptionHelp.HandleException(this, "OnEnergyStateChange", appEx);
            }
            catch (Exception error)
            {
                ExceptionHelp.HandleException(this, "OnEnergyStateChange", error);
            }
        }

		/// <summary>
		/// Scans the signals returned for the cast filter value and keeps the first one named
		/// VP_MODEKEY. If none matches, _ios_VP_MODEKEY stays null.
		/// </summary>
		private void InitIOSystem()
		{
			try
			{
				_dclIO = new IOSystem();
				IODataInfoCollection signals = _dclIO.GetSignals((IOFilterType)34);
				foreach (IODataInfo signal in signals)
				{
					if (signal.Name == "VP_MODEKEY")
					{
						_ios_VP_MODEKEY = signal;
						break;
					}
				}
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.ReThrowException(this, "InitIOSystem", appEx);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "InitIOSystem", e);
			}
		}

		/// <summary>
		/// Walks up the Parent chain to the first control at least 640 wide and 390 high. For
		/// example, a 320x200 parent inside a 640x480 container yields the container. Exceptions
		/// during the walk go to GenerateException.
		/// </summary>
		private System.Windows.Forms.Control _getTabControl()
		{
			System.Windows.Forms.Control tabControl = null;
			try 
			{
				// obtain the top level parent, must be at least 640*390
				tabControl = Parent;
				while (tabControl.Width < 640 || tabControl.Height < 390) 
				{
					tabControl = tabControl.Parent;
				} 
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "_getTabControl", e);
			}

			return tabControl;
		}
		#endregion Private methods zone

		#region OpMode methods zone

		/// <summary>
		/// The e argument must be OperatingModeTypeArgs. The dialog is built from its mode, auto
		/// conditions and execution cycle, wired for cancel and acknowledge, and opened in the
		/// parent's container. It then raises the ModeChange refresh.
		/// </summary>
		private void ShowOPModeDlg(object sender, EventArgs e)
		{
			try 
			{

				OperatingModeTypeArgs opModeArgs = e as OperatingModeTypeArgs;
				_tpsCtrlOPModeChange = new TpsCtrlOpModeChange(
					opModeArgs.OperatingMode,
					_iTafSite,
					opModeArgs.AutoConditions,
					opModeArgs.ExecutionCycle);
				_tpsCtrlOPModeChange.OpModeChangeCancelled += new EventHandler(OnOpModeChangeCancelled);
				// AutoChange connects the auto acknowledge handler. Every other mode, in practice
				// ManualFullSpeedChange, connects the full-speed handler.
				if (opModeArgs.OperatingMode == OperatingModeType.AutoChange) 
				{
					_tpsCtrlOPModeChange.OpModeChangeAcknowledged += new EventHandler(OnOpModeChangeAutoAcknowledged);
				} 
				else 
				{
					_tpsCtrlOPModeChange.OpModeChangeAcknowledged += new EventHandler(OnOpModeChangeFullAcknowledged);
				}

				// Now we will try to open the dialog box
				_iTafSite.GetContainerContext(_parent, out _tacContainerContxt);

				TacDialogStatus dlgRes;
				ITafTPDialogSite TPDialogSite = _iTafSite as ITafTPDialogSite;
				TPDialogSite.OpenDialog(ref _tacContainerContxt, _tpsCtrlOPModeChange, out dlgRes);
				
				OnRefreshData(StatusRefreshArgs.ModeChange);

			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.ReThrowException(this, "ShowOPModeDlg", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.GenerateException(this, "ShowOPModeDlg", error);				
			}
		}

		/// <summary>
		/// Closes and disposes the mode dialog if one is open. The Welcome refresh is raised even
		/// when no dialog was open.
		/// </summary>
		private void CloseOPModeDlg(object sender, EventArgs e)
		{
			try 
			{
				if (_tpsCtrlOPModeChange != null)
				{
					_iTafSite.GetContainerContext(_parent, out _tacContainerContxt);
					object res;
					ITafTPDialogSite TPDialogSite = _iTafSite as ITafTPDialogSite;
					TPDialogSite.CloseDialog(ref _tacContainerContxt, _tpsCtrlOPModeChange, out res);

					_tpsCtrlOPModeChange.Dispose();
					_tpsCtrlOPModeChange = null;
				}
				OnRefreshData(StatusRefreshArgs.Welcome);
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.ReThrowException(this, "CloseOPModeDlg", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.GenerateException(this, "CloseOPModeDlg", error);				
			}
		}
		
		/// <summary>
		/// Closing first frees the field before ShowOPModeDlg overwrites it. The close gets
		/// EventArgs.Empty because it does not read its arguments.
		/// </summary>
		private void CloseAndShow(object sender, EventArgs e)
		{
			try 
			{
				CloseOPModeDlg(sender, EventArgs.Empty);
				ShowOPModeDlg(sender, e);
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.ReThrowException(this, "CloseAndShow", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.GenerateException(this, "CloseAndShow", error);				
			}
		}

		/// <summary>
		/// After the dialog is closed and disposed, the controller is switched to ManualReduced.
		/// The switch also runs when no dialog was open.
		/// </summary>
		private void OnOpModeChangeCancelled(object sender, EventArgs e)
		{
			try 
			{
				// close current dialog box
				if (_tpsCtrlOPModeChange != null)
				{
					_iTafSite.GetContainerContext(_parent, out _tacContainerContxt);

					object dlgResult;

					ITafTPDialogSite TPDialogSite = _iTafSite as ITafTPDialogSite;
					TPDialogSite.CloseDialog(ref _tacContainerContxt, _tpsCtrlOPModeChange, out dlgResult);

					_tpsCtrlOPModeChange.Dispose();
					_tpsCtrlOPModeChange = null;
				}
				_dclController.SetOperationMode(OperatingModeType.ManualReduced);
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.HandleException(this, "OnOpModeChangeCancelled", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.HandleException(this, "OnOpModeChangeCancelled", error);				
			}
		}

		/// <summary>
		/// Closes the dialog, then acknowledges the auto change. If that fails, a new AutoChange
		/// dialog is opened with null conditions, an Unknown cycle and an error text. It is wired
		/// only to cancel, which leads back to ManualReduced.
		/// </summary>
		private void OnOpModeChangeAutoAcknowledged(object sender, EventArgs e)
		{
			try 
			{
				// close current dialog box
				if (_tpsCtrlOPModeChange != null)
				{
					_iTafSite.GetContainerContext(_parent, out _tacContainerContxt);

					object dlgResult;

					ITafTPDialogSite TPDialogSite = _iTafSite as ITafTPDialogSite;
					TPDialogSite.CloseDialog(ref _tacContainerContxt, _tpsCtrlOPModeChange, out dlgResult);

					_tpsCtrlOPModeChange.Dispose();
					_tpsCtrlOPModeChange = null;
				}
				try 
				{
					_dclController.AcknowledgeAutoChange();
				}
				catch(GeneralException appEx)
				{

					// The replacement dialog is created before the branch below. On the keyless
					// return path it is stored but never opened.
					_tpsCtrlOPModeChange = new TpsCtrlOpModeChange(
						OperatingModeType.AutoChange,
						_iTafSite,
						null,
                        ExecutionCycle.Unknown);

					// see if it is failed or rejected
					if (-1073445881 == appEx.HResult)
					{
						//Keyless
						// if the rejected is by the keyless switch,
						// we need to revert back to manul back and not show the dlgBox
						if ( IsKeyLessModeSwitchOptionUsed() )
						{
							GTPUMessageBox.Show(
								null, 
								null,
								_tpsRM.GetString("STBOPM_TXT_AUTOACK_REJECTED_KEYLESS"),
								_tpsRM.GetString("COMMON_TXT_WARNING"),
								MessageBoxIcon.Warning, 
								MessageBoxButtons.OK
								);

							_dclController.SetOperationMode(OperatingModeType.ManualReduced);
							return;

						} 
						else 
						{

							// Without the keyless option, the rejection is shown as the error text
							// of the reopened dialog.
							_tpsCtrlOPModeChange.ErrMsg = _tpsRM.GetString("STBOPM_TXT_AUTOACK_REJECTED");
						}

					} 
					else 
					{
						// Assume exception
						_tpsCtrlOPModeChange.ErrMsg = string.Format(
							"{0}\n\n{1}",
							_tpsRM.GetString("STBOPM_TXT_AUTOACK_FAILED"),
							appEx.Message);

						ExceptionHelp.TraceHandledSystemExceptions(this, "OnOpModeChangeAutoAcknowledged", appEx);
					}

		
					// Only cancel is wired, so this error dialog has no acknowledge path.
					_tpsCtrlOPModeChange.OpModeChangeCancelled += new EventHandler(OnOpModeChangeCancelled);

					// open a new opmode dialog box with errMsg
					TacDialogStatus dlgRes;

					ITafTPDialogSite TPDialogSite = _iTafSite as ITafTPDialogSite;
					// Reuses the container context stored in _tacContainerContxt by the last open
					// or close call.
					TPDialogSite.OpenDialog(ref _tacContainerContxt, _tpsCtrlOPModeChange, out dlgRes);

				}
				catch(Exception ex)
				{
					// this is assumed to be a real exception

					_tpsCtrlOPModeChange = new TpsCtrlOpModeChange(
						OperatingModeType.AutoChange,
						_iTafSite,
						null,
						ExecutionCycle.Unknown);

					_tpsCtrlOPModeChange.ErrMsg = string.Format(
						"{0}\n\n{1}",
						_tpsRM.GetString("STBOPM_TXT_AUTOACK_FAILED"),
						ex.Message);

					ExceptionHelp.TraceHandledSystemExceptions(this, "OnOpModeChangeAutoAcknowledged", ex);

		
					_tpsCtrlOPModeChange.OpModeChangeCancelled += new EventHandler(OnOpModeChangeCancelled);

					// open a new opmode dialog box with errMsg
					TacDialogStatus dlgRes;

					ITafTPDialogSite TPDialogSite = _iTafSite as ITafTPDialogSite;
					TPDialogSite.OpenDialog(ref _tacContainerContxt, _tpsCtrlOPModeChange, out dlgRes);


				}
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.HandleException(this, "OnOpModeChangeAutoAcknowledged", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.HandleException(this, "OnOpModeChangeAutoAcknowledged", error);				
			}


		}


		/// <summary>
		///  function that returns whether the system has keyless switching option or not
		/// </summary>
		private bool IsKeyLessModeSwitchOptionUsed()
		{
			// True when either keyless option name is present. False when the controller is null.
			bool res = false;

			if (_dclController != null)
			{
				res = _dclController.IsOptionPresent("KLMODESWITCH") ||
					 _dclController.IsOptionPresent("KLMODESWITCH2");
			}
			return res;

		}
		/// <summary>
		/// Same flow as the auto handler but for full speed, with the FULLACK texts and a
		/// ManualFullSpeedChange replacement dialog. A successful acknowledge also raises a Welcome
		/// refresh.
		/// </summary>
		private void OnOpModeChangeFullAcknowledged(object sender, EventArgs e)
		{
			try 
			{
				// close current dialog box
				if (_tpsCtrlOPModeChange != null)
				{
					_iTafSite.GetContainerContext(_parent, out _tacContainerContxt);
					object dlgResult;
					ITafTPDialogSite TPDialogSite = _iTafSite as ITafTPDialogSite;
					TPDialogSite.CloseDialog(ref _tacContainerContxt, _tpsCtrlOPModeChange, out dlgResult);
					_tpsCtrlOPModeChange.Dispose();
					_tpsCtrlOPModeChange = null;
				}
				try 
				{
					_dclController.AcknowledgeManualFullSpeedChange();
					OnRefreshData(StatusRefreshArgs.Welcome);
				}
				catch(GeneralException appEx)
				{

					_tpsCtrlOPModeChange = new TpsCtrlOpModeChange(
						OperatingModeType.ManualFullSpeedChange,
						_iTafSite,
						null,
                        ExecutionCycle.Unknown);

					// see if it is failed or rejected
					if (-1073445881 == appEx.HResult)
					{
						if ( IsKeyLessModeSwitchOptionUsed() )
						{
							GTPUMessageBox.Show(
								null, 
								null,
								_tpsRM.GetString("STBOPM_TXT_FULLACK_REJECTED_KEYLESS"),
								_tpsRM.GetString("COMMON_TXT_WARNING"),
								MessageBoxIcon.Warning, 
								MessageBoxButtons.OK
								);

							_dclController.SetOperationMode(OperatingModeType.ManualReduced);
							return;


						} 
						else 
						{

							_tpsCtrlOPModeChange.ErrMsg = _tpsRM.GetString("STBOPM_TXT_FULLACK_REJECTED");
						}

					} 
					else 
					{
						// Assume exception
						_tpsCtrlOPModeChange.ErrMsg = string.Format(
							"{0}\n\n{1}",
							_tpsRM.GetString("STBOPM_TXT_FULLACK_FAILED"),
							appEx.Message);

						ExceptionHelp.TraceHandledSystemExceptions(this, "OnOpModeChangeFullAcknowledged", appEx);
					}

		
					_tpsCtrlOPModeChange.OpModeChangeCancelled += new EventHandler(OnOpModeChangeCancelled);

					// open a new opmode dialog box with errMsg
					TacDialogStatus dlgRes;

					ITafTPDialogSite TPDialogSite = _iTafSite as ITafTPDialogSite;
					TPDialogSite.OpenDialog(ref _tacContainerContxt, _tpsCtrlOPModeChange, out dlgRes);

				}
				catch(Exception ex)
				{
					// this is assumed to be a real exception

					_tpsCtrlOPModeChange = new TpsCtrlOpModeChange(
						OperatingModeType.ManualFullSpeedChange,
						_iTafSite,
						null,
						ExecutionCycle.Unknown);

					_tpsCtrlOPModeChange.ErrMsg = string.Format(
						"{0}\n\n{1}",
						_tpsRM.GetString("STBOPM_TXT_FULLACK_FAILED"),
						ex.Message);

					ExceptionHelp.TraceHandledSystemExceptions(this, "OnOpModeChangeFullAcknowledged", ex);

		
					_tpsCtrlOPModeChange.OpModeChangeCancelled += new EventHandler(OnOpModeChangeCancelled);

					// open a new opmode dialog box with errMsg
					TacDialogStatus dlgRes;

					ITafTPDialogSite TPDialogSite = _iTafSite as ITafTPDialogSite;
					TPDialogSite.OpenDialog(ref _tacContainerContxt, _tpsCtrlOPModeChange, out dlgRes);

				}
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.HandleException(this, "OnOpModeChangeFullAcknowledged", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.HandleException(this, "OnOpModeChangeFullAcknowledged", error);				
			}
		}

		#endregion OpMode methods zone

		#region MastershipControl methods zone

		/// <summary>
		/// Sends the controller's pending request through the same handler as live events, with the
		/// returned object used directly as the event arguments. Exceptions are handled here, so
		/// the constructor continues.
		/// </summary>
		private void CheckRMMPRequest()
		{
			try 
			{
				if (_dclController != null) 
				{
					OnMasterShipOtherClient(this, _dclController.GetPendingRMMPRequest());
				}
			}
			catch(Exception e)
			{
				ExceptionHelp.HandleException(this, "CheckRMMPRequest", e);				
			}
		}

		/// <summary>
		/// The e argument must be MastershipPrivilegesArgs. Closing any earlier mastership dialog
		/// first also clears _privileges. The new arguments are then stored and the dialog is built
		/// from alias, location and application. It listens for the user's answer, opens, and
		/// raises MastershipRequested.
		/// </summary>
		private void ShowMastershipDlg(object sender, EventArgs e)
		{
			try 
			{
				// try to close it in case
				CloseMastershipDlg(sender, e);

				_privileges = e as MastershipPrivilegesArgs;

				_tpsCtrlMasterShip = new TpsCtrlMasterShip(_privileges.UserAlias, _privileges.Location, _privileges.Appl);

				_tpsCtrlMasterShip.ManualModeRequest += new EventHandler(OnMastershipRequest);

				_iTafSite.GetContainerContext(_parent, out _tacContainerContxt);
				TacDialogStatus dlgRes;
				
				ITafTPDialogSite TPDialogSite = _iTafSite as ITafTPDialogSite;
				TPDialogSite.OpenDialog(ref _tacContainerContxt, _tpsCtrlMasterShip, out dlgRes);
				
				OnRefreshData(StatusRefreshArgs.MastershipRequested);
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.HandleException(this, "ShowMastershipDlg", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.HandleException(this, "ShowMastershipDlg", error);				
			}
		}

		/// <summary>
		/// Unhooks ManualModeRequest before disposing and clears the stored privileges. The Welcome
		/// refresh is raised even when no dialog was open.
		/// </summary>
		private void CloseMastershipDlg(object sender, EventArgs e)
		{
			try 
			{
				if (_tpsCtrlMasterShip != null)
				{
					// we should close this dialog
					_iTafSite.GetContainerContext(_parent, out _tacContainerContxt);
					object dlgResult;
					ITafTPDialogSite TPDialogSite = _iTafSite as ITafTPDialogSite;
					TPDialogSite.CloseDialog(ref _tacContainerContxt, _tpsCtrlMasterShip, out dlgResult);

					// unRegister
					_tpsCtrlMasterShip.ManualModeRequest -= new EventHandler(OnMastershipRequest);
					_tpsCtrlMasterShip.Dispose();
					_tpsCtrlMasterShip = null;
					_privileges = null;
				}
				OnRefreshData(StatusRefreshArgs.Welcome);
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.HandleException(this, "CloseMastershipDlg", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.HandleException(this, "CloseMastershipDlg", error);				
			}
		}

		/// <summary>
		/// Deny retakes mastership, denies the stored user, closes the dialog and raises Welcome,
		/// in addition to the Welcome raised by the close itself. Grant force-releases mastership,
		/// grants the stored privileges and raises MastershipGranted, leaving the dialog open. Any
		/// other answer is ignored.
		/// </summary>
		private void OnMastershipRequest(object sender, EventArgs e)
		{
			try 
			{
				TpsCtrlMasterShip.ManualModeRequestArgs args = e as TpsCtrlMasterShip.ManualModeRequestArgs;
				if (args.Answer == TpsCtrlMasterShip.ManualModeRequestAnswer.Deny) 
				{
					RequestMaster();
					if (_privileges != null)
					{
						_dclController.DenyManualModePrivileges(_privileges.UserID);
					}
					CloseMastershipDlg(sender, e);
					OnRefreshData(StatusRefreshArgs.Welcome);
				} 
				else if (args.Answer == TpsCtrlMasterShip.ManualModeRequestAnswer.Grant) 
				{
					ReleaseMaster(_dclController, true);
					if (_privileges != null)
					{
						_dclController.GrantManualModePrivileges(_privileges.UserID, _privileges.Privileges);
					}
					OnRefreshData(StatusRefreshArgs.MastershipGranted);

				}
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.HandleException(this, "OnMastershipRequest", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.HandleException(this, "OnMastershipRequest", error);				
			}
		}
		#endregion MastershipControl methods zone

		#region EnergySaving methods zone

		/// <summary>
		/// Entry point for callers holding energy-state arguments. Arguments of any other type are
		/// ignored.
		/// </summary>
		internal void ShowEnergySaving(object sender, EventArgs e)
		{
			try 
			{
				EnergyStateArgs es = e as EnergyStateArgs;
				if (es != null) 
				{
					OnEnergyStateChange(sender, es);
				}
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.HandleException(this, "ShowEnergySaving", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.HandleException(this, "ShowEnergySaving", error);				
			}
		}

		/// <summary>
		/// The preceding Close call empties the shared energy field, whichever energy dialog it
		/// held, before a new dialog is created and shown with the Pausing message.
		/// </summary>
		internal void ShowEnergySavingPausingDlg(object sender, EventArgs e)
		{
			try 
			{
				CloseEnergySavingResumingDlg(sender,e);
				_tpsCtrlEnergyState = new TpsCtrlEnergyState(_dclController);

				_tpsCtrlEnergyState.ShowMessage("Pausing");
				_iTafSite.GetContainerContext(_parent, out _tacContainerContxt);
				TacDialogStatus dlgRes;
				ITafTPDialogSite TPDialogSite = _iTafSite as ITafTPDialogSite;
				TPDialogSite.OpenDialog(ref _tacContainerContxt, _tpsCtrlEnergyState, out dlgRes);
				OnRefreshData(StatusRefreshArgs.EnergySavingState);
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.HandleException(this, "ShowEnergySavingPausingDlg", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.HandleException(this, "ShowEnergySavingPausingDlg", error);				
			}
		}

		/// <summary>
		/// The same sequence as the pausing dialog, but with the Paused message. The Close call
		/// here also empties the shared field, whatever dialog it held.
		/// </summary>
		internal void ShowEnergySavingPausedDlg(object sender, EventArgs e)
		{
			try 
			{
				CloseEnergySavingPausedDlg(sender,e);
				_tpsCtrlEnergyState = new TpsCtrlEnergyState(_dclController);
				_tpsCtrlEnergyState.ShowMessage("Paused");
				_iTafSite.GetContainerContext(_parent, out _tacContainerContxt);
				TacDialogStatus dlgRes;
				ITafTPDialogSite TPDialogSite = _iTafSite as ITafTPDialogSite;
				TPDialogSite.OpenDialog(ref _tacContainerContxt, _tpsCtrlEnergyState, out dlgRes);
				OnRefreshData(StatusRefreshArgs.EnergySavingState);
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.HandleException(this, "ShowEnergySavingPausedDlg", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.HandleException(this, "ShowEnergySavingPausedDlg", error);				
			}
		}

		/// <summary>
		/// The same sequence again, with the Resuming message. Closing through the pausing method
		/// still closes the paused dialog, because the field is shared.
		/// </summary>
		internal void ShowEnergySavingResumingDlg(object sender, EventArgs e)
		{
			try 
			{
				CloseEnergySavingPausingDlg(sender,e);
				_tpsCtrlEnergyState = new TpsCtrlEnergyState(_dclController);
				_tpsCtrlEnergyState.ShowMessage("Resuming");
				_iTafSite.GetContainerContext(_parent, out _tacContainerContxt);
				TacDialogStatus dlgRes;
				ITafTPDialogSite TPDialogSite = _iTafSite as ITafTPDialogSite;
				TPDialogSite.OpenDialog(ref _tacContainerContxt, _tpsCtrlEnergyState, out dlgRes);
				OnRefreshData(StatusRefreshArgs.EnergySavingState);
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.HandleException(this, "ShowEnergySavingResumingDlg", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.HandleException(this, "ShowEnergySavingResumingDlg", error);				
			}
		}

		/// <summary>
		/// The three energy Close methods have identical bodies. Each closes and disposes the
		/// shared dialog if there is one, then raises Welcome.
		/// </summary>
		private void CloseEnergySavingPausingDlg(object sender, EventArgs e)
		{
			try 
			{
				if (_tpsCtrlEnergyState != null)
				{
					_iTafSite.GetContainerContext(_parent, out _tacContainerContxt);
					object res;
					ITafTPDialogSite TPDialogSite = _iTafSite as ITafTPDialogSite;
					TPDialogSite.CloseDialog(ref _tacContainerContxt, _tpsCtrlEnergyState, out res);
					_tpsCtrlEnergyState.Dispose();
					_tpsCtrlEnergyState = null;
				}
				OnRefreshData(StatusRefreshArgs.Welcome);
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.HandleException(this, "CloseEnergySavingPausingDlg", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.HandleException(this, "CloseEnergySavingPausingDlg", error);				
			}
		}

		private void CloseEnergySavingPausedDlg(object sender, EventArgs e)
		{
			try 
			{
				if (_tpsCtrlEnergyState != null)
				{
					_iTafSite.GetContainerContext(_parent, out _tacContainerContxt);
					object res;
					ITafTPDialogSite TPDialogSite = _iTafSite as ITafTPDialogSite;
					TPDialogSite.CloseDialog(ref _tacContainerContxt, _tpsCtrlEnergyState, out res);
					_tpsCtrlEnergyState.Dispose();
					_tpsCtrlEnergyState = null;
				}
				OnRefreshData(StatusRefreshArgs.Welcome);
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.HandleException(this, "CloseEnergySavingPausedDlg", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.HandleException(this, "CloseEnergySavingPausedDlg", error);				
			}
		}

		private void	CloseEnergySavingResumingDlg(object sender, EventArgs e)
		{
			try 
			{
				if (_tpsCtrlEnergyState != null)
				{
					_iTafSite.GetContainerContext(_parent, out _tacContainerContxt);
					object res;
					ITafTPDialogSite TPDialogSite = _iTafSite as ITafTPDialogSite;
					TPDialogSite.CloseDialog(ref _tacContainerContxt, _tpsCtrlEnergyState, out res);
					_tpsCtrlEnergyState.Dispose();
					_tpsCtrlEnergyState = null;
				}
				OnRefreshData(StatusRefreshArgs.Welcome);
			}
			catch(GeneralException appEx)
			{
				ExceptionHelp.HandleException(this, "CloseEnergySavingResumingDlg", appEx);				
			}
			catch(Exception error)
			{
				ExceptionHelp.HandleException(this, "CloseEnergySavingResumingDlg", error);				
			}
		}

		#endregion EnergySaving methods zone

		#region StatusRefreshArgs class

		/// <summary>
		/// Event arguments carrying one InfoBarState. One shared instance per state is built in the
		/// static constructor, and the dialog methods pass those instances to OnRefreshData.
		/// </summary>
		public class StatusRefreshArgs : EventArgs 
		{
			private InfoBarState _st;
			/// <summary>
			/// Used as the source name for GenerateException, because the static constructor has no
			/// instance to pass.
			/// </summary>
			private const string classFileName = "InfoBarbase.cs";
			static StatusRefreshArgs()
			{
				try 
				{
					Welcome = new StatusRefreshArgs(InfoBarState.Welcome);
					ModeChange = new StatusRefreshArgs(InfoBarState.ModeChange);
					MastershipRequested = new StatusRefreshArgs(InfoBarState.MastershipRequested);
					MastershipGranted = new StatusRefreshArgs(InfoBarState.MastershipGranted);
					Info = new StatusRefreshArgs(InfoBarState.Info);
					EnergySavingState = new StatusRefreshArgs(InfoBarState.EnergySavingState);
				}
				catch(Exception e)
				{ 
					ExceptionHelp.GenerateException(classFileName, "StatusRefreshArgs", e);
				}
			}

			public StatusRefreshArgs(InfoBarState st) 
			{
				_st = st;
			}

			public InfoBarState State 
			{
				get 
				{
					return _st;
				}
			}

			public static readonly StatusRefreshArgs Welcome;
			public static readonly StatusRefreshArgs ModeChange;
			public static readonly StatusRefreshArgs MastershipRequested;
			public static readonly StatusRefreshArgs MastershipGranted;
			public static readonly StatusRefreshArgs Info;
			public static readonly StatusRefreshArgs EnergySavingState;
		}
		#endregion StatusRefreshArgs class

		/// <summary>
		/// Welcome, value 0, is also the initial value of currentOPState.
		/// </summary>
		public enum InfoBarState 
		{
			Welcome = 0,
			ModeChange = 1,
			MastershipRequested = 2,
			MastershipGranted = 3,
			Info = 4,
			EnergySavingState = 5
		}
	}



}
