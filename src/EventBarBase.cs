using System;
using System.Collections;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Dcl;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Dcl.Rapid;
using static DRAVEVIO.Robotics.Dcl.Jogging;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using DRAVEVIO.Robotics.UI;
using static DRAVEVIO.Robotics.Dcl.EventLog;

namespace DRAVEVIO.Robotics.Tps.Controls {
	/// <summary>
	/// 	<para>Defines the event status bar base with a small event log.</para>
	/// </summary>
	/// <remarks>
	/// 	<para>Event status bar displays errors and is mainly used on the main window.</para>
	/// </remarks>
	internal class EventBarBase : TpsControl, IPendingEventHandlerObjects {

		public enum EventBarState {
			Welcome = 0,
			Error = 1
		}

		public class StatusRefreshArgs : EventArgs {
			EventBarBase.EventBarState _st;

			public StatusRefreshArgs(EventBarBase.EventBarState st) {
				_st = st;
			}

			public EventBarBase.EventBarState State {
				get {
					return _st;
				}
			}
		}

		#region Variables

		private Object _lockPendingObjects;
		private ArrayList _pendingObjects;

		private event EventHandler _refreshDataInt;
		private bool _messagesHooked;

		private EventMessage _errorMessageNotYetAcknowledge;
		private EventBarBase.EventBarState currentOPState;

		// Own Controls
		private TpsCtrlEventLog _tpsCtrlEventLog;
		private TpsCtrlEventMessage _tpsCtrlEventMessage;

		// Resources
		private TpsResourceManager _tpsRM;

		/// <summary>
		/// Shared by every instance: holds how many FPLog entries have already been shown, so a
		/// message is popped up once per process, not once per status bar.
		/// </summary>
		private static int _FPLogindex;

		#endregion Variables
		#region Methods

		/// <summary>
		/// Clear a problem.
		/// </summary>
		/// <remarks>
		/// Hide the panel with problem description and show the event log.
		/// </remarks>
		public void ClearError() {
			try {
				if (_errorMessageNotYetAcknowledge != null) {
					// Show log panel and hide message panel
					_tpsCtrlEventLog.Visible = true;
					_tpsCtrlEventMessage.Visible = false;
					_errorMessageNotYetAcknowledge = null;
				}
			} catch (Exception ex) {
				ExceptionHelp.GenerateException(this, "ClearError", ex);
			}
		}

		/// <summary>
		/// Show a problem.
		/// </summary>
		/// <remarks>
		/// Hide the event log panel and show the problem.
		/// </remarks>
		public void ShowError() {
			try {
				if (_errorMessageNotYetAcknowledge != null) {
					// Show message panel and hide log panel
					_tpsCtrlEventLog.Visible = false;
					_tpsCtrlEventMessage.Visible = true;
					_tpsCtrlEventMessage.ShowEventWithAcknowledge(_errorMessageNotYetAcknowledge);
				}
			} catch (Exception ex) {
				ExceptionHelp.GenerateException(this, "ShowError", ex);
			}
		}

		/// <summary>
		/// Get missed on-going problem.
		/// </summary>
		/// <remarks>
		/// Used to display on-going problem in the title bar of main window.
		/// </remarks>
		/// <returns>
		/// A string containing the error title.
		/// </returns>
		public string GetErrorTitle() {
			string title = string.Empty;
			try {
				if (_errorMessageNotYetAcknowledge != null) {
					// There is a missed on-going problem.
					title = _errorMessageNotYetAcknowledge.Id + " " + _errorMessageNotYetAcknowledge.Title;
				}
			} catch (Exception ex) {
				ExceptionHelp.GenerateException(this, "GetErrorTitle", ex);
			}
			return title;
		}

		/// <summary>
		/// Event called when the status bar needs to update its status according with the current state.
		/// </summary>
		public event EventHandler RefreshData {
			// The first subscriber triggers InitMessages, so message hooks are wired only once
			// someone listens; a subscriber after all have gone does not wire them again.
			add {
				bool needInit;

				lock (_eLock) {
					needInit = !_messagesHooked;
					_messagesHooked = true;
					_refreshDataInt += value;
					if(needInit)
						InitMessages();
				}
			}
			remove {
				lock (_eLock)
					_refreshDataInt -= value;
			}
		}

		/// <summary>
		/// Function to actually execute the RefreshData event.
		/// </summary>
		/// <param name="e">Argument containing state information.</param>
		protected virtual void OnRefreshData(EventBarBase.StatusRefreshArgs e) {
			try {
				// The state is stored before the handlers run, even when there are none.
				currentOPState = e.State;
				// Handlers run inside the lock, so a handler that subscribes or unsubscribes on
				// another thread waits until all handlers return.
				lock (_eLock) {
					if (_refreshDataInt != null)
						_refreshDataInt(this, e);
				}
			} catch (Exception ex) {
				ExceptionHelp.HandleException(this, "OnRefreshData", ex);
			} 
		}


		#endregion Methods

		#region Construction

		private object _eLock = new object();

		public EventBarBase(StateType state) {
			try {
				// NOTE!!! Don't remove this line (--> no TAF raising event problem)
				Size = new System.Drawing.Size(640, 390);
				
				_lockPendingObjects = new Object();
				_tpsRM = new TpsResourceManager();

				// CreateControl is looked up by reflection and is only called off Windows CE; on
				// CE the handle is created later.
				if (Environment.OSVersion.Platform != PlatformID.WinCE) {
					MethodInfo m = this.GetType().GetMethod("CreateControl");
					if (m != null) {
						m.Invoke(this, null);
					}
				}

				// Build other sub controls.
				// Init event log
				_tpsCtrlEventLog = new TpsCtrlEventLog(state);
				Controls.Add(_tpsCtrlEventLog);
				_tpsCtrlEventLog.ClickedAnEvent += new System.EventHandler(_tpsCtrlEventLog_ClickedAnEvent);

				// Init event message
				_tpsCtrlEventMessage = new TpsCtrlEventMessage();
				Controls.Add(_tpsCtrlEventMessage);
				_tpsCtrlEventMessage.Clicked_Acknowledge += new EventHandler(_tpsCtrlEventMessage_Clicked_Acknowledge);
				_tpsCtrlEventMessage.Clicked_OK += new EventHandler(_tpsCtrlEventMessage_Clicked_OK);
				_tpsCtrlEventMessage.Clicked_ShowEventLog += new EventHandler(_tpsCtrlEventMessage_Clicked_ShowEventLog);
				_tpsCtrlEventMessage.Clicked_ShowPrevLog += new EventHandler(_tpsCtrlEventMessage_Clicked_ShowPrevLog);
				_tpsCtrlEventMessage.Clicked_ShowNextLog += new EventHandler(_tpsCtrlEventMessage_Clicked_ShowNextLog);

				_tpsCtrlEventMessage.Visible = false;

				_errorMessageNotYetAcknowledge = null;

			} catch (GeneralException ex) {
				// GeneralException is passed on to the caller; any other exception is reported
				// without stopping construction.
				ExceptionHelp.ReThrowException(this, "EventBarBase", ex);
			} catch (Exception ex) {
				ExceptionHelp.GenerateException(this, "EventBarBase", ex);
			}
		}

		private void InitMessages() {
			try {
				_tpsCtrlEventLog.NewMessage += new EventHandler(NewMessage_Received);
				FPLog.AddChangeEventEventHandler(this, new EventHandler(NewMessage_Received));
				// Catches up on FPLog entries that arrived before anyone subscribed; a null sender
				// skips the task build-status branch.
				if(NewFPLogMessage)
					NewMessage_Received(null, new FPLogEventArgs());
			} catch (Exception ex) {
				ExceptionHelp.GenerateException(this, "InitMessages", ex);
			}
		}

		protected override void Dispose(bool disposing) {
			try {
				// Unhooking is skipped once disposed, so a second Dispose call does nothing;
				// removing handlers with new delegates works because delegates compare by target
				// and method.
				if (!IsDisposed) {
					// If disposing equals true, free any managed resources. 
					if (disposing) {
						if (_tpsCtrlEventLog != null) {
							_tpsCtrlEventLog.NewMessage -= new EventHandler(NewMessage_Received);
							_tpsCtrlEventLog.Dispose();
						}

						FPLog.RemoveChangeEventEventHandler(this, new EventHandler(NewMessage_Received));

						if (_tpsCtrlEventMessage != null)
							_tpsCtrlEventMessage.Dispose();
					}
					// base must be called after derived clean up!
					base.Dispose(disposing);
				}
			} catch (Exception ex) {
				ExceptionHelp.GenerateException(this, "Dispose", ex);
			}
		}
		#endregion Construction

		private bool eventFiredByUser(object sender, EventArgs e) {
			bool found = false;
			try {
				if (e is JogErrorArgs) {
					found = true;
					JogErrorArgs jogE = (JogErrorArgs)e;
					// A JogErrorArgs with NoError still counts as found, so it is swallowed
					// without any display.
					if (jogE.State != JogErrorState.NoError) {
						// A new jog error replaces a pending popup: the old one is acknowledged
						// first so the Welcome refresh and log reset run before the new Error
						// state.
						if (_errorMessageNotYetAcknowledge != null)
							_tpsCtrlEventMessage_Clicked_Acknowledge(null, null);
						// The jog argument is itself the displayed message; its Id and Title are
						// overwritten, so the caller's object is changed too.
						EventMessage evtMsg = (EventMessage)e;

						evtMsg.Id = string.Empty;
						evtMsg.Title = _tpsRM.GetString("COMMON_TXT_USERERRORTITLEJOGGING");
						switch (jogE.State) {
							case JogErrorState.InvalidData:
								evtMsg.Description = _tpsRM.GetString("COMMON_TXT_USERERRORINVALIDDATA");
								break;
							case JogErrorState.InvalidToolMass:
								evtMsg.Description = _tpsRM.GetString("COMMON_TXT_USERERRORINVALIDTOOLMASS");
								break;
							case JogErrorState.UnCalibrated:
								evtMsg.Description = _tpsRM.GetString("COMMON_TXT_USERERRORUNCALIBRATED");
								break;
							case JogErrorState.RobotHold:
								evtMsg.Description = _tpsRM.GetString("COMMON_TXT_USERERRORROBHOLD");
								break;
							case JogErrorState.NotActive:
								evtMsg.Description = _tpsRM.GetString("COMMON_TXT_USERERRORNOTACTIVE");
								break;
							case JogErrorState.InvalidOrientationAxis:
								evtMsg.Description = _tpsRM.GetString("COMMON_TXT_USERERRORORIENT");
								break;
							case JogErrorState.InvalidWorkObjMec:
								evtMsg.Description = _tpsRM.GetString("COMMON_TXT_USERERRORWOBJMEC");
								break;
							default:
								evtMsg.Description = _tpsRM.GetString("COMMON_TXT_USERERRORINVALIDDATA");
								break;
						}

						evtMsg.Description = evtMsg.Description + "\n" + _tpsRM.GetString("COMMON_TXT_USERERRORINFO");

						_tpsCtrlEventLog.Visible = false;
						_tpsCtrlEventMessage.Visible = true;
						_errorMessageNotYetAcknowledge = evtMsg;
						_tpsCtrlEventMessage.ShowEventWithAcknowledge(evtMsg);
						OnRefreshData(new StatusRefreshArgs(EventBarState.Error));
					}
				} else if (sender != null) {
					if (sender is DRAVEVIO.Robotics.Dcl.Rapid.Task) {
						Task task = 
							(Task)sender;
						if (e is Task.BuildStatusArgs) {
							found = true;
							Task.BuildStatusArgs buildStatus = 
								(Task.BuildStatusArgs)e;
							// Any nonzero build status is treated as a failure; only the first
							// build error is shown, and none is shown if the list is empty, though
							// a pending popup has already been acknowledged by then.
							if (buildStatus.Status != 0) {
								if (_errorMessageNotYetAcknowledge != null)
									_tpsCtrlEventMessage_Clicked_Acknowledge(null, null);
								DRAVEVIO.Robotics.Dcl.Rapid.BuildError[] buildErrors = task.GetBuildErrors();
								if (buildErrors.Length > 0) {
									// This is the same object as buildErrors[0]; its Id,
									// Description and Title are rewritten in place.
									EventMessage evtMsg = buildErrors[0];
									if (evtMsg != null) {
										evtMsg.Id = string.Empty;
										evtMsg.Description = buildErrors[0].Description+"\n"+_tpsRM.GetString("COMMON_TXT_USERERRORINFO");
										evtMsg.Title = string.Format(_tpsRM.GetString("COMMON_TXT_USERERRORTITLERAPID"), buildErrors[0].Task, buildErrors[0].Module, buildErrors[0].Line);
										_tpsCtrlEventLog.Visible = false;
										_tpsCtrlEventMessage.Visible = true;
										_errorMessageNotYetAcknowledge = evtMsg;
										_tpsCtrlEventMessage.ShowEventWithAcknowledge(evtMsg);
										OnRefreshData(new StatusRefreshArgs(EventBarState.Error));
									}
								}
							}
						}
					}
				}
			} catch (GeneralException ex) {
				ExceptionHelp.ReThrowException(this, "TpsControlPanelExeSettings", ex);
			} catch (Exception ex) {
				ExceptionHelp.GenerateException(this, "TpsControlPanelExeSettings", ex);
			}
			return found;
		}

		private void NewMessage_Received(object sender, EventArgs e) {
			try {
				//Only update UI if UI is active
				if (TpsCtrlStatusBar.Active)
				{
					// Invoke blocks the raising thread until the UI thread has handled the
					// message, and it throws if the window handle does not exist yet.
					base.Invoke(new EventHandler(NewMessage_Received_UIThread), new object[] { sender, e });
				}
			} catch (Exception ex) {
				ExceptionHelp.GenerateException(this, "NewMessage_Received", ex);
			} 
		}

		private bool NewFPLogMessage {
			get {
				bool found = false;
				try {
					if(_FPLogindex < FPLog.Count)
						found = true;
				} catch(Exception ex) {
					ExceptionHelp.GenerateException(this, "get NewFPLogMessage", ex);
				}
				return found;
			}
		}
		private EventMessage ComposeFPLogMessage() {
			try {
				// Starts with empty text so that the concatenations below never meet null; the
				// time is DateTime.MinValue.
				EventMessage e = new EventMessage(EventType.Error, EventLog.DomainType.Base, 0, new DateTime());
				e.Id = string.Empty;
				e.Title = string.Empty;
				e.Description = string.Empty;
				if(NewFPLogMessage) {
					FPLogMsg m = FPLog.Get(_FPLogindex);
					// Moves on by one entry, so when several FPLog entries arrive together the
					// others wait for the next acknowledge.
					_FPLogindex++;
					if(m.TitleResource != null)
						e.Title = _tpsRM.GetString(m.TitleResource);
					// A resource title and a literal title are joined with no separator; with both
					// set, the literal text follows the resource text directly.
					if(m.Title != null)
						e.Title = e.Title + m.Title;
					if(m.DescriptionInfoResource != null)
						e.Description = _tpsRM.GetString(m.DescriptionInfoResource);
					if(m.DescriptionInfo != null)
						e.Description = e.Description + m.DescriptionInfo;
					e.Description = e.Description + "\n" + _tpsRM.GetString("COMMON_TXT_USERERRORINFO");
					if(m.ExtendedInfoResource != null)
						e.Description = e.Description + "\n\n" + _tpsRM.GetString(m.ExtendedInfoResource);
					if(m.ExtendedInfo != null)
						e.Description = e.Description + "\n" + m.ExtendedInfo;
				}
				return e;
			} catch(Exception ex) {
				ExceptionHelp.GenerateException(this, "ComposeFPLogMessage", ex);
				// Returning null here makes the caller fall back to casting e, which fails for
				// FPLogEventArgs.
				return null;
			}
		}

		private void NewMessage_Received_UIThread(object sender, EventArgs e) {
			try {
				EventMessage composedFPLogMessage = null;
				// Composing advances the shared FPLog index, so it happens before the routing test
				// below, and only while no popup is pending; else the entry waits for the acknowledge.
				if(e is FPLogEventArgs && _errorMessageNotYetAcknowledge == null)
					composedFPLogMessage = ComposeFPLogMessage();
				// If it is not a message generated by the user (joystick reorientation) continue
				if (!eventFiredByUser(sender, e) || e is FPLogEventArgs) {
					if (_errorMessageNotYetAcknowledge == null) {
						// There is no problem. Simply display the event.
						if(composedFPLogMessage == null)
							composedFPLogMessage = (EventMessage)e;
						// Only Error pops up; ConfirmYes and ConfirmNo just refresh the log, and
						// every other type is stored in the log for its next refresh.
						switch (composedFPLogMessage.Type) {
							case EventType.Error:
								// Show the message panel.
								_tpsCtrlEventLog.Visible = false;
								_tpsCtrlEventMessage.Visible = true;
								_errorMessageNotYetAcknowledge = composedFPLogMessage;
								_tpsCtrlEventMessage.ShowEventWithAcknowledge(composedFPLogMessage);
								OnRefreshData(new StatusRefreshArgs(EventBarState.Error));
								// Note that the event message has also be added to the log in
								// addition to the popup for user attention.
								_tpsCtrlEventLog.EventLog_NewEvent(composedFPLogMessage);
								break;
							case EventType.ConfirmNo:
							case EventType.ConfirmYes:
								_tpsCtrlEventLog.EventLog_NewEventRefresh(e);
								break;
							default:
								_tpsCtrlEventLog.EventLog_NewEvent(composedFPLogMessage);
								break;
						}
					} else {
						// There is a pending acknowledge.
						// A new event has to be added before the pending acknowledge, because the
						// new event will be most upto date.

						// Add new popup to log.
						if (e is EventMessage) {
							_tpsCtrlEventLog.EventLog_NewEvent(e);
							composedFPLogMessage = (EventMessage)e;
							// These two ids auto-acknowledge the pending popup, but only while one
							// is pending; when nothing is pending they go through the normal
							// switch by type.
							if (composedFPLogMessage.Id == "10151" || composedFPLogMessage.Id == "10156") {
								// Premature shutdown or emergency stop detected. Automatic acknowledge of pop-up message shown.
								_tpsCtrlEventMessage_Clicked_Acknowledge(null, null);
							}
						}
					}
					// The tool and work-object ids are passed on to the jogging settings whether
					// or not a popup is pending, as long as a message was composed or cast above.
					if (composedFPLogMessage != null) {
						TafReflectionMessage msg = null;
						if (composedFPLogMessage.Id == "20127") {
							msg = new TafReflectionMessage("JOGGING_SETTINGS", "TOOL_CHANGED");
							TafReflector.SendTafReflectorMessage(msg);
						} else if (composedFPLogMessage.Id == "20128") {
							msg = new TafReflectionMessage("JOGGING_SETTINGS", "WORKOBJECT_CHANGED");
							TafReflector.SendTafReflectorMessage(msg);
						}
					}
				}
			} catch (Exception ex) {
				ExceptionHelp.GenerateException(this, "NewMessage_Received_UIThread", ex);
			}
		}

		private void _tpsCtrlEventLog_ClickedAnEvent(object sender, System.EventArgs e) {
			try {
				// Hide event log panel and show event message panel
				_tpsCtrlEventLog.Visible = false;
				_tpsCtrlEventMessage.Visible = true;

				TpsCtrlEventLog.EventLogArgs args = (TpsCtrlEventLog.EventLogArgs)e;
				if (_errorMessageNotYetAcknowledge != null) {
					// Equality is by id, time and type only, so a log entry matching the pending
					// error keeps the acknowledge button instead of the prev/next buttons.
					if (compareEventMessage(args.EventMessage, _errorMessageNotYetAcknowledge)) {
						_tpsCtrlEventMessage.ShowEventWithAcknowledge(_errorMessageNotYetAcknowledge);
					} else {
						setEventMessageButtons();
						_tpsCtrlEventMessage.ShowEvent(args.EventMessage);
					}
				} else {
					setEventMessageButtons();
					_tpsCtrlEventMessage.ShowEvent(args.EventMessage);
				}
			} catch (Exception ex) {
				ExceptionHelp.HandleException(this, "_tpsCtrlEventLog_ClickedAnEvent", ex);
			}
		}

		private void setEventMessageButtons() {
			try {
				//Initial state on the buttons.
				_tpsCtrlEventMessage.PrevButton = true;
				_tpsCtrlEventMessage.NextButton = true;

				if (_tpsCtrlEventLog.IsEventPrev() == false)
					_tpsCtrlEventMessage.PrevButton = false;

				if (_tpsCtrlEventLog.IsEventNext() == false)
					_tpsCtrlEventMessage.NextButton = false;
			} catch (Exception ex) {
				ExceptionHelp.GenerateException(this, "setEventMessageButtons", ex);
			}
		}
		/// <summary>
		/// Compare two messages
		/// </summary>
		/// <param name="e1">First message</param>
		/// <param name="e2">Second message</param>
		/// <returns>true if messages are equal.
		/// Messages are equal if time, id and type are equal.</returns>
		private bool compareEventMessage(EventMessage e1, EventMessage e2) {
			bool equal = false;
			try {
				// Throws NullReferenceException on a null argument; the catch reports it and the
				// messages count as unequal.
				if (e1.Id == e2.Id && e1.Time == e2.Time && e1.Type == e2.Type) {
					equal = true;
				}
			} catch (Exception ex) {
				ExceptionHelp.GenerateException(this, "compareEventMessage", ex);
			}
			return equal;
		}

		// Acknowledge button was clicked. Hide the event message panel.
		private void _tpsCtrlEventMessage_Clicked_Acknowledge(object sender, EventArgs e) {
			try {
				// Show log panel not message panel.
				_tpsCtrlEventLog.Visible = true;
				_tpsCtrlEventMessage.Visible = false;

				// Acknowledge the message and display the event log
				_errorMessageNotYetAcknowledge = null;
				OnRefreshData(new StatusRefreshArgs(EventBarState.Welcome));

				_tpsCtrlEventLog.ShowLatestEventLog();
				// The user's acknowledge shows the next waiting FPLog entry; the internal calls
				// (null sender) put up their own popup or leave it for the next acknowledge.
				if (sender != null && NewFPLogMessage)
					NewMessage_Received_UIThread(null, new FPLogEventArgs());

			} catch (Exception ex) {
				ExceptionHelp.HandleException(this, "_tpsCtrlEventMessage_Clicked_Acknowledge", ex);
			}
		}

		/// <summary>
		/// OK only hides the panel; any pending error stays unacknowledged and can be shown again
		/// with ShowError.
		/// </summary>
		private void _tpsCtrlEventMessage_Clicked_OK(object sender, EventArgs e) {
			try {
				// Show log panel not message panel.
				_tpsCtrlEventLog.Visible = true;
				_tpsCtrlEventMessage.Visible = false;
			} catch (Exception ex) {
				ExceptionHelp.HandleException(this, "_tpsCtrlEventMessage_Clicked_OK", ex);
			}
		}

		// Show event log.
		private void _tpsCtrlEventMessage_Clicked_ShowEventLog(object sender, EventArgs e) {
			try {
				// Show event log panel and hide message panel.
				_tpsCtrlEventLog.Visible = true;
				_tpsCtrlEventMessage.Visible = false;
			} catch (Exception ex) {
				ExceptionHelp.HandleException(this, "_tpsCtrlEventMessage_Clicked_ShowEventLog", ex);
			}
		}

		// Show previous event log.
		private void _tpsCtrlEventMessage_Clicked_ShowPrevLog(object sender, EventArgs e) {
			try {
				// Null at the start of the log leaves the panel unchanged; the button state is
				// recomputed only when an event is shown.
				EventMessage event_ = _tpsCtrlEventLog.GetPrevEvent();
				if (event_ != null) {
					if (_errorMessageNotYetAcknowledge != null) {
						// There is a pending acknowledge
						if (compareEventMessage(event_, _errorMessageNotYetAcknowledge)) {
							_tpsCtrlEventMessage.ShowEventWithAcknowledge(_errorMessageNotYetAcknowledge);
						} else {
							setEventMessageButtons();
							_tpsCtrlEventMessage.ShowEvent(event_);
						}
					} else {
						setEventMessageButtons();
						_tpsCtrlEventMessage.ShowEvent(event_);
					}
				}
			} catch (Exception ex) {
				ExceptionHelp.HandleException(this, "_tpsCtrlEventMessage_Clicked_ShowPrevLog", ex);
			}
		}

		// Show next event log.
		private void _tpsCtrlEventMessage_Clicked_ShowNextLog(object sender, EventArgs e) {
			try {
				EventMessage event_ = _tpsCtrlEventLog.GetNextEvent();
				if (event_ != null) {
					if (_errorMessageNotYetAcknowledge != null) {
						// There is a pending acknowledge
						if (compareEventMessage(event_, _errorMessageNotYetAcknowledge)) {
							_tpsCtrlEventMessage.ShowEventWithAcknowledge(_errorMessageNotYetAcknowledge);
						} else {
							setEventMessageButtons();
							_tpsCtrlEventMessage.ShowEvent(event_);
						}
					} else {
						setEventMessageButtons();
						_tpsCtrlEventMessage.ShowEvent(event_);
					}
				}
			} catch (Exception ex) {
				ExceptionHelp.HandleException(this, "_tpsCtrlEventMessage_Clicked_ShowNextLog", ex);
			}
		}

		#region IPendingEventHandlerObjects Members

		void IPendingEventHandlerObjects.AddPendingObject(object obj) {
			lock (_lockPendingObjects) {
				// The list is created on first use; removing before any add does nothing.
				if (_pendingObjects == null) {
					_pendingObjects = new ArrayList();
				}
				_pendingObjects.Add(obj);
			}
		}

		void IPendingEventHandlerObjects.RemovePendingObject(object obj) {
			lock (_lockPendingObjects) {
				if (_pendingObjects != null) {
					_pendingObjects.Remove(obj);
				}
			}
		}

		#endregion
	}
}
