/*
 * Drives a 500x45 status bar control that shows controller state, operating mode, RAPID execution
 * status, speed ratio and per-mechanical-unit activation, and switches between a welcome view,
 * operator and event views, and alert banners. Setup runs in two phases: PreInstall builds the
 * child panels, resources, state lock and reflector messages, then Install connects to the
 * controller, fills the GUI tables through StartGUI and subscribes to controller, RAPID, motion,
 * jogging and reflector notifications. Controller callbacks are marshalled onto the control's
 * thread with Invoke, where handlers update _state, _opMode or the mechanical-unit status entries
 * and repaint. Notifications from the info, operator and event bars become InternalEvents and go
 * through ActionToTake, which computes the next InternalStates under a lock, opens or closes the
 * bar and redraws through UpDateStatusBar. Dispose unsubscribes and disposes the sources and
 * clears the static _ref that OpenView relies on.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.Text;

using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Globalization;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.IOSystem;
using DRAVEVIO.Robotics.Dcl.Motion;
using static DRAVEVIO.Robotics.Dcl.FileSystem;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Taf.Base;

using StateType = DRAVEVIO.Robotics.Dcl.Controller.StateType;
using OperatingModeType = DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType;
using StateChangeHandler = DRAVEVIO.Robotics.Dcl.Controller.StateChangeHandler;
using OperatingModeChangeHandler = DRAVEVIO.Robotics.Dcl.Controller.OperatingModeChangeHandler;
using SpeedChangeHandler = DRAVEVIO.Robotics.Dcl.Controller.SpeedChangeHandler;
using MastershipChangeHandler = DRAVEVIO.Robotics.Dcl.Controller.MastershipChangeHandler;
using SafetyModeChangeHandler = DRAVEVIO.Robotics.Dcl.Controller.SafetyModeChangeHandler;
using StateTypeArgs = DRAVEVIO.Robotics.Dcl.Controller.StateTypeArgs;
using OperatingModeTypeArgs = DRAVEVIO.Robotics.Dcl.Controller.OperatingModeTypeArgs;
using SpeedTypeArgs = DRAVEVIO.Robotics.Dcl.Controller.SpeedTypeArgs;
using SafetyModeTypeArgs = DRAVEVIO.Robotics.Dcl.Controller.SafetyModeTypeArgs;
using EnergyStateArgs = DRAVEVIO.Robotics.Dcl.Controller.EnergyStateArgs;
using MechanicalUnitType = DRAVEVIO.Robotics.Controllers.MotionDomain.MechanicalUnitType;

#pragma warning disable 1591

namespace DRAVEVIO.Robotics.Tps.Controls
{

	/// <summary>
	/// Implementation of TpsCtrlStatusBar
	/// </summary>

	[Tac(TacContainerType.Normal)]
	public class TpsCtrlStatusBar : TpsControl, ITacSetup, ITacSetupPrePhase, IPendingEventHandlerObjects
	{

		#region FIELDS
		//////////////////////////////////////////////////////////////////////////
		// Declarations
		//////////////////////////////////////////////////////////////////////////
		private object _eLock;

		/// <summary>
		/// Set by CloseStatusBar for closes that are not user requested; ActionToTake reads and
		/// clears it, together with _openStatusbarInternal, on the next transition that lands in
		/// Welcome.
		/// </summary>
		private bool _closeStatusbarInternal;

		/// <summary>
		/// Set by OpenStatusBar for opens that are not user requested; on a return to Welcome with
		/// no pending internal close, ActionToTake undoes the open by closing the bar, and both
		/// flags end cleared.
		/// </summary>
		private bool _openStatusbarInternal;


		/// <summary>
		/// States of the bar's state machine; NextState moves between them, and UpDateStatusBar
		/// maps each to a StatusBarStates value, with ErrorRequest falling through to the message
		/// display.
		/// </summary>
		internal enum InternalStates
		{
			Welcome,
			OPModeRequest,
			MasterShipRequest,
			ErrorRequest,
			OperatorRequest,
			OpModeAnd,
			RemoteAccessInAuto,
			EnergySavingState,
            SafetyServiceMode,
            SafetyCommissioningMode
		};

		/// <summary>
		/// Inputs to NextState, raised by the info, operator and event bar notifications and by the
		/// controller's safety mode change.
		/// </summary>
		private enum InternalEvents
		{
			OnOKError,
			OnOKOP,
			OnOKInfo,
			OnMastership,
			OnOperatorRequest,
			OnErrorRequest,
			OnOpModeRequest,
			OnOperatorWriteRequest,
			EnergySavingState,
            SafetyModeChange,
		};



		// The public types of the user panels
		public enum ViewType
		{
			/// <summary>
			/// Passed to OpenStatusBar to mean whatever view is stored in _lastShown.
			/// </summary>
			Last = -1,
			Operator,
			Event
		};


		private TpsResourceManager _tpsRM;


        // Object from DCL
        private static bool _active = false;
        /// <summary>
        /// Set once in Install from CheckSafetyOptions; until then it is false, so
        /// GetCurrentSafetyMode never reports a safety mode and no safety-mode subscription exists.
        /// </summary>
        private bool _isSafetyOptionPresent;

		private DRAVEVIO.Robotics.Dcl.Controller _dclController;
		private DRAVEVIO.Robotics.Dcl.Rapid.Rapid _rapid;
		/// <summary>
		/// Static so that it is shared by all instances; set in Install, cleared in Uninstall, and
		/// handed to the info and operator bars when StartGUI creates them.
		/// </summary>
		internal static ITafSite _itafSite;
		private StateType _state;
		private OperatingModeType _opMode;
		/// <summary>
		/// Current state of the machine; StartGUI sets it to Welcome, ActionToTake replaces it with
		/// NextState's result, and the mastership handler can set it directly.
		/// </summary>
		internal InternalStates _currentState;
		/// <summary>
		/// Counted once in Install from the tasks whose type is Normal; ConvertExecutionToString
		/// uses it both as the total and, when nothing runs, as the count shown.
		/// </summary>
		private int NumberOfNormalTasks;
		/// <summary>
		/// Recomputed from _taskStateTable by GetNumberOfExecutingTasks whenever RAPID reports an
		/// execution state change; zero when execution is stopped at install.
		/// </summary>
		private int NumberOfExecutingTasks;
		/// <summary>
		/// Task name to TaskExecutionState for Normal tasks only; created only when the controller
		/// reports at least one task, so it can stay null.
		/// </summary>
		private Hashtable _taskStateTable;
		/// <summary>
		/// Mechanical unit name to MechanicalUnitStatus; its entries are the same instances handed
		/// to _pnlEvent.SetMechUnitsStatus, and the handlers change them in place and then
		/// invalidate the panel.
		/// </summary>
		private Hashtable _mechUnitsStatusTable;
		/// <summary>
		/// Last mastership status per resource, indexed by the resource cast to int; RemoteAccess
		/// is true while any slot is Granted.
		/// </summary>
		private MastershipStatus[] _masterStatus = new MastershipStatus[5];

		// Window parts
		private StatusBarPictureBox _pnlEvent;
		/// <summary>
		/// Button at the left edge that stands for the operator view; its Pressed state tells
		/// CloseStatusBar whether anything is open.
		/// </summary>
		internal TpsCtrlOpLauncher _pnlOpWnd;
		/// <summary>
		/// Operator bar logic; its RefreshData notifications become operator events in
		/// OnOpBarRefreshData.
		/// </summary>
		internal OpBarBase _opBarBase;
		/// <summary>
		/// Info bar logic for operating mode changes, mastership and energy saving; its RefreshData
		/// notifications become info events.
		/// </summary>
		private InfoBarBase _statusBarBase;
		/// <summary>
		/// Event bar logic; supplies the error title shown in the message state and doubles as the
		/// lock object for opening and closing the bar.
		/// </summary>
		internal EventBarBase _eventBarBase;

		private TafReflectionMessage _openMsg;
		/// <summary>
		/// Reflector message sent by CloseStatusBar when a pressed panel is released.
		/// </summary>
		private TafReflectionMessage _closeMsg;

		/// <summary>
		/// While true CloseStatusBar returns at once; PreInstall sets it to false.
		/// </summary>
		private bool _creatingForm;

		/// <summary>
		/// True while a remote mastership banner is shown in auto mode; it makes OK events from the
		/// operator and error views return to RemoteAccessInAuto instead of Welcome.
		/// </summary>
		private bool _showingAccessAlert;


		private DRAVEVIO.Robotics.Dcl.Motion.Motion _dclMotion;
		private MechUnit[] _mechUnits;

		/// <summary>
		/// View reopened for ViewType.Last requests and by the OpenView timer; starts as Last in
		/// PreInstall.
		/// </summary>
		private ViewType _lastShown;

		/// <summary>
		/// The single live instance, set in PreInstall and cleared in Dispose; the static OpenView
		/// and Timer_Tick reach the control only through it and do nothing while it is null.
		/// </summary>
		internal static TpsCtrlStatusBar _ref;
		/// <summary>
		/// Guards _pendingObjects; created in the constructor so the pending-object methods work
		/// before setup.
		/// </summary>
		private object _lockPendingObjects;
		/// <summary>
		/// Created lazily on the first AddPendingObject, so it stays null when nothing has been
		/// registered.
		/// </summary>
		private ArrayList _pendingObjects;

		#endregion FIELDS

        #region CODE

		/// <summary>
		/// Constructor
		/// </summary>
		public TpsCtrlStatusBar()
		{
			try
			{
				// Only the control name and the pending-object lock are set here; panels,
				// resources and controller links wait for PreInstall and Install.
				base.Name = "StatusBarObj";
				_lockPendingObjects = new object();
			}
			catch (GeneralException ge)
			{
                // The same two-catch pattern recurs throughout: a GeneralException is handed to
                // ReThrowException and any other exception to GenerateException, each tagged with
                // the method name.
                ExceptionHelp.ReThrowException(this, "TpsCtrlStatusBar", ge);
			}
			catch (System.Exception ex)
			{
                ExceptionHelp.GenerateException(this, "TpsCtrlStatusBar", ex);
			}
		}



		/// <summary>
		/// The IsDisposed guard makes a second call a no-op; each event source is unsubscribed
		/// before it is disposed, and the controller is disposed last because the other sources
		/// were attached to it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (!this.IsDisposed)
				{
					if (disposing)
					{
						// Pairs with EventLog.Init in PreInstall.
						EventLog.Close();
						if (_rapid != null)
						{
							_rapid.TaskPanelChanged -= new DRAVEVIO.Robotics.Dcl.Rapid.Rapid.TaskPanelEventHandler(Rapid_TaskPanelChanged);
							_rapid.ExecutionStateChange -= new DRAVEVIO.Robotics.Dcl.Rapid.Rapid.RapidExecutionStateChangeHandler(Rapid_ExecutionStateChange);
							_rapid.Dispose();
							_rapid = null;

							// The active-mechanical-unit handler is removed inside the RAPID block
							// because Install adds it inside its matching RAPID block.
							DRAVEVIO.Robotics.Dcl.Motion.Motion.RemoveActiveMechUnitChangedEventHandler(this, new EventHandler(Motion_ActiveMechUnitChanged));
						}

						if (_dclController != null)
						{
							// The jogging handler is removed under the controller check, matching
							// its subscription in the non-SysFail branch of Install.
							Jogging.RemoveJogDataChangedEventHandler(this, new EventHandler(Jogging_JogDataChanged));
							_dclController.StateChange -= new StateChangeHandler(Controller_StateChange);
							_dclController.OperatingModeChange -= new OperatingModeChangeHandler(Controller_OperatingModeChange);
							_dclController.SpeedRatioChange -= new SpeedChangeHandler(Controller_SpeedRatioChange);
							_dclController.MastershipChange -= new MastershipChangeHandler(Controller_MastershipChanged);

                            // SafetyModeChange was only subscribed when the option flag was set,
                            // so the removal is gated the same way.
                            if (IsSafetyOptionPresent)
                            {
                                _dclController.SafetyModeChange -= new SafetyModeChangeHandler(Controller_SafetyModeChange);
                            }
						}

						// Handlers are detached from every unit here, while the units themselves
						// are disposed only after the bars have been torn down.
						if (_mechUnits != null)
						{
							foreach (MechUnit mUnit in _mechUnits)
							{
								mUnit.MechUnitDataChanged -= new MechUnitDataEventHandler(MechUnit_MechUnitJogDataChanged);
							}
						}

						if (_statusBarBase != null)
						{
							_statusBarBase.RefreshData -= new EventHandler(OnInfoBarRefreshData);
							_statusBarBase.Dispose();
							_statusBarBase = null;
						}
						if (_opBarBase != null)
						{
							_opBarBase.RefreshData -= new EventHandler(OnOpBarRefreshData);
							_opBarBase.Dispose();
							_opBarBase = null;
						}
						if (_eventBarBase != null)
						{
							_eventBarBase.RefreshData -= new EventHandler(OnEventBarRefreshData);
							_eventBarBase.Dispose();
							_eventBarBase = null;
						}

						if (_mechUnits != null)
						{
							foreach (MechUnit mu in _mechUnits)
							{
								mu.Dispose();
							}
						}
						if (_dclMotion != null)
						{
							_dclMotion.ModeChange -= new ModeChangeHandler(Motion_ModeChange);
							_dclMotion.Dispose();
							_dclMotion = null;
						}

						if (_dclController != null)
						{
							_dclController.Dispose();
							_dclController = null;
						}

						// After this OpenView no longer schedules anything, since it checks _ref
						// first.
						_ref = null;
					}

					base.Dispose(disposing);
				}

			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "Dispose", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Dispose", ex);
			}
		}






		#region Initialize Methods

		/// <summary>
		/// Lays out the operator button at the origin, 50 wide, and the event panel from x=50, 449
		/// wide, both 45 high, inside a 500x45 control; PreInstall calls this before loading the
		/// panels' images.
		/// </summary>
		private void InitializeComponent()
		{
			try
			{
				_pnlEvent = new StatusBarPictureBox(this);
				_pnlOpWnd = new TpsCtrlOpLauncher(this);
                _pnlEvent.Location = new System.Drawing.Point(50, 0);
			    _pnlEvent.Size = new Size(449, 45);
                _pnlOpWnd.Size = new Size(50, 45);
				this.Controls.Add(this._pnlEvent);
				this.Controls.Add(this._pnlOpWnd);

				this.Size = new Size(500, 45);
			}
			catch (System.Exception ge)
			{
				ExceptionHelp.GenerateException(this, "InitializeComponent", ge);
			}
		}
		/// <summary>
		/// Assigns the child control names; PreInstall calls it after InitializeComponent has
		/// created both panels.
		/// </summary>
		private void ABBinit()
		{
			_pnlEvent.Name = "StatusBar";
			_pnlOpWnd.Name = "OperatorWindowBtn";
		}


		/// <summary>
		/// Builds the execution text: with running tasks it uses the start text and the running
		/// count, otherwise the stop text and the normal-task count; the count is only shown when
		/// there is more than one normal task. Example: 3 normal tasks with 1 running formats
		/// EXECSTATUS with the start text, "1" and "3"; with a single task only the plain start or
		/// stop text is returned.
		/// </summary>
		string ConvertExecutionToString()
		{
			string ex = string.Empty;
			try
			{
				string nrOf = string.Empty;
				if (NumberOfExecutingTasks > 0)
				{
					ex = _tpsRM.GetString("COMMON_TXT_EXECSTART");
					nrOf = NumberOfExecutingTasks.ToString();
				}
				else
				{
					ex = _tpsRM.GetString("COMMON_TXT_EXECSTOP");
					nrOf = NumberOfNormalTasks.ToString();
				}
				// With zero or one normal task the plain start or stop text is returned and nrOf
				// is unused.
				if (NumberOfNormalTasks > 1)
					ex = string.Format(_tpsRM.GetString("COMMON_TXT_EXECSTATUS"), ex, nrOf, NumberOfNormalTasks.ToString());
			}
			catch (GeneralException ge)
			{
                ExceptionHelp.ReThrowException(this, "ConvertExecutionToString", ge);
			}
			catch (System.Exception exc)
			{
                ExceptionHelp.GenerateException(this, "ConvertExecutionToString", exc);
			}
			return ex;
		}

		string ConvertControllerStateToString(StateType state)
		{
			string controllerState = string.Empty;
			try
			{
				switch (state)
				{
					case StateType.EmergencyStop:
						controllerState = _tpsRM.GetString("COMMON_TXT_STATEEM");
						break;
					case StateType.EmergencyReset:
						controllerState = _tpsRM.GetString("COMMON_TXT_STATEEMRESET");
						break;
					case StateType.GuardStop:
						// Under soft safety a guard stop is shown with the motors-off text instead
						// of the guard-stop text.
						if (Dcl.Controller.IsSoftSafety)
						{
							controllerState = _tpsRM.GetString("COMMON_TXT_STATEMOFF");
						}
						else
						{
							controllerState = _tpsRM.GetString("COMMON_TXT_STATEGUARD");
						}
						break;
					case StateType.Init:
						controllerState = _tpsRM.GetString("COMMON_TXT_STATEINIT");
						break;
					case StateType.MotOff:
						controllerState = _tpsRM.GetString("COMMON_TXT_STATEMOFF");
						break;
					case StateType.MotOn:
						controllerState = _tpsRM.GetString("COMMON_TXT_STATEMON");
						break;
					case StateType.SysFail:
						controllerState = _tpsRM.GetString("COMMON_TXT_STATESYSFAIL");
						break;
					default:
						controllerState = _tpsRM.GetString("COMMON_TXT_STATEUNKNOWN");
						break;
				}
			}
			catch (GeneralException ge)
			{
                ExceptionHelp.ReThrowException(this, "ConvertControllerStateToString", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ConvertControllerStateToString", ex);
			}
			return controllerState;
		}

		/// <summary>
		/// Maps the operating mode to a resource string; ManReduced uses the plain manual text, and
		/// any other value, including the Loading value set in PreInstall, shows the unknown text.
		/// </summary>
		string ConvertOperatingModeToString(OperatingModeType opMode)
		{
			string operatingMode = string.Empty;
			try
			{
				switch (opMode)
				{
					case OperatingModeType.Auto:
						operatingMode = _tpsRM.GetString("COMMON_TXT_OPMODEAUTO");
						break;
					case OperatingModeType.AutoChange:
						operatingMode = _tpsRM.GetString("COMMON_TXT_OPMODEAUTOCHANGE");
						break;
					case OperatingModeType.Init:
						operatingMode = _tpsRM.GetString("COMMON_TXT_OPMODEINIT");
						break;
					case OperatingModeType.ManFull:
						operatingMode = _tpsRM.GetString("COMMON_TXT_OPMODEMANFULL");
						break;
					case OperatingModeType.ManFullChange:
						operatingMode = _tpsRM.GetString("COMMON_TXT_OPMODEMANFULLCHANGE");
						break;
					case OperatingModeType.ManReduced:
						operatingMode = _tpsRM.GetString("COMMON_TXT_OPMODEMAN");
						break;
					default:
						operatingMode = _tpsRM.GetString("COMMON_TXT_OPMODEUNKNOWN");
						break;
				}
			}
			catch (GeneralException ge)
			{
                ExceptionHelp.ReThrowException(this, "ConvertOperatingModeToString", ge);
			}
			catch (System.Exception ex)
			{
                ExceptionHelp.GenerateException(this, "ConvertOperatingModeToString", ex);
			}
			return operatingMode;
		}


		#endregion

		#region action to take

		private void ActionToTake(InternalEvents intEvent)
		{
			try
			{
				// Defaults to redrawing; the operator view and the three banner states clear it
				// when no repaint is wanted.
				bool updateBar = true;
				// The lock keeps the transition, the open or close side effects and the redraw
				// together, so concurrent bar notifications cannot interleave; _eLock is created
				// in PreInstall, so this must not run earlier.
				lock (_eLock)
				{
					// NextState also clears the event bar's error when leaving ErrorRequest, so
					// this assignment comes before any view changes.
					_currentState = this.NextState(intEvent);

					switch (_currentState)
					{
						case InternalStates.Welcome:
							// A pending internal close reopens the event view; otherwise a pending
							// internal open is undone by closing, and CloseStatusBar(false) sets
							// the close flag again, which the next line clears.
							if (_closeStatusbarInternal)
							{
								_closeStatusbarInternal = false;
								_openStatusbarInternal = false;
								ShowInStatusView(ViewType.Event, false);
							}
							else if (_openStatusbarInternal)
							{
								CloseStatusBar(false);
								_openStatusbarInternal = false;
								_closeStatusbarInternal = false;
							}
							break;
						case InternalStates.OPModeRequest:
						case InternalStates.MasterShipRequest:
						case InternalStates.OpModeAnd:
							// Mode-change and mastership information close the bar only while the
							// event panel is pressed, as a user request, so no internal close flag
							// is left behind.
							if (_pnlEvent.Pressed)
								CloseStatusBar(true);
							break;
						case InternalStates.ErrorRequest:
							ShowInStatusView(ViewType.Event, false);
							break;
						case InternalStates.OperatorRequest:
							// The operator view is opened without repainting the status texts.
							updateBar = false;
							ShowInStatusView(ViewType.Operator, false);
							break;
						case InternalStates.RemoteAccessInAuto:
							// When the remote access banner is already displayed it is not
							// redrawn; otherwise UpDateStatusBar switches the panel to it.
							if (_pnlEvent != null && (_pnlEvent.StatusBarState == StatusBarStates.RemoteAccessInfo))
							{
								updateBar = false;
							}
							break;
                        // Same rule as the remote access banner: repaint only when the service
                        // mode banner is not yet shown.
                        case InternalStates.SafetyServiceMode:
                            if (_pnlEvent != null && (_pnlEvent.StatusBarState == StatusBarStates.ServiceModeInfo))
                            {
                                updateBar = false;
                            }
                            break;
                        // Same rule for the commissioning mode banner.
                        case InternalStates.SafetyCommissioningMode:
                            if (_pnlEvent != null && (_pnlEvent.StatusBarState == StatusBarStates.CommissioningModeInfo))
                            {
                                updateBar = false;
                            }
                            break;
						case InternalStates.EnergySavingState:
							// Entering energy saving closes the bar as a user request, whatever
							// was open.
							CloseStatusBar(true);
							break;
					}


					if (updateBar == true)
					{
						this.UpDateStatusBar();
					}
				}

			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ActionToTake", ex);
			}
		}
		#endregion

		#region private methods

		/// <summary>
		/// Pure transition table apart from one side effect: every exit from ErrorRequest clears
		/// the event bar's error. Events a state does not list leave the state unchanged. OK events
		/// generally resolve to SafetyCommissioningMode, SafetyServiceMode or Welcome depending on
		/// the current safety mode.
		/// </summary>
		private InternalStates NextState(InternalEvents intEvent)
		{
			SafetyModeStatus safetymode = SafetyModeStatus.None;
			
            // Queried once per call, even for events that never use it; a false result means the
            // option is absent, there is no controller, the query returned a non-positive value or
            // threw, and then the safety states are never chosen.
            bool returnVal = GetCurrentSafetyMode(ref safetymode);
			
			InternalStates nextState = _currentState;
			try
			{
				switch (_currentState)
				{
					case InternalStates.Welcome:
						switch (intEvent)
						{
							case InternalEvents.OnErrorRequest:
								nextState = InternalStates.ErrorRequest;
								break;
							case InternalEvents.OnMastership:
								nextState = InternalStates.MasterShipRequest;
								break;
							case InternalEvents.OnOperatorRequest:
							case InternalEvents.OnOperatorWriteRequest:
								nextState = InternalStates.OperatorRequest;
								break;
							case InternalEvents.OnOpModeRequest:
								nextState = InternalStates.OPModeRequest;
								break;
                            case InternalEvents.EnergySavingState:
                                nextState = InternalStates.EnergySavingState;
                                break;
                            case InternalEvents.SafetyModeChange:
                                // Example: with the option present and the controller reporting
                                // Service, a SafetyModeChange from Welcome leads to
                                // SafetyServiceMode; if the mode is neither Service nor
                                // Commissioning the state stays Welcome.
                                if (returnVal && safetymode.Equals(SafetyModeStatus.Commissioning))
                                {
                                    nextState = InternalStates.SafetyCommissioningMode;
                                }
                                else if (returnVal && safetymode.Equals(SafetyModeStatus.Service))
                                {
                                    nextState = InternalStates.SafetyServiceMode;
                                }
                                else
                                {
                                    nextState = InternalStates.Welcome;
                                }
                                break;
						}
						break;
					case InternalStates.OPModeRequest:
						switch (intEvent)
						{
							case InternalEvents.OnOKInfo:
								{
                                    if (returnVal && safetymode.Equals(SafetyModeStatus.Commissioning))
                                    {
                                        nextState = InternalStates.SafetyCommissioningMode;
                                    }
                                    else if (returnVal && safetymode.Equals(SafetyModeStatus.Service))
                                    {
                                        nextState = InternalStates.SafetyServiceMode;
                                    }
                                    else
                                    {
                                        nextState = InternalStates.Welcome;
                                    }
								}
								break;
							case InternalEvents.OnOperatorRequest:
							case InternalEvents.OnErrorRequest:
								// An operator or error request during mode-change information is
								// remembered as OpModeAnd, which turns into ErrorRequest once the
								// information is acknowledged.
								nextState = InternalStates.OpModeAnd;
								break;
                            case InternalEvents.EnergySavingState:
                                nextState = InternalStates.EnergySavingState;
                                break;
						}
						break;
					case InternalStates.OperatorRequest:
						switch (intEvent)
						{
							case InternalEvents.OnOKOP:
								// A remote access banner takes precedence over the safety banners
								// when the operator view is acknowledged.
								if (_showingAccessAlert)
								{
									nextState = InternalStates.RemoteAccessInAuto;
								}
                                else if (returnVal && safetymode.Equals(SafetyModeStatus.Commissioning))
                                {
                                    nextState = InternalStates.SafetyCommissioningMode;
                                }
                                else if (returnVal && safetymode.Equals(SafetyModeStatus.Service))
                                {
                                    nextState = InternalStates.SafetyServiceMode;
                                }
                                else
                                {
                                    nextState = InternalStates.Welcome;
									
								}
								break;
							case InternalEvents.OnErrorRequest:
								nextState = InternalStates.ErrorRequest;
								break;
							case InternalEvents.OnOpModeRequest:
								nextState = InternalStates.OPModeRequest;
								break;
							case InternalEvents.OnMastership:
								nextState = InternalStates.MasterShipRequest;
								break;
                            case InternalEvents.EnergySavingState:
                                nextState = InternalStates.EnergySavingState;
                                break;
						}
						break;
					case InternalStates.ErrorRequest:
						switch (intEvent)
						{
							case InternalEvents.OnOKError:
								// As for the operator view, acknowledging an error returns to the
								// remote access banner first if it is still active.
								if (_showingAccessAlert)
								{
									nextState = InternalStates.RemoteAccessInAuto;
								}
                                else if (returnVal && safetymode.Equals(SafetyModeStatus.Commissioning))
                                {
                                    nextState = InternalStates.SafetyCommissioningMode;
                                }
                                else if (returnVal && safetymode.Equals(SafetyModeStatus.Service))
                                {
                                    nextState = InternalStates.SafetyServiceMode;
                                }
                                else
                                {
                                    nextState = InternalStates.Welcome;
								}
								// The event bar's error is cleared on every transition out of
								// ErrorRequest, including this acknowledgement.
								_eventBarBase.ClearError();
								break;
							case InternalEvents.OnOpModeRequest:
								nextState = InternalStates.OPModeRequest;
								_eventBarBase.ClearError();
								break;
							case InternalEvents.OnOperatorRequest:
								nextState = InternalStates.OperatorRequest;
								_eventBarBase.ClearError();
								break;
							case InternalEvents.OnMastership:
								nextState = InternalStates.MasterShipRequest;
								_eventBarBase.ClearError();
								break;
                            case InternalEvents.EnergySavingState:
                                nextState = InternalStates.EnergySavingState;
                                _eventBarBase.ClearError();
                                break;
						}
						break;
					case InternalStates.MasterShipRequest:
						switch (intEvent)
						{
							case InternalEvents.OnOKInfo:
								if (returnVal && safetymode.Equals(SafetyModeStatus.Commissioning))
                                {
                                    nextState = InternalStates.SafetyCommissioningMode;
								}
                                else if (returnVal && safetymode.Equals(SafetyModeStatus.Service))
                                {
                                    nextState = InternalStates.SafetyServiceMode;
								}
								else
								{
                                    nextState = InternalStates.Welcome;
								}
								break;
							case InternalEvents.OnOpModeRequest:
								nextState = InternalStates.OPModeRequest;
								break;
							case InternalEvents.OnOperatorRequest:
								nextState = InternalStates.OperatorRequest;
								break;
							case InternalEvents.OnErrorRequest:
								nextState = InternalStates.ErrorRequest;
								break;
                            case InternalEvents.EnergySavingState:
                                nextState = InternalStates.EnergySavingState;
                                break;
						}
						break;
					case InternalStates.OpModeAnd:
						switch (intEvent)
						{
							case InternalEvents.OnOKInfo:
								// The acknowledged mode-change information leads into the error
								// view because an operator or error request arrived meanwhile.
								nextState = InternalStates.ErrorRequest;
								break;
                            case InternalEvents.EnergySavingState:
                                nextState = InternalStates.EnergySavingState;
                                break;
						}
						break;
					case InternalStates.RemoteAccessInAuto:
						// Only an error or energy-saving event leaves the remote access banner
						// here; returning to Welcome happens in the mastership handler when remote
						// access ends.
						switch (intEvent)
						{
                            case InternalEvents.OnErrorRequest:
                                nextState = InternalStates.ErrorRequest;
                                break;
                            case InternalEvents.EnergySavingState:
                                nextState = InternalStates.EnergySavingState;
                                break;
						}
						break;
					case InternalStates.EnergySavingState:
						switch (intEvent)
						{
							case InternalEvents.OnOKInfo:
								// Energy saving is left only by an info acknowledgement; repeated
								// energy-saving events keep this state.
								if (returnVal && safetymode.Equals(SafetyModeStatus.Commissioning))
                                {
                                    nextState = InternalStates.SafetyCommissioningMode;
								}
                                else if (returnVal && safetymode.Equals(SafetyModeStatus.Service))
                                {
                                    nextState = InternalStates.SafetyServiceMode;
								}
								else
								{
                                    nextState = InternalStates.Welcome;
								}
								break;
                            case InternalEvents.EnergySavingState:
                                nextState = InternalStates.EnergySavingState;
                                break;
						 }
                        break;
                    // Both safety banners behave like Welcome, and a further safety mode change
                    // re-evaluates which banner, if any, applies.
                    case InternalStates.SafetyServiceMode:
                    case InternalStates.SafetyCommissioningMode:
                        switch (intEvent)
						 {
							 case InternalEvents.OnErrorRequest:
                                 nextState = InternalStates.ErrorRequest;
                                 break;
							 case InternalEvents.OnMastership:
                                 nextState = InternalStates.MasterShipRequest;
                                 break;
							 case InternalEvents.OnOperatorRequest:
							 case InternalEvents.OnOperatorWriteRequest:
                                 nextState = InternalStates.OperatorRequest;
                                 break;
							 case InternalEvents.OnOpModeRequest:
                                 nextState = InternalStates.OPModeRequest;
                                 break;
                             case InternalEvents.EnergySavingState:
                                 nextState = InternalStates.EnergySavingState;
                                 break;
                             case InternalEvents.SafetyModeChange:
                                 if (returnVal && safetymode.Equals(SafetyModeStatus.Commissioning))
                                 {
                                     nextState = InternalStates.SafetyCommissioningMode;
                                 }
                                 else if (returnVal && safetymode.Equals(SafetyModeStatus.Service))
								{
                                     nextState = InternalStates.SafetyServiceMode;
								}
								else
								{
									nextState = InternalStates.Welcome;
								}
								 break;
						 }
                         break;
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "NextState", ex);
			}
			return nextState;
		}

		/// <summary>
		/// For each status entry it finds the mechanical unit with the same name, marks it active
		/// only if it is the controller's active unit, and marks it jogging if it is active or
		/// coordinated. Example: with unit A active and unit B coordinated, both show jogging but
		/// only A shows as active.
		/// </summary>
		private void UpdateMovingMechUnitPanel()
		{
			try
			{
				string activeMechUnitName = _dclMotion.ActiveMechUnitName;

				foreach (MechanicalUnitStatus status in _mechUnitsStatusTable.Values)
				{
					foreach (MechUnit mechUnit in _mechUnits)
					{
						if (status.MechUnitName == mechUnit.MechUnitInfo.Name)
						{
							status.IsActiveMechUnit = (status.MechUnitName == activeMechUnitName);
							status.MechUnitJogging = ((status.MechUnitName == activeMechUnitName) || mechUnit.IsCoordinated);
							break;
						}
					}
				}

				_pnlEvent.Invalidate();
			}
			catch (GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "UpdateMovingMechUnitPanel", gex);
			}
			catch (System.Exception exc)
			{
				ExceptionHelp.GenerateException(this, "UpdateMovingMechUnitPanel", exc);
			}
		}
		/// <summary>
		/// Returns true only when the option flag is set, a controller exists and
		/// GetSafetyModeStatus returns a positive value; exceptions are swallowed and give false.
		/// When the option is absent the caller's mode value is left untouched.
		/// </summary>
		private bool GetCurrentSafetyMode(ref SafetyModeStatus mode)
		{
			if (_dclController != null && IsSafetyOptionPresent)
			{
				// Reset before the query so a failed call leaves None rather than a stale value.
				mode = SafetyModeStatus.None;
				try
				{
					int returnVal = _dclController.GetSafetyModeStatus(ref mode);
					if (returnVal > 0)
					{
						return true;
					}
				}
				catch (System.Exception )
				{
				}

			}
			return false;

		}
		private void UpDateStatusBar()
		{
			try
			{
                
				string exeString = string.Empty;
				string msgText = string.Empty;
				// In SysFail the execution text and the error title stay empty, so neither the
				// RAPID counters nor the event bar are consulted.
				if (_state != StateType.SysFail)
				{
					exeString = this.ConvertExecutionToString();
					msgText = _eventBarBase.GetErrorTitle();
				}



				// Set control state
				_pnlEvent.ControllerState = ConvertControllerStateToString(_state);
				_pnlEvent.OperationalMode = ConvertOperatingModeToString(_opMode);
				_pnlEvent.OperatingMode = _opMode;
				_pnlEvent.ExecutionMode = exeString;

				// ErrorRequest is the only state not listed, so it reaches the default branch and
				// shows the error title with a hand icon.
				switch (this._currentState)
				{
					case InternalStates.Welcome:
					case InternalStates.OPModeRequest:
					case InternalStates.MasterShipRequest:
					case InternalStates.OperatorRequest:
					case InternalStates.OpModeAnd:
					case InternalStates.EnergySavingState:
						_pnlEvent.StatusBarState = StatusBarStates.StatusInfo;
						break;
					case InternalStates.RemoteAccessInAuto:
						_pnlEvent.StatusBarState = StatusBarStates.RemoteAccessInfo;
						break;
                    case InternalStates.SafetyServiceMode:
                        _pnlEvent.StatusBarState = StatusBarStates.ServiceModeInfo;
                        break;
                    case InternalStates.SafetyCommissioningMode:
                        _pnlEvent.StatusBarState = StatusBarStates.CommissioningModeInfo;
                        break;
					default:
						_pnlEvent.MessageIcon = MessageBoxIcon.Hand;
						_pnlEvent.StatusBarState = StatusBarStates.Message;
						_pnlEvent.MessageText = msgText;
						break;
				}
				

				_pnlEvent.Invalidate();
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "UpDateStatusBar", ex);
			}
		}


		/// <summary>
		/// Only requests that are not user initiated change anything: they set the internal open
		/// flag, resolve ViewType.Last to _lastShown and mark the matching panel pressed. If
		/// _lastShown is still Last, as after PreInstall, no case matches and neither panel
		/// changes.
		/// </summary>
		private void OpenStatusBar(ViewType type, bool userRequest)
		{
			try
			{
				Point p = new Point(0, 0);
				this.TopLevelControl.PointToScreen(p);
				// Shows the wait cursor for the duration; the finally block restores it even on
				// failure.
				Cursor.Current = Cursors.WaitCursor;
				// Locks the event bar object, the same lock CloseStatusBar takes, so it needs
				// StartGUI to have created the event bar.
				lock (_eventBarBase)
				{


					if (userRequest == false)
					{
						_openStatusbarInternal = true;

						if (type == ViewType.Last)
						{
							type = _lastShown;
						}

						switch (type)
						{
							case ViewType.Operator:
								_pnlOpWnd.Pressed = true;
								_pnlEvent.Pressed = false;
								break;
							case ViewType.Event:
								_pnlOpWnd.Pressed = false;
								_pnlEvent.Pressed = true;
								break;
						}

					}
				}
			}
			catch (System.Exception ex)
			{
                ExceptionHelp.GenerateException(this, "OpenStatusBar", ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Does nothing while _creatingForm is set. Internal closes record the close flag for
		/// ActionToTake; the hide message and the close button are only triggered when one of the
		/// two panels was actually pressed.
		/// </summary>
		private void CloseStatusBar(bool userRequest)
		{
			try
			{
				if (_creatingForm)
					return;

				bool update;

				lock (_eventBarBase)
				{
					if (userRequest == false)
						_closeStatusbarInternal = true;
				}
				// Read before both panels are released, since afterwards it would always be false.
				update = _pnlEvent.Pressed || _pnlOpWnd.Pressed;
				_pnlEvent.Pressed = false;
				_pnlOpWnd.Pressed = false;

				if (update)
				{
					TafReflector.SendTafReflectorMessage(_closeMsg);
					TafReflector.ActivateTafCloseButton();
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CloseStatusBar", ex);
			}
		}


		/// <summary>
		/// Thin wrapper that routes every view request through OpenStatusBar with the same
		/// arguments.
		/// </summary>
		private void ShowInStatusView(ViewType type, bool userRequest)
		{
			try
			{
				OpenStatusBar(type, userRequest);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ShowInStatusView", ex);
			}
		}

		/// <summary>
		/// The reflector's status bar update is marshalled with Invoke, which waits until
		/// UpdateStatusbarMessage has run on the control's thread.
		/// </summary>
		private void TafReflector_UpdateStatusBar(object sender, EventArgs e)
		{
			try
			{
				this.Invoke(new SendEventHandler(UpdateStatusbarMessage), new object[] { sender, e });
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "TafReflector_UpdateStatusBar", ex);
			}
		}

		private void UpdateStatusbarMessage(object sender, EventArgs e)
		{
			try
			{
				UpDateStatusBar();
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "UpdateStatusbarMessage", ex);
			}
		}

		#endregion




		/// <summary>
		/// Dispatches reflector messages by category; categories not listed here are ignored, and
		/// the list matches the subscriptions made in Install and removed in Uninstall.
		/// </summary>
		private void TafReflector_TafReflectorMessage(object sender, TafReflectionMessage message)
		{
			try
			{
				if (message != null)
				{
					if (message.Category == "TPSHOW")
					{
						// TPSHOW reopens the last view as an internal request, so a later return
						// to Welcome can close it again.
						this.ShowInStatusView(ViewType.Last, false);
					}
					else if (message.Category == "JOGGING_SETTINGS")
					{
						// Only work object changes refresh the active and jogging marks; other
						// jogging settings messages are ignored.
						if (message.Message == "WORKOBJECT_DECL_CHANGED" || message.Message == "WORKOBJECT_CHANGED")
						{
							UpdateMovingMechUnitPanel();
						}
					}
					else if (message.Category == "NONMOTIONEXECUTION_CHANGED")
					{
						// Any message other than "ON" clears the flag.
						if (message.Message == "ON")
						{
							this._pnlEvent.NonMotionExeActive = true;
						}
						else
						{
							this._pnlEvent.NonMotionExeActive = false;
						}
						_pnlEvent.Invalidate();			
					}
					else if (message.Category == "SERV_ROUT")
					{
						// Closing the operator window is marshalled with Invoke because it changes
						// the button's state.
						if (message.Message == "CLOSE_OP_WND")
						{
							this.Invoke(new SendEventHandler(CloseOpWnd), new object[] { null, null });
						}
					}
					else if (message.Category == "JOYSTICK_MSG")
					{
						// The joystick is shown as disabled only for "OFF"; any other message
						// enables it.
						this._pnlEvent.JoystickDisabled = (message.Message == "OFF") ? true : false;
						_pnlEvent.Invalidate();
					}
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "TafReflector_TafReflectorMessage", ex);
			}
		}
		#region close opwnd message


		/// <summary>
		/// Releases only the operator button; no reflector message is sent and the state machine is
		/// not touched.
		/// </summary>
		private void CloseOpWnd(object sender, EventArgs args)
		{
			try
			{
				this._pnlOpWnd.Pressed = false;
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "CloseOpWnd", ex);
			}
		}

		#endregion

		/// <summary>
		/// Creates the three bar objects, fills the controller identity fields and, outside
		/// SysFail, builds the mechanical unit array and its status table from a snapshot of the
		/// RAPID task panel. It ends in Welcome and subscribes to the bars only after they exist,
		/// so their notifications cannot arrive earlier.
		/// </summary>
		private void StartGUI()
		{
			string mechUnitName = string.Empty;
			try
			{
				_statusBarBase = new InfoBarBase(this, _itafSite, _dclController);
				_opBarBase = new OpBarBase(_state, _itafSite);
				_eventBarBase = new EventBarBase(_state);

				_pnlEvent.SystemName = _dclController.SystemName;
				_pnlEvent.ControllerName = _dclController.Name;
				string ip = string.Empty;
				string mac = string.Empty;
				string subnetMask = string.Empty;
				// IP lookup failures of type GeneralException are ignored and leave the IP text
				// empty.
				try
				{
					_dclController.GetIPSettings(ref ip, ref mac, ref subnetMask);
				}
				catch (GeneralException) { }

				_pnlEvent.ControllerIP = ip;



				// In SysFail no motion objects are created, so _dclMotion, _mechUnits and
				// _mechUnitsStatusTable stay null.
				if (_state != StateType.SysFail)
				{
					_dclMotion = new DRAVEVIO.Robotics.Dcl.Motion.Motion();
					MechUnitInfoCollection mechUnitInfoColl = _dclMotion.MechUnits;
					int index = 0;
					_mechUnits = new MechUnit[mechUnitInfoColl.Count];
					foreach (MechUnitInfo mui in mechUnitInfoColl)
					{
						_mechUnits[index++] = new MechUnit(mui);
					}

					// Find out which is the active mech unit
					try
					{
						mechUnitName = _dclMotion.ActiveMechUnitName;
					}
					catch (GeneralException ge)
					{
						// A GeneralException with this HResult leaves mechUnitName empty, so no
						// unit is marked active by name and only coordinated units show as
						// jogging; any other GeneralException is rethrown.
						if (ge.HResult != -1073436668)
						{
							ExceptionHelp.ReThrowException(this, "StartGUI", ge);
						}
					}

					// Fill out GUI struct
					_mechUnitsStatusTable = new Hashtable();


					Rapid rapid = new Rapid();
					DRAVEVIO.Robotics.Dcl.Rapid.Rapid.TaskPanelItem[] taskPanelItems;
					// The temporary Rapid object is disposed right after reading the panel; the
					// long-lived _rapid is created later in Install.
					using (rapid)
					{
						taskPanelItems = rapid.GetTaskPanel();
					}

					MechanicalUnitStatus[] mechUnitsStatusArr = new MechanicalUnitStatus[_mechUnits.Length];
					int arrIndex = 0;

					string name;
					MechanicalUnitType type;
					bool activated;
					bool jogging;
					bool isActiveMechUnit;
					foreach (MechUnit mu in _mechUnits)
					{
						name = mu.MechUnitInfo.Name;
						type = mu.MechUnitInfo.Type;
						activated = false;
						foreach (Rapid.TaskPanelItem item in taskPanelItems)
						{
							try
							{
								if (item.Name == mu.Task)
								{
									activated = (item.State == TaskSelectionState.Activated);
									break;
								}
							}
							catch (GeneralException ge)
							{
								// A GeneralException with this HResult skips the current task
								// item; any other is rethrown.
								if (ge.HResult != -1073436651)
								{
									ExceptionHelp.ReThrowException(this, "StartGUI", ge);
								}
							}
						}
						// A unit counts as activated only when both its task is activated on the
						// task panel and the unit itself reports activated. Example: task
						// activated but unit deactivated gives false.
						activated = (mu.Activated) ? (activated) : (false);

						jogging = ((name == mechUnitName) || mu.IsCoordinated);
						isActiveMechUnit = (name == mechUnitName);

						MechanicalUnitStatus mechUnitsStatus = new MechanicalUnitStatus(name, type, activated, jogging, isActiveMechUnit);
						// Hashtable.Add throws on a duplicate key, so two units with the same name
						// would end StartGUI in the outer catch.
						_mechUnitsStatusTable.Add(mechUnitsStatus.MechUnitName, mechUnitsStatus);
						mechUnitsStatusArr[arrIndex++] = mechUnitsStatus;
					}
					_pnlEvent.SetMechUnitsStatus(mechUnitsStatusArr);
				}

				// Subscribing after the state is set means the first bar notification is evaluated
				// from Welcome.
				this._currentState = InternalStates.Welcome;
				_eventBarBase.RefreshData += new EventHandler(OnEventBarRefreshData);
				_statusBarBase.RefreshData += new EventHandler(OnInfoBarRefreshData);
				_opBarBase.RefreshData += new EventHandler(OnOpBarRefreshData);
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "StartGUI", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "StartGUI", ex);
			}
		}


		/// <summary>
		/// Repaints the active and jogging marks when the controller's active unit changes.
		/// </summary>
		private void Motion_ActiveMechUnitChanged(object sender, EventArgs e)
		{
			try
			{
				UpdateMovingMechUnitPanel();
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.HandleException(this, "Motion_ActiveMechUnitChanged", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "Motion_ActiveMechUnitChanged", ex);
			}
		}

		/// <summary>
		/// Re-reads the task panel and, for each unit whose task is a motion task, sets activation
		/// from the task state and the unit's own flag; units without a matching motion task keep
		/// their previous value. The repaint follows the catch blocks, so it happens even when the
		/// update fails.
		/// </summary>
		private void Rapid_TaskPanelChanged(object sender, DRAVEVIO.Robotics.Dcl.Rapid.Rapid.TaskPanelEventArgs taskPanelEventArgs)
		{
			try
			{
				Rapid.TaskPanelItem[] rapidTaskPanel = _rapid.GetTaskPanel();

				string taskName;
				foreach (MechUnit mUnit in _mechUnits)
				{
					taskName = mUnit.Task;
					foreach (Rapid.TaskPanelItem item in rapidTaskPanel)
					{
						if (item.Motion == true)
						{
							if (item.Name == taskName)
							{
								MechanicalUnitStatus mus = (MechanicalUnitStatus)_mechUnitsStatusTable[mUnit.MechUnitInfo.Name];
								mus.MechUnitActivated = ((item.State == TaskSelectionState.Activated) && (mUnit.Activated));
								break;
							}
						}
					}
				}
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.HandleException(this, "Rapid_TaskPanelChanged", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "Rapid_TaskPanelChanged", ex);
			}
			_pnlEvent.Invalidate();
		}

		/// <summary>
		/// Ignores calls with null data or sender. Unlike Rapid_TaskPanelChanged, it matches the
		/// unit's task against any task panel item, whether or not it is a motion task, and updates
		/// both jogging and activation for this unit only.
		/// </summary>
		private void MechUnit_MechUnitJogDataChanged(MechUnit sender, MechUnitDataEventArgs data)
		{
			try
			{
				if (data != null)
				{
					MechUnit mechUnit = sender;
					if (mechUnit == null)
					{
						return;
					}
					string activeMechUnitName = _dclMotion.ActiveMechUnitName;
					bool activated = false;
					foreach (Rapid.TaskPanelItem item in _rapid.GetTaskPanel())
					{
						if (item.Name == mechUnit.Task)
						{
							activated = (item.State == TaskSelectionState.Activated);
							break;
						}
					}
					{
						// The table is keyed by the unit name used in StartGUI, so this lookup
						// expects the unit to have been present there.
						MechanicalUnitStatus mus = (MechanicalUnitStatus)_mechUnitsStatusTable[mechUnit.MechUnitInfo.Name];
						mus.MechUnitJogging = ((mus.MechUnitName == activeMechUnitName) || mechUnit.IsCoordinated);
						mus.MechUnitActivated = (activated && mechUnit.Activated);
						_pnlEvent.Invalidate();
					}
				}
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.HandleException(this, "MechUnit_MechUnitJogDataChanged", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "MechUnit_MechUnitJogDataChanged", ex);
			}
		}

		/// <summary>
		/// Recomputes jogging and activation for every unit, reading the task panel again for each
		/// matched unit.
		/// </summary>
		private void Jogging_JogDataChanged(object sender, EventArgs args)
		{
			try
			{
				string activeMechUnitName = _dclMotion.ActiveMechUnitName;
				bool activated = false;
				foreach (MechanicalUnitStatus status in _mechUnitsStatusTable.Values)
				{
					foreach (MechUnit mechUnit in _mechUnits)
					{
						if (mechUnit.MechUnitInfo.Name == status.MechUnitName)
						{
							// Reset per unit so a unit whose task is missing from the panel shows
							// as not activated rather than inheriting the previous unit's value.
							activated = false;
							foreach (Rapid.TaskPanelItem item in _rapid.GetTaskPanel())
							{
								if (item.Name == mechUnit.Task)
								{
									activated = (item.State == TaskSelectionState.Activated);
									break;
								}
							}
							status.MechUnitJogging = ((status.MechUnitName == activeMechUnitName) || mechUnit.IsCoordinated);
							status.MechUnitActivated = (activated && mechUnit.Activated);
							break;
						}
					}
				}
				_pnlEvent.Invalidate();
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.HandleException(this, "Jogging_JogDataChanged", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "Jogging_JogDataChanged", ex);
			}
		}

        /// <summary>
        /// Ignored once Uninstall has cleared the static active flag; otherwise handled on the
        /// control's thread, with Invoke waiting for completion.
        /// </summary>
        private void Controller_SafetyModeChange(object sender, SafetyModeTypeArgs data)
        {
            if (Active)
            {
                this.Invoke(new SendEventHandler(Controller_SafetyModeChangeUI), new object[] { sender, data });
            }
        }
		private void Controller_SafetyModeChangeUI(object sender, EventArgs args)
		{
			try
			{
                SafetyModeTypeArgs data = args as SafetyModeTypeArgs;
				if (data != null)
				{
					// The event itself only triggers a transition; NextState queries the current
					// safety mode again.
					this.ActionToTake(InternalEvents.SafetyModeChange);
				}
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.HandleException(this, "Controller_SafetyModeChangeUI", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "Controller_SafetyModeChangeUI", ex);
			}
		}

		private void Controller_StateChange(object sender, StateTypeArgs data)
		{
			if (Active)
			{
				this.Invoke(new SendEventHandler(Controller_StateChangeUI), new object[] { sender, data });
			}
		}

		private void Controller_StateChangeUI(object sender, EventArgs args)
		{
			try
			{
				StateTypeArgs data = args as StateTypeArgs;
				if (data != null)
				{

					// Stored before the redraw so the state text and the SysFail handling in
					// UpDateStatusBar use the new value.
					_state = data.State;
					if (_state == StateType.SysFail)
					{
						// This handler only raises the shared SysFail flag; it is set back to
						// false only in Install.
						DclBase.SysFailState = true;
					}

					UpDateStatusBar();
				}

			}
			catch (GeneralException ge)
			{
				ExceptionHelp.HandleException(this, "Controller_StateChangeUI", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "Controller_StateChangeUI", ex);
			}
		}

		private void Controller_OperatingModeChange(object sender, OperatingModeTypeArgs data)
		{
			if (Active)
			{
				this.Invoke(new SendEventHandler(Controller_OperatingModeChangeUI), new object[] { sender, data });
			}
		}

		private void Controller_OperatingModeChangeUI(object sender, EventArgs args)
		{
			try
			{
				OperatingModeTypeArgs data = args as OperatingModeTypeArgs;
				if (data != null)
				{

					// Only the stored mode changes; the state machine is not involved in an
					// operating mode change here.
					_opMode = data.OperatingMode;


					UpDateStatusBar();
				}
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.HandleException(this, "Controller_OperatingModeChangeUI", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "Controller_OperatingModeChangeUI", ex);
			}
		}

		private void Controller_SpeedRatioChange(object sender, SpeedTypeArgs data)
		{
			if (Active)
			{
				this.Invoke(new SendEventHandler(Controller_SpeedRatioChangeUI), new object[] { sender, data });
			}
		}

		private void Controller_SpeedRatioChangeUI(object sender, EventArgs args)
		{
			try
			{
				SpeedTypeArgs data = args as SpeedTypeArgs;
				if (data != null)
				{
					int speedRatio = data.SpeedRatio;
					// Example: a ratio of 75 gives "(" followed by the translated speed text, "
					// 75%)".
					string speedRatioText = string.Format("({0} {1}%)", _tpsRM.GetString("COMMON_TXT_SPEED"), speedRatio);
					_pnlEvent.Speed = speedRatioText;
					_pnlEvent.Invalidate();
				}
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.HandleException(this, "Controller_SpeedRatioChangeUI", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "Controller_SpeedRatioChangeUI", ex);
			}
		}

		/// <summary>
		/// Carries the DCL mastership arguments together with the operating mode and, for Granted,
		/// the current master's alias, location and application, all gathered before the Invoke;
		/// the public fields are passed by ref to GetCurrentMaster.
		/// </summary>
		private class MastershipArgs : EventArgs
		{
			public string Location = string.Empty;
			public string Alias = string.Empty;
			public string Application = string.Empty;
			public MastershipArgs(Controller.MastershipArgs args)
			{
				MasterArgs = args;
			}
			public Controller.MastershipArgs MasterArgs;
			public OperatingModeType OperatingMode;
			public bool IsMe;
			public MastershipStatus MasterStatus;
		}

		private void Controller_MastershipChanged(object sender, DRAVEVIO.Robotics.Dcl.Controller.MastershipArgs data)
		{
			try
			{


				// The operating mode and master details are read here, before marshalling, so the
				// UI handler works only with the collected values.
				if (Active)
				{
					MastershipArgs mastershipArgs = new MastershipArgs(data);
					mastershipArgs.OperatingMode = _dclController.OperatingMode;
					mastershipArgs.MasterStatus = data.MasterStatus;
					if (data.MasterStatus == MastershipStatus.Granted)
					{
						MastershipStatus status = MastershipStatus.Granted;
						_dclController.GetCurrentMaster(mastershipArgs.MasterArgs.Resource, ref status,
							ref mastershipArgs.Alias, ref mastershipArgs.Location, ref mastershipArgs.Application,
							ref mastershipArgs.IsMe);
					}

					this.Invoke(new SendEventHandler(Controller_MastershipChangedUI), new object[] { sender, mastershipArgs });
				}
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.HandleException(this, "Controller_MastershipChanged", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "Controller_MastershipChanged", ex);
			}
		}

		/// <summary>
		/// True when any resource slot in _masterStatus is Granted; used before and after an update
		/// to detect the moment remote access ends.
		/// </summary>
		private bool RemoteAccess
		{
			get
			{
				bool result = false;
				try
				{
					for (int i = 0; i < _masterStatus.Length; i++)
					{
						if (_masterStatus[i] == MastershipStatus.Granted)
						{
							result = true;
							break;
						}
					}
				}
				catch (Exception ex)
				{

					ExceptionHelp.GenerateException(this, "get RemoteAccess", ex);
				}
				return result;
			}
		}

		/// <summary>
		/// A change is applied in Auto mode, or in any mode when a resource that was Granted loses
		/// it, so revocations are never missed. Granted shows the banner and sets the state
		/// directly, bypassing NextState; None and Unavailable leave the banner only once no
		/// resource is still Granted. Other statuses are only stored.
		/// </summary>
		private void Controller_MastershipChangedUI(object sender, EventArgs args)
		{
			try
			{
				MastershipArgs data = args as MastershipArgs;
				if (data != null)
				{
					MastershipResource resource = data.MasterArgs.Resource;
					if (data.OperatingMode == OperatingModeType.Auto ||
						(_masterStatus[(int)resource] == MastershipStatus.Granted && data.MasterStatus != MastershipStatus.Granted))
					{
						bool prevRemote = RemoteAccess;
						_masterStatus[(int)resource] = data.MasterStatus;

						switch (_masterStatus[(int)resource])
						{
							case MastershipStatus.Granted:
								_pnlEvent.AlertMessageText = string.Format("{0}  {1}  {2}", data.Location, data.Alias, data.Application);
								_showingAccessAlert = true;
								this._currentState = InternalStates.RemoteAccessInAuto;
								break;
							case MastershipStatus.None:
							case MastershipStatus.Unavailable:
								bool currentRemote = RemoteAccess;
								// Example: with two resources Granted and one released, prevRemote
								// and currentRemote are both true, so the banner stays; releasing
								// the second makes currentRemote false and the state returns to
								// Welcome or a safety banner.
								if (!currentRemote && prevRemote != currentRemote)
								{
									_showingAccessAlert = false;
									InternalStates nextState = InternalStates.Welcome;
									// Mirrors NextState's acknowledgement rule: a current
									// commissioning or service safety mode wins over Welcome.
									if (IsSafetyOptionPresent)
									{
										SafetyModeStatus safetymode = SafetyModeStatus.None;
										bool returnVal = GetCurrentSafetyMode(ref safetymode);
										if (returnVal && safetymode.Equals(SafetyModeStatus.Commissioning))
										{
											nextState = InternalStates.SafetyCommissioningMode;
										}
										else if (returnVal && safetymode.Equals(SafetyModeStatus.Service))
										{
											nextState = InternalStates.SafetyServiceMode;
										}
									}
									this._currentState = nextState;
								}
								break;
						}
						this.UpDateStatusBar();
					}
				}
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.HandleException(this, "Controller_MastershipChangedUI", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "Controller_MastershipChangedUI", ex);
			}
		}

		/// <summary>
		/// Maps info bar states to events: mode change, acknowledgement, mastership requested or
		/// granted, and energy saving; other states are ignored.
		/// </summary>
		private void OnInfoBarRefreshData(object sender, EventArgs e)
		{
			try
			{
				InfoBarBase.StatusRefreshArgs args = e as InfoBarBase.StatusRefreshArgs;
				if (args != null)
				{
					switch (args.State)
					{
						case InfoBarBase.InfoBarState.ModeChange:
							this.ActionToTake(InternalEvents.OnOpModeRequest);
							break;
						case InfoBarBase.InfoBarState.Welcome:
							this.ActionToTake(InternalEvents.OnOKInfo);
							break;
						case InfoBarBase.InfoBarState.MastershipRequested:
						case InfoBarBase.InfoBarState.MastershipGranted:
							this.ActionToTake(InternalEvents.OnMastership);
							break;
						case InfoBarBase.InfoBarState.EnergySavingState:
							this.ActionToTake(InternalEvents.EnergySavingState);
							break;
					}
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "OnInfoBarRefreshData", ex);
			}
		}

		/// <summary>
		/// Maps operator bar states to events; read and write requests both open the operator view.
		/// </summary>
		private void OnOpBarRefreshData(object sender, EventArgs e)
		{
			try
			{
				OpBarBase.StatusRefreshArgs args = e as OpBarBase.StatusRefreshArgs;
				if (args != null)
				{
					switch (args.State)
					{
						case OpBarBase.OpBarState.Welcome:
							this.ActionToTake(InternalEvents.OnOKOP);
							break;
						case OpBarBase.OpBarState.TpReadx:
							this.ActionToTake(InternalEvents.OnOperatorRequest);
							break;
						case OpBarBase.OpBarState.TpWrite:
							this.ActionToTake(InternalEvents.OnOperatorWriteRequest);
							break;
					}

					if (_opBarBase._tpsCtrlTpx != null)
					{
						// The operator button blinks while input is pending and blinking is not
						// blocked.
						_pnlOpWnd.Blink = _opBarBase._tpsCtrlTpx.UserInput && !_opBarBase._tpsCtrlTpx.BlinkBlocked;
					}
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "OnOpBarRefreshData", ex);
			}
		}

		// this is for notifications from EventBar UI to StatusBar
		private void OnEventBarRefreshData(object sender, EventArgs e)
		{
			try
			{
				EventBarBase.StatusRefreshArgs args = e as EventBarBase.StatusRefreshArgs;
				if (args != null)
				{
					switch (args.State)
					{
						// Outside SysFail the acknowledgement also acknowledges collision
						// detection on the controller before the state machine leaves the error
						// view.
						case EventBarBase.EventBarState.Welcome:
							if (_state != StateType.SysFail)
							{
								_dclController.AcknowledgeCollisionDetect();
							}
							this.ActionToTake(InternalEvents.OnOKError);
							break;
						case EventBarBase.EventBarState.Error:
							this.ActionToTake(InternalEvents.OnErrorRequest);
							break;
					}
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "OnEventBarRefreshData", ex);
			}
		}

		/// <summary>
		/// One-shot: the timer disables and disposes itself before reopening _lastShown through
		/// _ref as an internal request.
		/// </summary>
		private static void Timer_Tick(object sender, EventArgs e)
		{
			try
			{
				Timer t = (Timer)sender;
				t.Enabled = false;
				t.Dispose();
				_ref.ShowInStatusView(_ref._lastShown, false);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException("TpsCtrlStatusBar", "Timer_Tick", ex);
			}
		}

		/// <summary>
		///     Public method to open different views in the status bar.
		/// </summary>
		/// <param name="type">The view type</param>
		public static void OpenView(ViewType type)
		{
			try
			{
				if (_ref != null)
				{


					// A Windows Forms timer ticks on the UI thread, so the 10 ms delay moves the
					// view change out of the caller's context and onto that thread; _lastShown is
					// stored first so the tick opens the requested view.
					Timer t = new Timer();
					t.Interval = 10;
					_ref._lastShown = type;
					t.Tick += new EventHandler(Timer_Tick);
					t.Enabled = true;
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException("TpsCtrlStatusBar", "ClickOnMe", ex);
			}
		}

		#region IPendingEventHandlerObjects Members



		/// <summary>
		/// Creates the list on first use; duplicates are kept, since ArrayList.Add does not check.
		/// </summary>
		void IPendingEventHandlerObjects.AddPendingObject(object obj)
		{
			lock (this._lockPendingObjects)
			{
				if (this._pendingObjects == null)
				{
					this._pendingObjects = new ArrayList();
				}
				this._pendingObjects.Add(obj);
			}
		}

		/// <summary>
		/// Removes one matching entry; a no-op when nothing was ever added.
		/// </summary>
		void IPendingEventHandlerObjects.RemovePendingObject(object obj)
		{
			lock (this._lockPendingObjects)
			{
				if (this._pendingObjects != null)
				{
					this._pendingObjects.Remove(obj);
				}
			}
		}

		#endregion

		#region ITacSetup Members
		/// <summary>
		/// Clearing the static active flag makes the controller handlers stop marshalling events;
		/// reflector subscriptions are removed here, while the controller, RAPID and motion
		/// subscriptions are removed in Dispose.
		/// </summary>
		public void Uninstall()
		{
			_active = false;
			TpsCtrlStatusBar._itafSite = null;

			TafReflector.UnsubscribeCategory(this, new TafReflectorEventHandler(TafReflector_TafReflectorMessage),
				"TPSHOW",
				"JOGGING_SETTINGS",
				"NONMOTIONEXECUTION_CHANGED",
				"SERV_ROUT",
				"JOYSTICK_MSG");
			TafReflector.UpdateStatusBar.Remove(this, new EventHandler(TafReflector_UpdateStatusBar));

		}

		/// <summary>
		/// Explicit interface member forwarding to the public Uninstall.
		/// </summary>
		void ITacSetup.Uninstall()
		{
			Uninstall();
		}

		/// <summary>
		/// First setup phase: it starts the event log, loads resources before InitializeComponent
		/// so the panel images can be loaded, creates the state lock, sets both state and mode to
		/// Loading and registers this instance in _ref. It returns true even when a step fails;
		/// failures go through the exception helpers.
		/// </summary>
		public bool PreInstall(object tafSite, object initData)
		{
			try
			{
				_creatingForm = false;

				// Start log system
				EventLog.Init(TpsCultureInfo.GetLanguage());

				// Translated strings
				_tpsRM = new TpsResourceManager();

				InitializeComponent();
				_pnlEvent.InitImages(_tpsRM.GetImage("TpsStatusBar.png"), _tpsRM.GetImage("TpsStatusBarSel.png"));
				_pnlOpWnd.InitImages(_tpsRM.GetImage("TpsStatusBarOpWnd.png"), _tpsRM.GetImage("TpsStatusBarOpWnd.png"), _tpsRM.GetImage("TpsStatusBarOpWndBlink.png"));


				// Controller State
				_eLock = new object();
				_closeStatusbarInternal = false;
				_openStatusbarInternal = false;
				// Loading shows as the unknown state and mode text until Install reads the real
				// values.
				this._state = StateType.Loading;
				this._opMode = OperatingModeType.Loading;
				this.Invalidate();

				_openMsg = new TafReflectionMessage("StatusBarForm", "SHOW");
				_closeMsg = new TafReflectionMessage("StatusBarForm", "HIDE");
				_lastShown = ViewType.Last;
				_ref = this;
				this.ABBinit();

			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "ITacSetupPrePhase.Install", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ITacSetupPrePhase.Install", ex);
			}

			return true;
		}

		/// <summary>
		/// Explicit pre-phase interface member forwarding to PreInstall.
		/// </summary>
		bool ITacSetupPrePhase.Install(object tafSite, object initData)
		{
			return this.PreInstall(tafSite, initData);
		}

		/// <summary>
		/// Static, so it reflects the last Install or Uninstall on any instance.
		/// </summary>
		internal static bool Active
		{
			get
			{
				return TpsCtrlStatusBar._active;
			}
		}

        private bool IsSafetyOptionPresent
        {
            get { return _isSafetyOptionPresent; }
            set { _isSafetyOptionPresent = value; }
        }

		/// <summary>
		/// Second setup phase: reads the controller state, builds the GUI through StartGUI,
		/// subscribes to reflector messages and, outside SysFail, reads RAPID task counts and
		/// subscribes to RAPID, motion, jogging and controller events before a final redraw. It
		/// needs PreInstall to have created the panels and the lock.
		/// </summary>
		public bool Install(object tafSite, object initData)
		{
			try
			{
				_active = true;
				TpsCtrlStatusBar._itafSite = (ITafSite)tafSite;
				_dclController = new DRAVEVIO.Robotics.Dcl.Controller();

				if (_dclController != null)
				{
					_state = _dclController.State;
					// In SysFail the operator button is disabled and none of the RAPID, motion or
					// controller change subscriptions are made.
					if (_state == StateType.SysFail)
					{
						DclBase.SysFailState = true;
						_pnlOpWnd.Enabled = false;
						_pnlOpWnd.Invalidate();
					}
					else
					{
						DclBase.SysFailState = false;
					}

					StartGUI();

					TafReflector.SubscribeCategory(this, new TafReflectorEventHandler(TafReflector_TafReflectorMessage),
						"TPSHOW",
						"JOGGING_SETTINGS",
						"NONMOTIONEXECUTION_CHANGED",
						"SERV_ROUT",
						"JOYSTICK_MSG");

					TafReflector.UpdateStatusBar.Add(this, new EventHandler(TafReflector_UpdateStatusBar));

					if (_state != StateType.SysFail)
					{
						_pnlEvent.NonMotionExeActive = (_dclMotion.RobNonMotionExecutionMode == RobNonMotionExecutionMode.On);
						_opMode = _dclController.OperatingMode;

						_rapid = new Rapid();
						if (_rapid != null)
						{
							DRAVEVIO.Robotics.Dcl.Rapid.TaskInfo[] taskInfo = _rapid.Tasks;
							// Only Normal tasks are counted and tracked; the table is not created
							// when the controller reports no tasks.
							if (taskInfo.Length > 0)
							{
								this._taskStateTable = new Hashtable(taskInfo.Length);

								foreach (DRAVEVIO.Robotics.Dcl.Rapid.TaskInfo robTask in taskInfo)
								{
									if (robTask.Type == DRAVEVIO.Robotics.Dcl.Rapid.TaskType.Normal)
									{
										this.NumberOfNormalTasks++;
										using (DRAVEVIO.Robotics.Dcl.Rapid.Task rTask = new DRAVEVIO.Robotics.Dcl.Rapid.Task(robTask))
										{
											DRAVEVIO.Robotics.Dcl.Rapid.ExecutionState state = rTask.ExecutionState;
											DRAVEVIO.Robotics.Dcl.Rapid.Rapid.TaskExecutionState taskEx = new DRAVEVIO.Robotics.Dcl.Rapid.Rapid.TaskExecutionState();
											taskEx.Name = robTask.Name;
											taskEx.State = state;

											this._taskStateTable.Add(robTask.Name, taskEx);
										}
									}
								}
							}

							// When execution is stopped the count is zero without reading task
							// states; otherwise the tracked tasks in the Running state are
							// counted.
							if (_rapid.Execution == DRAVEVIO.Robotics.Dcl.Rapid.ExecutionStatus.Stopped)
								this.NumberOfExecutingTasks = 0;
							else
								this.NumberOfExecutingTasks = this.GetNumberOfExecutingTasks();

							_rapid.TaskPanelChanged += new DRAVEVIO.Robotics.Dcl.Rapid.Rapid.TaskPanelEventHandler(Rapid_TaskPanelChanged);
							_rapid.ExecutionStateChange += new DRAVEVIO.Robotics.Dcl.Rapid.Rapid.RapidExecutionStateChangeHandler(Rapid_ExecutionStateChange);

							// The static active-unit handler is registered inside this block and
							// removed inside Dispose's matching RAPID block.
							DRAVEVIO.Robotics.Dcl.Motion.Motion.AddActiveMechUnitChangedEventHandler(this, new EventHandler(Motion_ActiveMechUnitChanged));
							if (_mechUnits != null)
							{
								foreach (MechUnit mUnit in _mechUnits)
								{
									mUnit.MechUnitDataChanged += new MechUnitDataEventHandler(MechUnit_MechUnitJogDataChanged);
								}
							}

							// Both checks run after StartGUI so the info bar exists to show a mode
							// change already in progress or the current energy state.
							CheckOpModeChangeAtStart();
							CheckEnergyState();
						}

						Jogging.AddJogDataChangedEventHandler(this, new EventHandler(Jogging_JogDataChanged));
						_dclMotion.ModeChange += new ModeChangeHandler(Motion_ModeChange);
						_dclController.StateChange += new StateChangeHandler(Controller_StateChange);
						_dclController.OperatingModeChange += new OperatingModeChangeHandler(Controller_OperatingModeChange);
						_dclController.SpeedRatioChange += new SpeedChangeHandler(Controller_SpeedRatioChange);
						_dclController.MastershipChange += new MastershipChangeHandler(Controller_MastershipChanged);
                        // Evaluated after the other subscriptions, so safety modes are not
                        // consulted by anything that runs earlier in Install.
                        IsSafetyOptionPresent = CheckSafetyOptions();
                        if (IsSafetyOptionPresent)
                        {
                            try
                            {
                                // A failed subscription is ignored and the option flag stays set.
                                _dclController.SafetyModeChange += new SafetyModeChangeHandler(Controller_SafetyModeChange);
                            }
                            catch { }
                        }
					}
				}
				// Runs in every branch, including SysFail, to paint the initial state.
				UpDateStatusBar();
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "ITacSetup.Install", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ITacSetup.Install", ex);
			}

			return true;
		}

        /// <summary>
        /// True when any of the three named options is present; an exception is reported and gives
        /// false.
        /// </summary>
        private bool CheckSafetyOptions()
        {
            bool check = false;
            try
            {
                check = _dclController.IsOptionPresent("SAFEMOVEPRO") || _dclController.IsOptionPresent("SAFEMOVEBASIC") || _dclController.IsOptionPresent("PROFISAFEFD");
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "CheckSafetyOptions", ex);
            }
            return check;
        }

		/// <summary>
		/// Check if thare is an OpModeChange in progress 
		/// </summary>
		private void CheckOpModeChangeAtStart()
		{
			try
			{
				// When the controller is already in a mode change at start, the info bar is asked
				// to show the change dialog; other modes are left alone.
				if (_dclController != null && _statusBarBase != null)
				{
					OperatingModeType opMode = OperatingModeType.Loading;
					AutoCondition[] aCondition = null;
					ExecutionCycle execCycle = ExecutionCycle.None;

					// get current operating mode
					_dclController.GetOperatingMode(ref opMode, ref aCondition, ref execCycle);

					if (opMode == OperatingModeType.AutoChange || opMode == OperatingModeType.ManFullChange)
					{
						// as we are changing we should show the popup (AutoAck)
						OperatingModeTypeArgs args = new OperatingModeTypeArgs(opMode, aCondition, execCycle, DateTime.Now);
						try
						{
							// A failure to open the dialog is only traced, so Install continues.
							_statusBarBase.ShowOpModeChange(args);
						}
						catch (Exception ex)
						{
							ExceptionHelp.TraceUnhandledSystemExceptions(this, "CheckOpModeChangeAtStart", ex,
							  " Failed to open AutoAck dialog! ");
						}
					}
				}
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "CheckOpModeChangeAtStart", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CheckOpModeChangeAtStart", ex);
			}
		}
		/// <summary>
		/// Always passes the current energy state to the info bar with the current time; a failure
		/// there is only traced.
		/// </summary>
		private void CheckEnergyState()
		{
			try
			{
				if (_dclController != null && _statusBarBase != null)
				{
					DRAVEVIO.Robotics.Dcl.SystemEnergyState state = _dclController.EnergyState;
					try
					{
						_statusBarBase.ShowEnergySaving(this, new EnergyStateArgs(state, System.DateTime.Now));
					}
					catch (Exception ex)
					{
						ExceptionHelp.TraceUnhandledSystemExceptions(this, "CheckEnergyState", ex,
						  "ShowEnergySaving failed");
					}

				}
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "CheckEnergyState", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CheckEnergyState", ex);
			}
		}

		/// <summary>
		/// Units that are not activated are marked inactive without consulting RAPID; for activated
		/// units the task panel is read and only motion task items are matched. Since
		/// taskPanelItems is reset each iteration, the panel is read once per activated unit, and
		/// an activated unit without a matching motion task keeps its previous value.
		/// </summary>
		private void Motion_ModeChange(MechUnitModeArgs args)
		{
			try
			{
				Rapid.TaskPanelItem[] taskPanelItems = null;
				bool activated;
				MechanicalUnitStatus mus;
				string rapidTask;
				foreach (MechUnit mechUnit in _mechUnits)
				{
					taskPanelItems = null;
					activated = mechUnit.Activated;
					mus = (MechanicalUnitStatus)_mechUnitsStatusTable[mechUnit.MechUnitInfo.Name];

					if (activated == false)
					{
						mus.MechUnitActivated = false;
					}
					else
					{
						rapidTask = mechUnit.Task;
						if (taskPanelItems == null)
						{
							taskPanelItems = _rapid.GetTaskPanel();
						}
						foreach (Rapid.TaskPanelItem item in taskPanelItems)
						{
							if (item.Motion == true)
							{
								if (item.Name == rapidTask)
								{
									mus.MechUnitActivated = (item.State == TaskSelectionState.Activated);
									break;
								}
							}
						}
					}
				}
				_pnlEvent.Invalidate();
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "Motion_ModeChange", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Motion_ModeChange", ex);
			}
		}


		private void Rapid_ExecutionStateChange(object sender, DRAVEVIO.Robotics.Dcl.Rapid.Rapid.ExecutionStateArgs args)
		{
			try
			{
				if (this._taskStateTable != null)
				{
					
					// Only tasks already in the table are updated, so non-Normal tasks reported by
					// RAPID are ignored.
					foreach (DRAVEVIO.Robotics.Dcl.Rapid.Rapid.TaskExecutionState taskEx in args.Task)
					{
						if (this._taskStateTable.Contains(taskEx.Name))
						{
							((DRAVEVIO.Robotics.Dcl.Rapid.Rapid.TaskExecutionState)this._taskStateTable[taskEx.Name]).State = taskEx.State;
						}
					}

					this.NumberOfExecutingTasks = this.GetNumberOfExecutingTasks();
				}
				// The redraw is marshalled even when no task table exists, so the execution text
				// is refreshed on every change.
				this.Invoke(new SendEventHandler(UpdateStatusbarMessage), new object[] { sender, System.EventArgs.Empty });

			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "Rapid_ExecutionStateChange", ge);
			}
			catch (System.Exception ex)
			{
                ExceptionHelp.GenerateException(this, "Rapid_ExecutionStateChange", ex);
			}
		}

		/// <summary>
		/// Counts the tracked tasks whose state is Running; other states, such as stopped, count as
		/// not executing.
		/// </summary>
		private int GetNumberOfExecutingTasks()
		{
			int exTask = 0;
			try
			{
                foreach (DRAVEVIO.Robotics.Dcl.Rapid.Rapid.TaskExecutionState task in this._taskStateTable.Values)
				{
					if (task.State == DRAVEVIO.Robotics.Dcl.Rapid.ExecutionState.Running)
						exTask++;
				}
			}
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetNumberOfExecutingTasks", ex);
            }
			return exTask;
		}


		/// <summary>
		/// Explicit interface member forwarding to the public Install.
		/// </summary>
		bool ITacSetup.Install(object tafSite, object initData)
		{
			return this.Install(tafSite, initData);
		}

		#endregion
		#endregion CODE

    }	// class TpsCtrlStatusBar
}	// namespace DRAVEVIO.Robotics.Tps.Controls

#pragma warning restore 1591
