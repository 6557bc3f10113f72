/*
 * Shows the controller's event log messages in a list view with the newest on top. The user can
 * switch the shown domain, step through messages, save every domain's events to a tab-separated
 * text file, and clear one or all logs. The first handler attached to NewMessage does a full load
 * of the ALL domain and subscribes to log, jogging and Rapid build status notifications; later
 * messages are buffered in _eventsArrived by EventLog_NewEvent and merged by ShowLog, which adds
 * only those newer than the top row and trims the oldest rows to _maxNoEvents. Saving goes through
 * _miSave_Click, which picks a folder and a free name, then OnFileDlgClose, which validates the
 * name and shows the progress window, then _saveLogFile, which writes a temporary file, copies it
 * to the controller and deletes it. The Delete menu's content and enabled state follow the user's
 * clear right, the view level in the settings file and the controller's operating mode, and are
 * rebuilt when these change.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Collections;
using System.Resources;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Settings;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.SystemInfo;
using Rapid = DRAVEVIO.Robotics.Dcl.Rapid;
using Motion = DRAVEVIO.Robotics.Dcl.Motion;
using SystemInfo = DRAVEVIO.Robotics.Dcl.SystemInfo;
using DomainType = DRAVEVIO.Robotics.Dcl.EventLog.DomainType;
using StateType = DRAVEVIO.Robotics.Dcl.Controller.StateType;

using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Globalization;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;

using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Class used for displaying event log messages.
	/// </summary>
	internal class TpsCtrlEventLog : GTPUMasterDialog, IPendingEventHandlerObjects
	{
		/// <summary>
		/// Records the object in _pendingObjects under a lock on this instance, creating the list
		/// on first use so additions from different threads are not lost.
		/// </summary>
		void IPendingEventHandlerObjects.AddPendingObject(System.Object obj)
		{
			lock(this)
			{
				if (_pendingObjects == null)
				{
					_pendingObjects = new System.Collections.ArrayList();
				}
				_pendingObjects.Add(obj);
			}
		}
		/// <summary>
		/// Removes the object under the same lock; if nothing was ever added the list is still null
		/// and the call does nothing.
		/// </summary>
		void IPendingEventHandlerObjects.RemovePendingObject(object obj)
		{
			lock(this)
			{
				if (_pendingObjects != null)
				{
					_pendingObjects.Remove(obj);
				}
			}
		}
		/// <summary>
		/// The values are used directly as image list indexes, so their order must match the order
		/// in which the constructor adds the error, warning and information images (0, 1, 2).
		/// </summary>
		private enum IndexForImages
		{
			ErrorImage,
			WarningImage,
			InfoImage
		};

		#region constants

		private const  int     _MAX_NUMBER_LIST					 = 9; 		//the maximum number of messages to load per click = 9
		private const string _stSpacesBtwnClmnsInLogFile		 = "\t"; 	// the string is used to separate columns in eventLog-file
		/// <summary>
		/// Key under which OnFileDlgClose stores, and _miSave_Click reads back, the last folder a
		/// log was saved to, in the settings section named after this control's type.
		/// </summary>
		private const string LASTPATHTAG = "LASTPATH";
		// error codes returned by the controller
		private const int ERR_INVALID_MECHUNIT		= -1073436668;
		/// <summary>
		/// ERR_FS_FILE_EXIST and ERR_FS_READ_ONLY_FILE select the short save-failed message in
		/// _saveLogFile; ERR_NO_DELETE_ACCESS selects the access-denied box in both delete answer
		/// handlers.
		/// </summary>
		private const int ERR_FS_FILE_EXIST			= -1073438716;
		private const int ERR_FS_READ_ONLY_FILE		= -1073478139;
		private const int ERR_NO_DELETE_ACCESS		= -1073445867;
		#endregion //constants

		#region private member data
		/// <summary> temporary storage for pending objects </summary>
		private System.Collections.ArrayList	_pendingObjects				= null;
		/// <summary> save Rapid build status event handler task </summary>
		private System.Collections.ArrayList	_rapidTasks					= null;
		// the available domains on the IRC5.
		private EventLog.DomainType[]			_domains					= null;
		// the eventLog object.
		private EventLog						_eventLog					= null;
		// events which has arrived but haven't been loaded into the UI.
		private EventList						_eventsArrived				= null;
		// the fileSystem object, used for saving event log file.
		private FileSystem						_dclFileSystem				= null;
		// the controller object.
		private Controller						_dclController				= null;
		private Motion.Motion					_dclMotion					= null;
		private Jogging							_dclJogging					= null;
		// used to check if we sign is chaning due to that RobotWare has started.
		private Controller.StateType			_state;
		private	Rapid.Rapid						_dclRapid					= null;
		// the filter applied when viewing an eventLog
		private EventLog.DomainType				_latestUsedEventLogFilter	= DomainType.ALL;

		//right click menu items
		private MenuItem                        _cmdBarMenuItem				= null;
		private MenuItem                        _miDeleteLog                = null;
		private MenuItem                        _miDeleteAllLogs            = null;
		private GTPUSaveFileDialog				_saveFileDialog				= null;
		private ListView						_listView					= null;
		private System.Windows.Forms.Label		_helpLabel;
		private ColumnHeader					_colIO;
		private ColumnHeader					_colMessage;
		private ColumnHeader					_colDate;
		private MenuItem						_miSave;
		private MenuItem						_miDelete;
		private MenuItem						_miRefresh;
		private MenuItem						_miView;

		/// <summary>
		/// Index in _listView.Items of the message last opened; -1 until an item is activated,
		/// which makes IsEventPrev and IsEventNext both false. Row 0 is the top row, the newest
		/// message.
		/// </summary>
		private int								_currentSelectedEventMessageIndex;
		private TpsResourceManager				_tpsRM						= null;
		private ImageList						_imageList					= null;
		/// <summary>
		/// Full target path chosen in the save dialog; set by OnFileDlgClose and used by
		/// _saveLogFile as the destination on the controller.
		/// </summary>
		private string                         _logFileName;
		/// <summary>
		/// Upper bound both for rows kept in the list view and for messages buffered between
		/// refreshes; set to 1000 by the static constructor.
		/// </summary>
		private static int						_maxNoEvents;


		/// <summary>
		/// True while the first NewMessage subscriber triggers the initial load; the two new-event
		/// handlers ignore messages in that window, and ShowLog returns early unless it is the very
		/// first load.
		/// </summary>
		private bool							_connectingEvents;
		/// <summary>
		/// True until ShowLog has done its first full read, which forces that first call to clear
		/// and reload instead of merging the buffer.
		/// </summary>
		private bool							_firstTime;
		/// <summary>
		/// Created by OnFileDlgClose, advanced by _saveLogFile once per saved event and disposed by
		/// _onSaveLogFileReady.
		/// </summary>
		private TpsCtrlProgressWnd 	_progressBar;
		TpsFPSystemSettings		_tpsFPSystemSettings = null;
		private string					_uasViewLevel = string.Empty;
		/// <summary>
		/// Result of the UAS_EVENTLOG_CLEAR check; null selects the access-denied menu wiring in
		/// the constructor and the view-level rules in the menu and operating-mode handlers.
		/// </summary>
		private Controller.Grant		_grantCLEAR = null;

		internal  bool SaveLogFile;
		#endregion										// private member data

		#region constructors
		/// <summary>
		/// Constructor for TpsCtrlEventLog. Initialise member data, controls etc.
		/// </summary>
		/// <exception> thrown if failing to create an instance of TpsCtrlEventLog. </exception>
		public TpsCtrlEventLog (Controller.StateType state)
		{
			try
			{
				_state									= state;
				_tpsRM									= new TpsResourceManager();
				SystemInfo.SystemInfo.Init(TpsCultureInfo.GetLanguage());
				_dclFileSystem							= null;
				_dclMotion								= null;
				_saveFileDialog							= null;
				_imageList								= new ImageList();
				this._currentSelectedEventMessageIndex	= -1;
				_connectingEvents						= false;

				// InitializeComponent reads column captions from _tpsRM, so the resource manager
				// must exist before this call; the menu texts set below replace its fixed English
				// defaults.
				InitializeComponent();
				_miSave.Text							= _tpsRM.GetString("STBEVT_TXT_SAVEALL");
				_miRefresh.Text							= _tpsRM.GetString("STBEVT_TXT_REFRESH");
				_miView.Text							= _tpsRM.GetString("STBEVT_TXT_VIEW");
				_helpLabel.Text							= _tpsRM.GetString("STBEVT_TXT_INFO");
				_listView.View	 = View.Details;
				// The three images are added in IndexForImages order: error, warning, information.
				Image img;
				img = _tpsRM.GetImage("tpu-error16.png");
				_imageList.Images.Add(img);
				img = _tpsRM.GetImage("tpu-waringSign16.png");
				_imageList.Images.Add(img);
				img = _tpsRM.GetImage("tpu-information16.png");
				_imageList.Images.Add(img);
				_listView.SmallImageList = _imageList;
				_domains								= EventLog.GetEnabledDomains();

				// One View submenu item is added per enabled domain, in _domains order;
				// OnDomain_Click relies on that order to map a menu position back to a domain. The
				// first item starts checked.
				if(_domains!=null)
				{
					foreach(EventLog.DomainType domain in _domains)
					{
						_cmdBarMenuItem = new MenuItem();
						_cmdBarMenuItem.Text = EventLog.GetEventLogDescription(domain);
						_cmdBarMenuItem.Click += new EventHandler(this.OnDomain_Click);
						_miView.MenuItems.Add(_cmdBarMenuItem);
					}
					if(_miView.MenuItems.Count>0)
					{
						_miView.MenuItems[0].Checked = true;
					}
				}

				// Buffer for messages that arrive between refreshes; its SyncRoot guards both
				// EventLog_NewEvent and ShowLog.
				_eventsArrived							= new EventList();
				EventLog.StartSeqNoFromBeginning();
				// The shared EventLog starts on the ALL domain; ShowLog later switches its Domain
				// to the chosen filter, and both delete handlers act on whatever domain it holds.
				_eventLog								= new EventLog(DomainType.ALL);
				_firstTime								= true; //first click on the eventlog link/item

				// Jogging errors are only hooked up when the controller is not in motors-off state
				// at construction. An invalid mechanical unit error leaves _dclJogging null and is
				// otherwise ignored; any other error is rethrown.
				if (_state != StateType.MOTORSOFF)
				{
					try
					{
						_dclJogging							= Jogging.CreateDclJogging(); // used to print Error messages regarding jogging.
					}
					catch(GeneralException ex)
					{
						if(ex.HResult != ERR_INVALID_MECHUNIT)
						{
							ExceptionHelp.ReThrowException(this,"TpsCtrlEventLog",ex);
						}
					}
				}

				_rapidTasks								= new ArrayList(); //save build status event handler tasks
				_dclController							= new Controller();
				// Operating mode changes keep the Delete menu's enabled state current through
				// DclController_OperatingModeChangeUI.
				_dclController.OperatingModeChange += new Controller.OperatingModeChangeHandler(DclController_OperatingModeChange);
				_tpsFPSystemSettings = new TpsFPSystemSettings(string.Empty);

				// With a null grant both delete items are wired to uas_log, which only shows an
				// access-denied box, and the Delete submenu is filled only for the Powerview view
				// level.
				_grantCLEAR = _dclController.CheckUASRights("UAS_EVENTLOG_CLEAR");
				_uasViewLevel = _tpsFPSystemSettings.GetProperty("UASViewLevel", "level");

				_miDeleteLog			= new MenuItem();
				_miDeleteAllLogs			= new MenuItem();

				if (_grantCLEAR == null)
				{
					_miDeleteLog.Text = _tpsRM.GetString("STBEVT_TXT_DELETELOG");
					_miDeleteLog.Click += new EventHandler(this.uas_log);

					_miDeleteAllLogs.Text = _tpsRM.GetString("STBEVT_TXT_DELETEALLLOGS");
					_miDeleteAllLogs.Click += new EventHandler(this.uas_log);

					//If the userview is power user, new menu item will be added their.
					if(_uasViewLevel.Equals(UASViewLevelTypes.Powerview.ToString() ) )
					{
						_miDelete.MenuItems.Add(_miDeleteLog);
						_miDelete.MenuItems.Add(_miDeleteAllLogs);
						_miDelete.Text       = _tpsRM.GetString("STBEVT_TXT_DELETE");
						// Delete is disabled while the controller is in Init operating mode.
						_miDelete.Enabled    = ( _dclController.OperatingMode == Controller.OperatingModeType.Init ? false : true );
					}
					else
					{
						// Outside Powerview the Delete menu stays in the bar but with empty text,
						// disabled and without sub-items.
						_miDelete.Text = "";
						_miDelete.Enabled = false;
					}
				}
				else
				{
					// With a grant the items open the yes/no confirmation boxes whose answers
					// clear the log, regardless of view level.
					_miDeleteLog.Text       = _tpsRM.GetString("STBEVT_TXT_DELETELOG");
					_miDeleteLog.Click += new EventHandler(this.Delete_log);
					_miDelete.MenuItems.Add(_miDeleteLog);
					_miDeleteAllLogs.Text       = _tpsRM.GetString("STBEVT_TXT_DELETEALLLOGS");
					_miDeleteAllLogs.Click += new EventHandler(this.Delete_all_logs);
					_miDelete.MenuItems.Add(_miDeleteAllLogs);
					_miDelete.Text       = _tpsRM.GetString("STBEVT_TXT_DELETE");
					_miDelete.Enabled    = ( _dclController.OperatingMode == Controller.OperatingModeType.Init ? false : true );
				}
				// Settings file changes re-run the view-level logic in TpsCtrlEventLog_UpdateMenu;
				// Dispose unsubscribes the same category.
				TafReflector.SubscribeCategory(this, new TafReflectorEventHandler(this.TpsCtrlEventLog_UpdateMenu), "XML_FILE_CHANGED");
				base.Name = "EventLog";
			}
			catch(GeneralException gex)
			{
				// GeneralException is passed on through ReThrowException; anything else is wrapped
				// by GenerateException.
				ExceptionHelp.ReThrowException(this,"TpsCtrlEventLog",gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"TpsCtrlEventLog",ex);
			}
		}

		/// <summary>
		/// Rebuilds the Delete submenu only in the null-grant case, since only that case depends on
		/// the view level; with a grant the menu is left as the constructor built it.
		/// </summary>
		private void TpsCtrlEventLog_UpdateMenu(object sender, TafReflectionMessage msg)
		{
			try
			{
				if( _grantCLEAR == null )
				{
					_uasViewLevel = _tpsFPSystemSettings.GetProperty("UASViewLevel", "level");
					// Both items are removed first so that re-adding them for Powerview never
					// duplicates them, and switching away from Powerview leaves the submenu empty.
					_miDelete.MenuItems.Remove(_miDeleteLog);
					_miDelete.MenuItems.Remove(_miDeleteAllLogs);

					//If the userview is power user, new menu item will be added their.
					if(_uasViewLevel.Equals(UASViewLevelTypes.Powerview.ToString() ) )
					{
						_miDelete.MenuItems.Add(_miDeleteLog);
						_miDelete.MenuItems.Add(_miDeleteAllLogs);
						_miDelete.Text       = _tpsRM.GetString("STBEVT_TXT_DELETE");
						_miDelete.Enabled    = ( _dclController.OperatingMode == Controller.OperatingModeType.Init ? false : true );
					}
					else
					{
						_miDelete.Text = "";
						_miDelete.Enabled = false;
					}
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this,"TpsCtrlEventLog_EnabledChanged",gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"TpsCtrlEventLog_EnabledChanged",ex);
			}
		}

		/// <summary>
		/// Static constructor initalising static member data.
		/// </summary>
		static TpsCtrlEventLog()
		{
			_maxNoEvents = 1000;	// default number
			if(_maxNoEvents>1000)
			{
				_maxNoEvents = 1000;
			}
		}
		#endregion //constructors

		#region public events
		internal event EventHandler NewMessage
		{
			add
			{
				try
				{
					// the first time it's registered the first messages are read.
					if(_newMessage==null)
					{
						// Only the first subscriber is stored in _newMessage, so this block runs
						// once; _connectingEvents makes the event handlers drop messages while
						// ShowEventLog does the initial full load.
						_newMessage += value;
						_connectingEvents = true;
						ShowEventLog();
						_connectingEvents = false;
					}
					// Every subscriber, first or later, receives new log messages, and outside
					// motors-off state also jog errors and Rapid build status changes.
					_eventLog.NewMsg += value;
					if(_state != StateType.MOTORSOFF)
					{
						if(_dclJogging!=null)
						{
							_dclJogging.JogError += value;
						}

						// The Rapid object is made on the first add; every add appends its own
						// tasks, hooked to this handler, and all are unhooked and disposed
						// together on remove.
						if(_dclRapid == null)
						{
							_dclRapid = new Rapid.Rapid();
						}
						if(_dclRapid != null)
						{
							Rapid.TaskInfo[] taskInfoArr = _dclRapid.Tasks;
							if(taskInfoArr.Length > 0)
							{
								// firstNew marks where this add's tasks begin, so only they get
								// the handler; e.g. with 2 tasks from an earlier add and 3 now,
								// GetRange(2, 3) hooks just the 3 new ones and earlier tasks are
								// not subscribed twice.
								int firstNew = _rapidTasks.Count;
								Rapid.Task task;
								foreach(Rapid.TaskInfo taskInfo in taskInfoArr)
								{
									task = new Rapid.Task(taskInfo);
									if(task != null)
									{
										_rapidTasks.Add(task);
									}
								}

								foreach(Rapid.Task rapidTask in _rapidTasks.GetRange(firstNew, _rapidTasks.Count - firstNew))
								{
									rapidTask.BuildStatus += value;
								}
							}
						}
					}
				}
				catch(GeneralException gex)
				{
					ExceptionHelp.ReThrowException(this, "Add NewMessage", gex);
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(this,"Add NewMessage", ex);
				}
			}
			remove
			{
				try
				{
					// _newMessage itself is not changed here, so a later add does not repeat the
					// initial load.
					_eventLog.NewMsg	-= value;
					if(_dclJogging!=null)
					{
						_dclJogging.JogError -= value;
					}
					if( _rapidTasks != null )
					{
						foreach(Rapid.Task task in _rapidTasks)
						{
							task.BuildStatus -= value;
							task.Dispose();
						}
						_rapidTasks.Clear();
					}
				}
				catch(GeneralException gex)
				{
					ExceptionHelp.ReThrowException(this, "Remove NewMessage", gex);
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(this,"Remove NewMessage", ex);
				}
			}
		}

		event EventHandler _newMessage;

		public event EventHandler ClickedAnEvent;
		#endregion //public events

		#region public methodes
		/// <summary>
		/// True when an item has been opened and it is not the top row; at index -1 or 0 there is
		/// no earlier row.
		/// </summary>
		public bool IsEventPrev()
		{
			bool res = false;
			try
			{
				if ((_listView.Items.Count > 0) && (_currentSelectedEventMessageIndex > 0))
				{
					res = true;
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"IsEventPrev",ex);
			}
			return res;
		}
		/// <summary>
		/// True when an item has been opened and it is above the last row; e.g. with 5 rows only
		/// indexes 0 to 3 have a next row.
		/// </summary>
		public bool IsEventNext()
		{
			bool res = false;
			try
			{
				if ((_listView.Items.Count > 0) && (_currentSelectedEventMessageIndex >= 0) && (_currentSelectedEventMessageIndex < _listView.Items.Count - 1))
				{
					res = true;
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"IsEventNext",ex);
			}
			return res;
		}
		/// <summary>
		/// Moves the selection one row up, towards newer messages, and returns that row's message;
		/// returns null and leaves the index unchanged when IsEventPrev would be false.
		/// </summary>
		public EventMessage GetPrevEvent()
		{
			EventMessage em = null;
			try
			{
				if ((_listView.Items.Count > 0) && (_currentSelectedEventMessageIndex > 0))
				{
					ListViewItem lvItem = _listView.Items[_currentSelectedEventMessageIndex - 1];
					_currentSelectedEventMessageIndex--;
					em = (EventMessage)lvItem.Tag;
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"GetPrevEvent",ex);
			}
			return em;
		}
		/// <summary>
		/// Moves one row down, towards older messages; e.g. at index 2 of 5 rows it returns row 3
		/// and sets the index to 3.
		/// </summary>
		public EventMessage GetNextEvent()
		{
			EventMessage em = null;
			try
			{
				if ((_listView.Items.Count > 0) && (_currentSelectedEventMessageIndex >= 0) && (_currentSelectedEventMessageIndex < _listView.Items.Count - 1))
				{
					ListViewItem lvItem = _listView.Items[_currentSelectedEventMessageIndex + 1];
					_currentSelectedEventMessageIndex++;
					em = (EventMessage)lvItem.Tag;
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"GetNextEvent",ex);
			}
			return em;
		}

		/// <summary>
		/// New message is received by event, store it and if correct domain refresh eventLog.
		/// </summary>
		/// <param name="e">New message as EventMessage.</param>
		public void EventLog_NewEvent(EventArgs e)
		{
			try
			{
				if(this._connectingEvents)
				{
					return;
				}
				// The argument must be an EventMessage; any other type throws
				// InvalidCastException, which the catch hands to GenerateException.
				EventMessage em = (EventMessage)e;

				// Messages outside the current filter are dropped, because choosing another filter
				// makes ShowLog reread that domain from the controller anyway.
				if( (_latestUsedEventLogFilter == DomainType.ALL) || (em.Domain == _latestUsedEventLogFilter) )
				{
					// Refresh is enabled to show that buffered messages are waiting for ShowLog.
					_miRefresh.Enabled = true;
					lock(_eventsArrived.SyncRoot)
					{
						// Messages are accepted while the buffer holds no more than _maxNoEvents
						// entries, so it can reach one more than the limit; further arrivals are
						// dropped until ShowLog clears it, and a buffer over the limit makes
						// ShowLog do a full reload instead of a merge.
						if(_eventsArrived.Count <= _maxNoEvents)
						{
							_eventsArrived.Add(em);
						}
					}
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"EventLog_NewEvent",ex);
			}
		}

		/// <summary>
		/// New message is received by event, store it and refresh eventLog.
		/// </summary>
		/// <param name="e">New message as EventMessage.</param>
		public void EventLog_NewEventRefresh(EventArgs e)
		{
			try
			{
				if(this._connectingEvents)
				{
					return;
				}
				// Buffers the message through EventLog_NewEvent first, then, for a matching
				// domain, merges it into the list at once and disables Refresh because nothing is
				// left pending.
				EventLog_NewEvent(e);
				EventMessage em = (EventMessage)e;
				if( (_latestUsedEventLogFilter == DomainType.ALL) || (em.Domain == _latestUsedEventLogFilter) )
				{
					_miRefresh.Enabled = false;
					ShowLog(_latestUsedEventLogFilter);
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"EventLog_NewEventRefresh",ex);
			}
		}

		/// <summary>
		/// Returns the last used domain.
		/// </summary>
		public EventLog.DomainType LatestUsedEventLogFilter
		{
			get
			{
				return _latestUsedEventLogFilter;
			}
		}

		/// <summary>
		/// Shows the eventLog.
		/// </summary>
		public void ShowEventLog()
		{
			try
			{
				// Requests the ALL domain; ShowLog does a full read only if that differs from the
				// current filter or nothing has been loaded yet, otherwise it merges the buffer.
				ShowLog(EventLog.DomainType.ALL);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this,"ShowEventLog",gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"ShowEventLog",ex);
			}
		}

		/// <summary>
		/// Shows the eventLog of the last used domain.
		/// </summary>
		public void ShowLatestEventLog()
		{
			try
			{
				_miRefresh.Enabled = false;
				ShowLog(_latestUsedEventLogFilter);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this,"ShowLatestEventLog",gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"ShowLatestEventLog",ex);
			}
		}
		#endregion //public methodes

		#region protected methods

		/// <summary>
		/// Sends message when chosen an Event in ListView.
		/// </summary>
		/// <param name="e">EventLogArgs</param>
		protected virtual void SendClickedAnEvent(EventLogArgs e)
		{
			try
			{
				// Subscriber exceptions are passed to HandleException instead of reaching the list
				// view's activation handler.
				if (ClickedAnEvent != null)
				{
					ClickedAnEvent(this, e);
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "SendClickedAnEvent", ex);
			}
		}

		#endregion //protected methods

		#region private methodes
		/// <summary>
		/// Loads the events of the given domain into the list view.
		/// Only the newly arrived events are added when the domain is unchanged.
		/// </summary>
		/// <param name="eventFilter">The domain to show.</param>
		private void ShowLog(EventLog.DomainType eventFilter)
		{
			try
			{
				// During the initial load triggered by NewMessage only the very first call gets
				// through; a later call made while _connectingEvents is set returns without
				// touching the list.
				if(!_firstTime && _connectingEvents)
				{
					return;
				}
				EventList eventList;
				// The buffer lock is held for the whole update, so messages arriving meanwhile
				// wait instead of landing between the merge and the Clear at the end and being
				// lost.
				lock(_eventsArrived.SyncRoot)
				{
					// Merge path: same filter as last time, not the first load, and a buffer
					// within the limit. Otherwise the list is cleared and the domain is reread
					// from the controller.
					if(!_firstTime && _latestUsedEventLogFilter == eventFilter && _eventsArrived.Count <= _maxNoEvents)
					{
						// eventList refers to _eventsArrived itself, so the RemoveRange below
						// trims the buffer directly.
						eventList = _eventsArrived;
						if(_listView.Items.Count > 0)
						{
							// skip the arrived events that are already shown
							int topSeqNo = ((EventMessage)_listView.Items[0].Tag).SequenceNumber;
							// Row 0 holds the newest shown message; leading buffered messages
							// whose sequence number is not above it are dropped. E.g. top 120 and
							// buffer 118, 119, 121 give lastShownIndex 1 and leave only 121. The
							// scan stops at the first newer entry.
							int lastShownIndex = -1;
							int arrivedCount = eventList.Count;
							for(int i=0; i<arrivedCount; i++)
							{
								if(topSeqNo < ((EventMessage)eventList[i]).SequenceNumber)
								{
									break;
								}
								lastShownIndex = i;
							}
							if(lastShownIndex >= 0)
							{
								eventList.RemoveRange(0, lastShownIndex + 1);
							}
						}
						// Rows needed after the merge are counted before inserting, and the
						// surplus is removed from the bottom, where the oldest messages are; e.g.
						// 995 rows and 10 new give 1005, so the 5 rows at indexes 994 down to 990
						// go.
						int totalCount = eventList.Count + _listView.Items.Count;
						if(totalCount > _maxNoEvents)
						{
							// remove the oldest events from the bottom of the list
							int removeCount = totalCount - _maxNoEvents;
							// SuspendLayout and ResumeLayout bracket the removals so the list is
							// laid out once, and Invalidate forces a repaint.
							_listView.SuspendLayout();
							int itemCount = _listView.Items.Count;
							for(int i=itemCount-1; i>=itemCount-removeCount; i--)
							{
								_listView.Items.RemoveAt(i);
							}
							_listView.ResumeLayout();
							_listView.Invalidate();
						}
					}
					else
					{
						// Full path: the filter and the shared EventLog's Domain are switched
						// before GetEvents so the read returns only the chosen domain, and
						// _firstTime is cleared so later calls may merge.
						_listView.Items.Clear();
						_miRefresh.Enabled = false;
						_latestUsedEventLogFilter = eventFilter;
						_eventLog.Domain = eventFilter;
						eventList = _eventLog.GetEvents();
						_firstTime = false;
					}
					// SYSTEM is always reread through a separate EventLog, disposed afterwards,
					// replacing whatever either path produced, and Refresh is left enabled rather
					// than disabled.
					if(eventFilter == DomainType.SYSTEM)
					{
						EventLog domainLog = new EventLog(eventFilter);
						try
						{
							_listView.Items.Clear();
							_miRefresh.Enabled = true;
							_latestUsedEventLogFilter = eventFilter;
							domainLog.Domain = eventFilter;
							eventList = domainLog.GetEvents();
						}
						finally
						{
							if(domainLog != null)
							{
								domainLog.Dispose();
							}
						}
					}
					// Each message is inserted at row 0, so the last entry of eventList ends up on
					// top; the message is kept in Tag for navigation, activation and the sequence
					// check above. Times use an invariant-culture yyyy-MM-dd HH:mm:ss format.
					foreach(EventMessage em in eventList)
					{
						ListViewItem lvItem = new ListViewItem(em.Id);
						lvItem.Tag = em;
						lvItem.ImageIndex = getEventMessageIconIndex(em.Type);
						lvItem.SubItems.Add(em.Title);
						lvItem.SubItems.Add(em.Time.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
						_listView.Items.Insert(0, lvItem);
					}
					// The buffer is emptied on both paths: merged entries are now shown, and a
					// full read already includes them.
					_eventsArrived.Clear();
				}
				// The caption appends the shown domain's description to the menu title.
				this.Text = _tpsRM.GetString("VIEWEVT_TXT_TAF_ABBMENU") + " - " + EventLog.GetEventLogDescription(eventFilter);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this,"ShowLog",gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"ShowLog",ex);
			}
		}

		/// <summary>
		/// Climbs the parent chain to the first ancestor at least 640 by 390 pixels and returns it
		/// as the owner for message boxes and the save dialog.
		/// </summary>
		private Control _getTabControl()
		{
			Control tabControl = null;
			try
			{
				tabControl = this.Parent;
				//find the tab control
				while(tabControl.Width < 640 || tabControl.Height < 390)
				{
					tabControl = tabControl.Parent;
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"_getTabControl",ex);
			}
			return tabControl;
		}
		private void _saveLogFile()
		{
			// tmpPath is declared outside both try blocks so the outer finally can delete a
			// temporary file left behind by any failure.
			string tmpPath = string.Empty;
			try
			{
				try
				{
					string stSeqNo		= _tpsRM.GetString("STBEVT_TXT_LOGFILECLMNSEQNO");
					string stDomain		= _tpsRM.GetString("STBEVT_TXT_LOGFILECLMNDOMAIN");
					string stCode		= _tpsRM.GetString("STBEVT_TXT_LOGFILECLMNCODE");
					string stTitle		= _tpsRM.GetString("STBEVT_TXT_LOGFILECLMNTITLE");
					string stDate		= _tpsRM.GetString("STBEVT_TXT_LOGFILECLMNDATE");
					string stMsgType    = _tpsRM.GetString("STBEVT_TXT_LOGFILECLMNTYPE");
					string stArgsType   = _tpsRM.GetString("STBEVT_TXT_LOGFILECLMNARGS");

					string stVersionName;	string stVersionNumber;	string dateStr;	string locPathStr;

					// Events of every enabled domain except ALL are collected up front, each
					// domain's events kept together in _domains order.
					EventList		elAll							= GetAllEvents();
					string ipAddress = string.Empty;
					string macAddress = string.Empty;
					string subnetMask = string.Empty;
					// When the controller has no name its IP address is written instead; if
					// reading the IP settings fails, the name stays empty.
					string controllerName  = _dclController.Name;
					if(controllerName == string.Empty)
					{
						try
						{
							_dclController.GetIPSettings(ref ipAddress, ref macAddress, ref subnetMask);
						}
						catch(GeneralException )
						{
							//ignore
						}
						controllerName = ipAddress;
					}
					string controllerID = string.Empty;
					// Off WinCE the temporary file goes in the controller's INTERNAL directory and
					// the controller id is written as N/A; on WinCE it goes in \Temp and the real
					// controller id is written.
					if(Environment.OSVersion.Platform != System.PlatformID.WinCE)
					{
						using (Controller tmpController = new Controller())                  // Get the path name for the temporary save file
						{
							string tempPath = "";	// the path name of event log
							tmpController.GetEnvVariable("INTERNAL", ref tempPath);
							tmpPath = tempPath + "\\logFile.log";
						}
						controllerID = "N/A";
					}
					else
					{
						tmpPath = "\\Temp\\logFile.log";
						controllerID = _dclController.Id;
					}

					// Opened in append mode; the file is deleted after every save attempt, so each
					// save normally starts from an empty file.
					StreamWriter sw = new StreamWriter(tmpPath, true);
					try
					{
						// headline
						sw.AutoFlush = true;
						// Header block: title, controller time, system name, controller name and
						// id, each label separated from its value by a tab.
						sw.WriteLine(_tpsRM.GetString("STBEVT_TXT_LOGFILETITLE"));
						sw.WriteLine(_tpsRM.GetString("STBEVT_TXT_LOGFILEDATE") + _stSpacesBtwnClmnsInLogFile + _dclController.Time.ToString("yyyy-MM-dd HH:mm:ss"));
						sw.WriteLine(_tpsRM.GetString("STBEVT_TXT_LOGFILESYSNAME") + _stSpacesBtwnClmnsInLogFile + _dclController.SystemName);
						sw.WriteLine(_tpsRM.GetString("STBEVT_TXT_LOGFILECTRLNAME") + _stSpacesBtwnClmnsInLogFile + controllerName);
						sw.WriteLine(_tpsRM.GetString("STBEVT_TXT_LOGFILECTRLID") + _stSpacesBtwnClmnsInLogFile + controllerID);
						sw.WriteLine();

						// rapidware
						_dclController.GetRobotWareVersion(out stVersionName, out stVersionNumber, out dateStr, out locPathStr);
						// Next come the RobotWare version, the base module block, the add-on
						// module block and the additional options block, each built by a Compose
						// method.
						sw.WriteLine(_tpsRM.GetString("STBEVT_TXT_LOGFILERBTWARE") + _dclController.VersionName);
						sw.WriteLine(ComposeModuleOptionsSection(ModuleType.BaseModule));
						sw.WriteLine();

						// used options
						sw.WriteLine(ComposeModuleOptionsSection(ModuleType.AddOnModule));
						sw.WriteLine();
						sw.WriteLine(ComposeAdditionalOptionsSection());

						// One column title row, padded like the event rows, is repeated under
						// every domain heading.
						string titles = FormatMsg(stSeqNo, stMsgType, stDomain, stCode, stTitle, stDate, _tpsRM.GetString("STBEVT_TXT_LOGFILECLMNDESCRIPTION"), stArgsType);

						//first of all the events for the domain ALL
						EventLog elSystem = new EventLog(DomainType.ALL);
						// The ALL domain is written first from its own EventLog, which is disposed
						// even if writing fails.
						try
						{
							sw.WriteLine();
							string info = string.Format(_tpsRM.GetString("STBEVT_TXT_LOGFILENEWDOMAIN"), EventLog.GetEventLogDescription(DomainType.ALL));
							sw.WriteLine(info);
							sw.WriteLine(titles);
							foreach(EventMessage em in elSystem.GetEvents())
							{
								sw.WriteLine(FormatMsg(em.SequenceNumber, em));
							}
						}
						finally
						{
							if(elSystem != null)
							{
								elSystem.Dispose();
							}
						}
						// latestDomain starts as UNKNOWN so the first event always writes a
						// heading; afterwards a heading is written whenever the domain changes,
						// which works because GetAllEvents returns each domain's events together.
						DomainType latestDomain = DomainType.UNKNOWN;
						foreach(EventMessage em in elAll)
						{
							// The progress bar advances one step per event and wraps to 0 on
							// reaching its maximum, so a log with more events than the bar's range
							// keeps cycling.
							if(_progressBar._pBar.Value>=_progressBar._pBar.Maximum)
							{
								_progressBar._pBar.Value = 0;
							}
							else
							{
								_progressBar._pBar.Value = _progressBar._pBar.Value+1;
							}
							if (em.Domain != latestDomain)
							{
								sw.WriteLine();	// blank line before next domain
								string info = string.Format(_tpsRM.GetString("STBEVT_TXT_LOGFILENEWDOMAIN"), EventLog.GetEventLogDescription(em.Domain));
								sw.WriteLine(info);
								sw.WriteLine(titles);
								latestDomain = em.Domain;
							}
							sw.WriteLine(FormatMsg(em.SequenceNumber, em));
						}
					}
					finally
					{
						sw.Close();	// important to flush all written text before moving and delete the file!
					}
					// The finished file is copied to the chosen path through the controller file
					// system opened in OnFileDlgClose, then the local copy is removed.
					_dclFileSystem.SaveFile(tmpPath, _logFileName);
					File.Delete(tmpPath);
				}
				catch(GeneralException dcle)
				{
					// File-exists and read-only errors show the short save-failed message; any
					// other controller error is traced and shown with its message text.
					if(dcle.HResult == ERR_FS_FILE_EXIST || dcle.HResult == ERR_FS_READ_ONLY_FILE)
					{
						GTPUMessageBox.Show(_getTabControl(), null, string.Format(_tpsRM.GetString("STBEVT_TXT_SAVELOGFAILEDMSG"), _logFileName), _tpsRM.GetString("STBEVT_TXT_SAVELOGFAILEDTITLE"), MessageBoxIcon.Error, MessageBoxButtons.OK);
					}
					else
					{
						ExceptionHelp.TraceHandledSystemExceptions(this, "_saveLogFile", dcle);
						GTPUMessageBox.Show(_getTabControl(), null, string.Format(_tpsRM.GetString("STBEVT_TXT_SAVELOGFAILEDMSG2"), _logFileName, dcle.Message), _tpsRM.GetString("STBEVT_TXT_SAVELOGFAILEDTITLE"), MessageBoxIcon.Error, MessageBoxButtons.OK);
					}
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(this,"_saveLogFile",ex);
				}
			}
			finally
			{
				// _dclFileSystem is disposed and cleared after every attempt, so OnFileDlgClose
				// must create a new one before the next save.
				if(_dclFileSystem!=null)
				{
					_dclFileSystem.Dispose();
				}
				_dclFileSystem = null;
				if (System.IO.File.Exists (tmpPath))
				{
					System.IO.File.Delete(tmpPath);
				}
			}
		}

		/// <summary>
		/// Builds one tab-separated line with left-aligned padded columns: 10 for sequence number,
		/// 4 type, 20 domain, 8 code, 40 title and 20 date, then description and arguments
		/// unpadded. E.g. seqNo "42" gets 8 spaces before its tab; longer values are not cut.
		/// </summary>
		private string FormatMsg(string seqNo, string msgType, string domain, string id, string title, string date, string descr, string args)
		{
			string msg = string.Empty;
			try
			{
				msg = string.Format("{0, -10}" + _stSpacesBtwnClmnsInLogFile + "{1, -4}" + _stSpacesBtwnClmnsInLogFile + "{2, -20}" + _stSpacesBtwnClmnsInLogFile + "{3, -8}" + _stSpacesBtwnClmnsInLogFile + "{4, -40}" + _stSpacesBtwnClmnsInLogFile + "{5, -20}" + _stSpacesBtwnClmnsInLogFile + "{6}" + _stSpacesBtwnClmnsInLogFile + "{7}", seqNo, msgType, domain, id, title, date, descr, args);
			}
			catch(FormatException fex)
			{
				// If formatting throws a FormatException the same fields are written without
				// padding.
				ExceptionHelp.TraceHandledSystemExceptions(this, "FormatMsg", fex);
				msg = string.Format("{0}" + _stSpacesBtwnClmnsInLogFile + "{1}" + _stSpacesBtwnClmnsInLogFile + "{2}" + _stSpacesBtwnClmnsInLogFile + "{3}" + _stSpacesBtwnClmnsInLogFile + "{4}" + _stSpacesBtwnClmnsInLogFile + "{5}" + _stSpacesBtwnClmnsInLogFile + "{6}" + _stSpacesBtwnClmnsInLogFile + "{7}", seqNo, msgType, domain, id, title, date, descr, args);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"FormatMsg",ex);
			}
			return msg;
		}

		private string FormatMsg(int seqNo, EventMessage em)
		{
			string res = string.Empty;
			try
			{
				// Line breaks are removed from the description so each event stays on one line of
				// the file.
				string stDescription = em.Description;
				if(stDescription != null && stDescription.Length > 0)
				{
					stDescription        = stDescription.Replace("\r\n","");
					stDescription        = stDescription.Replace("\n","");
				}
				string stDomain      = EventLog.GetEventLogDescription(em.Domain);
				// The type is reduced to the first letter of its enum name, e.g. Warning becomes
				// W.
				string stMsgType     = (em.Type).ToString();
				if(stMsgType.Length > 0)
				{
					stMsgType = stMsgType.Substring(0, 1);
				}
				string stArgs        = ComposeEventArgs(em);
				res = FormatMsg(seqNo.ToString(), stMsgType, stDomain, em.Id, em.Title, em.Time.ToString("yyyy-MM-dd HH:mm:ss"), stDescription, stArgs);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"FormatMsg",ex);
			}
			return res;
		}

		private string ComposeEventArgs(EventMessage em)
		{
			string res = string.Empty;
			try
			{
				// Produces {args: "a", "b"}, each argument quoted with line breaks removed, or an
				// empty string when the message has no arguments.
				int nrOfArgument = em.Arguments.Length;
				if(nrOfArgument > 0)
				{
					StringBuilder strArgs = new StringBuilder("{args: ");
					for (int i=0; i<nrOfArgument; i++)
					{
						// arguments that is missing in message derived from os/method will be printed "<arg1>", ... ,"<argN>"
						string argErrCode = "<arg" + (i+1).ToString() + ">";
						string argi = em.Arguments[i];
						// The first empty argument, or placeholder for its own position (compared
						// in lower case), ends the list; e.g. "12", "<ARG2>", "x" gives {args:
						// "12"}, and a placeholder in first place gives {args: }.
						if(argi.ToLower() == argErrCode || argi.Length <= 0)
						{
							break;
						}
						if (i > 0)
						{
							strArgs.Append(", ");
						}
						argi = argi.Replace("\r\n","");
						argi = argi.Replace("\n","");
						argi = "\"" + argi + "\"";
						strArgs.Append(argi);
					}
					strArgs.Append("}");
					res = strArgs.ToString();
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"ComposeEventArgs",ex);
			}
			return res;
		}

		/// <summary>
		/// Delegate to be executed when the dialog with ID 
		/// "eventlog.query.delete" is closed.
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="me"> Message box event argument.</param>
		private void OnDeleteAnswer(object sender, MessageBoxEventArgs me)
		{
			try
			{
				// Only Yes clears, emptying the domain the shared EventLog is currently set to and
				// then the list view; No leaves everything unchanged.
				if(me.DialogResult == DialogResult.Yes)
				{
					_eventLog.Clear();
					_listView.Items.Clear();
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.TraceHandledSystemExceptions(this, "OnDeleteAnswer", gex);
				string stAcMessage = string.Empty;
				string stAcTitle = string.Empty;
				MessageBoxIcon tmpMessageBoxIcon = MessageBoxIcon.None;
				// A missing delete right gets an information box; other controller errors show the
				// failure message with the numeric error code.
				if(gex.HResult == ERR_NO_DELETE_ACCESS)
				{
					stAcMessage = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG");
					stAcTitle   = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED");
					tmpMessageBoxIcon = MessageBoxIcon.Information;
				}
				else
				{
					stAcMessage = string.Format(_tpsRM.GetString("STBEVT_TXT_DELEVNTFAILEDMSG"), gex.HResult.ToString());
					stAcTitle   = _tpsRM.GetString("STBEVT_TXT_DELEVNTFAILEDTITLE");
					tmpMessageBoxIcon = MessageBoxIcon.Error;
				}
				GTPUMessageBox.Show(_getTabControl(), null, stAcMessage, stAcTitle, tmpMessageBoxIcon, MessageBoxButtons.OK);
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "OnDeleteAnswer", ex);
			}
		}

		/// <summary>
		/// Delegate to be executed when the dialog with ID 
		/// "eventlog.query.deleteall" is closed.
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="me"> Message box event argument.</param>
		private void OnDeleteAllAnswer(object sender, MessageBoxEventArgs me)
		{
			try
			{
				if(me.DialogResult == DialogResult.Yes)
				{
					// The current domain is remembered before ClearAll so it can be restored.
					DomainType tempDomain = _eventLog.Domain; // View system than return to current domain
					bool tempDoReturn = !(_eventLog.Domain == DomainType.SYSTEM);

					_eventLog.ClearAll();
					// ClearAll is followed by a Clear on the SYSTEM domain; when the log was on
					// another domain it is switched to SYSTEM for that Clear and switched back
					// afterwards, keeping the shown filter's domain.
					if(tempDoReturn)
					{
						_eventLog.Domain  = DomainType.SYSTEM;
					}
					_eventLog.Clear();
					if(tempDoReturn) // !!! add ugly code to prevent not deleted system events!
					{
						_eventLog.Domain  = tempDomain;
					}
					_listView.Items.Clear();
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.TraceHandledSystemExceptions(this, "OnDeleteAllAnswer", gex);
				string stAcMessage = string.Empty;
				string stAcTitle = string.Empty;
				MessageBoxIcon tmpMessageBoxIcon = MessageBoxIcon.None;
				if(gex.HResult == ERR_NO_DELETE_ACCESS)
				{
					stAcMessage = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG");
					stAcTitle   = _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED");
					tmpMessageBoxIcon = MessageBoxIcon.Information;
				}
				else
				{
					// Here the failure text carries the exception message, whereas OnDeleteAnswer
					// shows the numeric error code.
					stAcMessage = string.Format(_tpsRM.GetString("STBEVT_TXT_DELEVNTFAILEDMSG"), gex.Message);
					stAcTitle   = _tpsRM.GetString("STBEVT_TXT_DELEVNTFAILEDTITLE");
					tmpMessageBoxIcon = MessageBoxIcon.Error;
				}
				GTPUMessageBox.Show(_getTabControl(), null, stAcMessage, stAcTitle, tmpMessageBoxIcon, MessageBoxButtons.OK);
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "OnDeleteAllAnswer", ex);
			}
		}

		private EventList GetAllEvents()
		{
			EventList	elAll = null;
			try
			{
				elAll = new EventList();
				if (_domains != null)
				{
					foreach(EventLog.DomainType domain in _domains)
					{
						// ALL is skipped because _saveLogFile writes it separately before the
						// per-domain sections; each domain gets its own EventLog, disposed after
						// reading.
						if(domain != DomainType.ALL)
						{
							EventLog currEvLog = new EventLog(domain);
							try
							{
								elAll.AddRange(currEvLog.GetEvents());	
							}
							finally
							{
								if(currEvLog != null)
								{
									currEvLog.Dispose();
								}
							}
						}
					}
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.GenerateException(this,"GetAllEvents",gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetAllEvents",ex);
			}
			return elAll;
		}

		private string ComposeModuleOptionsSection(SystemInfo.ModuleType modType)
		{
			string str = string.Empty;
			try
			{
				Module[] modArr;
				// Each module becomes a block of its name (if not empty), a key line, and an
				// options label followed by its option tree; consecutive blocks are separated by a
				// blank line.
				SystemInfo.SystemInfo.GetInstalledModules(modType, out modArr);			// installed modules
				StringBuilder res = new StringBuilder(string.Empty);
				if(modArr.Length > 0)
				{
					for(int i=0; i<modArr.Length; i++)
					{
						if(i > 0)
						{
							res.Append("\r\n\r\n");
						}
						if (modArr[i].Name.Length > 0)
						{
							res.Append(modArr[i].Name);
							res.Append("\r\n");
						}
						res.Append(_tpsRM.GetString("STBEVT_TXT_LOGFILERBTWAREKEY") + _stSpacesBtwnClmnsInLogFile);
						res.Append(modArr[i].Key);
						res.Append("\r\n");
						res.Append(_tpsRM.GetString("STBEVT_TXT_LOGFILEOPTIONS") + _stSpacesBtwnClmnsInLogFile);
						// A fresh empty tabs builder starts every module's option tree at one tab
						// of indent.
						ComposeOptionsSection(modArr[i].Options, res, new StringBuilder(string.Empty));
					}
				}
				str = res.ToString();
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this,"ComposeModuleOptionsSection",gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"ComposeModuleOptionsSection",ex);
			}
			return str;
		}
		private void ComposeOptionsSection(Option[] optArr, StringBuilder str, StringBuilder tabs)
		{
			try
			{
				// Each nested level gets its own copy of the tabs builder, one tab deeper, so
				// later siblings keep their parent's indentation.
				tabs.Append(_stSpacesBtwnClmnsInLogFile);
				// Each option goes on a new line after the indent; e.g. option A with sub-option
				// A1 appends newline, tab, A, newline, two tabs, A1. Recursion stops at options
				// without sub-options.
				for(int j=0; j<optArr.Length; j++)
				{
					str.Append("\r\n");
					str.Append(tabs.ToString());
					str.Append(optArr[j].Name);
					if(optArr[j].SubOptions.Length > 0)
					{
						ComposeOptionsSection(optArr[j].SubOptions, str, new StringBuilder(tabs.ToString()));
					}
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"ComposeOptionsSection",ex);
			}
		}
		private string ComposeAdditionalOptionsSection()
		{
			string str = string.Empty;
			try
			{
				Option[] optArr;
				SystemInfo.SystemInfo.GetInstalledOptions(OptionType.AdditionalOption, out optArr);	// used options
				StringBuilder res = new StringBuilder(string.Empty);
				if(optArr.Length > 0)
				{
					for(int i=0; i<optArr.Length; i++)
					{
						if(i > 0)
						{
							res.Append("\r\n\r\n");
						}
						// Additional options are listed like modules, except the key line is
						// indented by one tab under the option name and the tree shown is the
						// option's sub-options.
						res.Append(optArr[i].Name);
						res.Append("\r\n\t");
						res.Append(_tpsRM.GetString("STBEVT_TXT_LOGFILERBTWAREKEY") + _stSpacesBtwnClmnsInLogFile);
						res.Append(optArr[i].Key);
						res.Append("\r\n");
						res.Append(_tpsRM.GetString("STBEVT_TXT_LOGFILEOPTIONS") + _stSpacesBtwnClmnsInLogFile);
						ComposeOptionsSection(optArr[i].SubOptions, res, new StringBuilder(string.Empty));
					}
				}
				str = res.ToString();
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this,"ComposeAdditionalOptionsSection", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"ComposeAdditionalOptionsSection",ex);
			}
			return str;
		}
		public void _startSaveLogThread()
		{
			try
			{
				_miSave.Enabled = false; //you can not save same log twice at the same time!
				if( _grantCLEAR != null )
				{
					_miDelete.Enabled = false; // in the middle adding can't delete!
				}
				// The save runs directly on the calling thread; Save, and Delete if it was
				// disabled, are re-enabled afterwards by _onSaveLogFileReady.
				_threadEntry(null);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"_startSaveLogThread",ex);
			}
		}
		private void _threadEntry(object state)
		{
			// Whatever happens in _saveLogFile, the finally resets the cursor, restores the menus
			// and closes the progress window.
			try
			{
				_saveLogFile();
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"_threadEntry",ex);
			}
			finally	// finaly always !!!
			{
				Cursor.Current = Cursors.Default;
				_onSaveLogFileReady(null, null);
			}
		}
		private void _onSaveLogFileReady(object sender, EventArgs e)
		{
			try
			{
				_miSave.Enabled = true;
				// Delete is re-enabled only when a grant exists, because only then was it
				// disabled; it stays off in Init operating mode.
				if( _grantCLEAR != null )
				{
					_miDelete.Enabled = !(_dclController.OperatingMode == Controller.OperatingModeType.Init);
				}
				if(this._progressBar!= null)
				{
					// The progress timer is stopped before the window is disposed, and the field
					// is cleared so OnFileDlgClose creates a new window next time.
					this._progressBar._timer.Enabled = false;
					this._progressBar.Dispose();
					this._progressBar = null;
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this,"_onSaveLogFileReady",gex);
			}
		}
		
		/// <summary>
		/// Method prepares to stores the eventlog file when it is closed.
		/// </summary>
		/// <param name="sender">could be EventLogUI, TabControlList</param>
		/// <param name="e">EventArgs ("NULL")</param>

		private void OnFileDlgClose(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.Default;
			GTPUFileDialog tmpSaveDialog = null;
			try
			{
				if(this._progressBar == null)
				{
					this._progressBar = new TpsCtrlProgressWnd ();
				}
				tmpSaveDialog = sender as GTPUFileDialog;
				if(tmpSaveDialog != null && tmpSaveDialog.DialogResult == DialogResult.OK)
				{
					try
					{
						// The list is refreshed first so it shows the latest messages before
						// saving.
						_miRefresh_Click(null,null); // Show the lastest information!
						// This file system object is handed to _saveLogFile, which disposes it;
						// the invalid-name branch below disposes it instead.
						_dclFileSystem					= new FileSystem();
						string strippedPath;
						try
						{
							// The folder part, up to and including the last '/', is stored as the
							// last path; if that fails, the file system's current directory is
							// stored instead.
							strippedPath = _saveFileDialog.FileName.Substring(0, _saveFileDialog.FileName.LastIndexOf("/") + 1);
							_tpsFPSystemSettings.SetProperty(base.GetType().ToString(), LASTPATHTAG, strippedPath);
							_tpsFPSystemSettings.StoreSettings();
						}
						catch(Exception fex)
						{
							_tpsFPSystemSettings.SetProperty(base.GetType().ToString(), LASTPATHTAG, _dclFileSystem.CurrentDirectory);
							_tpsFPSystemSettings.StoreSettings();
							ExceptionHelp.HandleException(this, "OnFileDlgClose", fex);
						}

						// Only the part after the last '/' is validated, while the error message
						// and _logFileName use the full dialog path.
						string fileName = _saveFileDialog.FileName.Substring(_saveFileDialog.FileName.LastIndexOf('/') + 1);
						if(CheckFileName(fileName) == false)
						{
							GTPUMessageBox.Show(_getTabControl(), null, string.Format(_tpsRM.GetString("STBEVT_TXT_SAVELOGFAILEDMSG"), _saveFileDialog.FileName), _tpsRM.GetString("STBEVT_TXT_SAVELOGFAILEDTITLE"), MessageBoxIcon.Error, MessageBoxButtons.OK);
							_dclFileSystem.Dispose();
							_dclFileSystem = null;
						}
						else
						{
							_logFileName = _saveFileDialog.FileName;
							this.SaveLogFile = false;
							// Only a valid name sets _logFileName and shows the progress window.
							this._progressBar.ShowMe(this);
						}
					}
					catch(GeneralException gex)
					{
						ExceptionHelp.ReThrowException(this,"OnFileDlgClose",gex);
					}
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"OnFileDlgClose",ex);
			}
		}

		/// <summary>
		/// Rejects a blank name, a name beginning or ending with '.', and any name containing a
		/// backslash or one of : / * ? &lt; &gt; | "; e.g. "log.txt" passes while ".log" and "a:b"
		/// fail.
		/// </summary>
		private bool CheckFileName(string name)
		{
			if(name.Trim() == string.Empty)
			{
				return false;
			}
			if(name.StartsWith("."))
			{
				return false;
			}
			if(name.EndsWith("."))
			{
				return false;
			}
			if (name.IndexOf('\\') != -1)
				return false;
			string check = System.Text.RegularExpressions.Regex.Match(name, "[:/\\*\\?<>\\|\"]").Value;
			if (check != string.Empty)
				return false;
			return true;
		}

		private void _listView_ItemActivate(object sender, EventArgs e)
		{
			try
			{
				ListViewItem lvItem = ((ListView)sender).SelectedItem;
				if (lvItem != null)
				{
					TpsCtrlEventLog.EventLogArgs eventMessage  = new TpsCtrlEventLog.EventLogArgs();
					eventMessage.EventMessage = (EventMessage)lvItem.Tag;

					// The activated row's index becomes the starting point for GetPrevEvent and
					// GetNextEvent.
					_currentSelectedEventMessageIndex = _listView.Items.IndexOf (lvItem);
					this.SendClickedAnEvent(eventMessage);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException (this, "_listView_ItemActivate",ex);
			}
		}

		private void _listView_ScopeChange(object sender, EventArgs e)
		{
			try
			{
				if (sender != null)
				{
					ListViewItem lvItem = _listView.TopItem;
					int firstIndex = _listView.Items.IndexOf (lvItem);
					int counter = 0;
					// From the top visible row at most _MAX_NUMBER_LIST rows are visited: counter
					// reaches 9 after nine rows and the tenth pass breaks. Only rows with an empty
					// title cell get the message title filled in.
					for (int i = firstIndex; i < _listView.Items.Count; i++)
					{
						if (counter++ >= _MAX_NUMBER_LIST)
						{
							break;
						}
						ListViewItem item = _listView.Items[i];
						EventMessage em = (EventMessage)item.Tag;
						if (item.SubItems[1].Text == string.Empty)
						{
							item.SubItems[1].Text = em.Title;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException (this, "_listView_ScopeChange",ex);
			}
		}

		private void _miRefresh_Click(object sender, EventArgs e)
		{
			try
			{
				_miRefresh.Enabled = false;
				// Shows the current filter again, merging pending messages or rereading the domain
				// as ShowLog decides.
				ShowLog(_latestUsedEventLogFilter);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.HandleException(this, "_miRefresh_Click", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this,"_miRefresh_Click",ex);
			}
		}

		private void _miSave_Click(object sender, EventArgs e)
		{
			try
			{
				// The dialog is created once and reused; its Closed event leads to OnFileDlgClose.
				if(_saveFileDialog == null)
				{
					_saveFileDialog			= new GTPUSaveFileDialog();
					_saveFileDialog.OverwritePrompt = true;
					_saveFileDialog.Filter			= _tpsRM.GetString("STBEVT_TXT_FILEDLGFILTER") + "|*.*";
					_saveFileDialog.Closed			+= new EventHandler(OnFileDlgClose);					
				}
				
				try
				{

					string lastPath = string.Empty;
					// get system setting for path

					lastPath = _tpsFPSystemSettings.GetProperty(this.GetType().ToString(), LASTPATHTAG);
					// The stored last path is used only if it still exists, with a trailing '/'
					// added; otherwise the current directory is used, prefixed with ctrl: unless
					// it is under /USB. Any failure falls back to that same default.
					using (FileSystem dclFileSystem = new FileSystem())
					{
						if(lastPath != null && lastPath.Length > 0 && dclFileSystem.DirectoryExists(lastPath))
						{
							if(!lastPath.EndsWith("/"))
							{
								lastPath += "/";
							}
							_saveFileDialog.InitialDirectory = lastPath;
						}
						else // no FP access as default path
						{
							if(dclFileSystem.CurrentDirectory.StartsWith("/USB"))
							{
								_saveFileDialog.InitialDirectory = dclFileSystem.CurrentDirectory;
							}
							else
							{
								_saveFileDialog.InitialDirectory = "ctrl:" + dclFileSystem.CurrentDirectory;
							}
						}
					}
				}
				catch(Exception fsex )
				{
					using (FileSystem dclFileSystem = new FileSystem())
					{
						if(dclFileSystem.CurrentDirectory.StartsWith("/USB"))
						{
							_saveFileDialog.InitialDirectory = dclFileSystem.CurrentDirectory;
						}
						else
						{
							_saveFileDialog.InitialDirectory = "ctrl:" + dclFileSystem.CurrentDirectory;
						}
					}
					ExceptionHelp.HandleException(this, "_miSave_Click",fsex);
				}
				string strTime;
				// The default name is Elog_all plus the controller date as yyMMdd; while that .txt
				// exists, _1, _2 and so on are appended until a free name is found. If the check
				// fails, the plain name is used.
				strTime = _dclController.Time.ToString("yyMMdd");
				string fileName = "Elog_all" + strTime;
				string baseName = fileName;
				int i = 0;
				bool fileExists = false;
				FileSystem fs = null;
				try
				{
					fs = new FileSystem();				
					fileExists = fs.FileInfoExist(_saveFileDialog.InitialDirectory, fileName + ".txt");
					while(fileExists)
					{
						i++;
						fileName = string.Format("{0}_{1}",baseName, i.ToString());
						fileExists = fs.FileInfoExist(_saveFileDialog.InitialDirectory, fileName + ".txt");
					}
					fileName += ".txt";
				}
				catch(Exception ex)
				{
					fileName = "Elog_all" + strTime + ".txt";
					ExceptionHelp.HandleException(this, "_miSave_Click", ex);
				}
				finally
				{
					if(fs!=null)
					{
						fs.Dispose();
					}
				}
				_saveFileDialog.FileName = fileName;
				// The dialog is shown over the ancestor found by _getTabControl.
				_saveFileDialog.ShowMe(this._getTabControl ());
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.HandleException(this, "_miSave_Click", gex);
			}			
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "_miSave_Click", ex);
			}
		}

		private void OnDomain_Click(object sender, EventArgs e)
		{
			try
			{
				MenuItem mi = (MenuItem) sender;
				// View items were added in _domains order, so the current filter's position in
				// _domains is also its menu item's position; that item is unchecked, the clicked
				// one checked, and the clicked item's Index selects the domain to show.
				int index = Array.IndexOf(_domains,_latestUsedEventLogFilter,0,_domains.Length);
				_miView.MenuItems[index].Checked = false;
				mi.Checked = true;
				ShowLog(_domains[mi.Index]);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.HandleException(this, "OnDomain_Click", gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this,"OnDomain_Click",ex);
			}
		}

		private int getEventMessageIconIndex(EventType eventType)
		{
			// Error maps to 0, warning to 1, information to 2; any other type falls back to the
			// error icon.
			int imgIndex = (int)IndexForImages.ErrorImage;
			try
			{
				switch (eventType)
				{
					case EventType.Error:
						imgIndex = (int)IndexForImages.ErrorImage;
						break;
					case EventType.Warning:
						imgIndex = (int)IndexForImages.WarningImage;
						break;
					case EventType.Information:
						imgIndex = (int)IndexForImages.InfoImage;
						break;
					default:
						break;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException (this, "getEventMessageIconIndex", ex);
			}
			return imgIndex;
		}

		private void uas_log(object sender, EventArgs e)
		{
			try
			{
				// Handler for both delete items when the constructor found a null grant; it only
				// tells the user that access is denied.
				string stAcMessage;
				stAcMessage = this._tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG");
				string stAcTitle;
				stAcTitle = this._tpsRM.GetString("VIEWUAS_TXT_ACCDENIED");

				GTPUMessageBox.Show(_getTabControl(), null, stAcMessage, stAcTitle, MessageBoxIcon.Information, MessageBoxButtons.OK);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException (this, "uas_log",ex);
			}
		}

		private void Delete_log(object sender, EventArgs e)
		{
			try
			{
				// Asks a yes/no question naming the domain the shared EventLog is set to;
				// OnDeleteAnswer acts on the answer.
				string stAcMessage = string.Format(_tpsRM.GetString("STBEVT_TXT_DELEVNTQSTMSG"), EventLog.GetEventLogDescription(this._eventLog.Domain));
				string stAcTitle   = _tpsRM.GetString("STBEVT_TXT_DELEVNTQSTTITLE");

				GTPUMessageBox.Show(_getTabControl(), new MessageBoxEventHandler(OnDeleteAnswer), stAcMessage, stAcTitle, MessageBoxIcon.Exclamation, MessageBoxButtons.YesNo);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.HandleException(this, "Delete_log", gex);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException (this, "Delete_log",ex);
			}
		}

		private void Delete_all_logs(object sender, EventArgs e)
		{
			try
			{
				// Asks a yes/no question naming the current domain; OnDeleteAllAnswer acts on the
				// answer.
				string stAcMessage = string.Format(_tpsRM.GetString("STBEVT_TXT_DELALLEVNTQSTMSG"), EventLog.GetEventLogDescription(this._eventLog.Domain));
				string stAcTitle   = _tpsRM.GetString("STBEVT_TXT_DELALLEVNTQSTTITLE");

				GTPUMessageBox.Show(_getTabControl(), new MessageBoxEventHandler(OnDeleteAllAnswer), stAcMessage, stAcTitle, MessageBoxIcon.Exclamation, MessageBoxButtons.YesNo);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.HandleException(this, "Delete_all_logs", gex);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException (this, "Delete_all_logs",ex);
			}
		}

		#endregion //private methodes

		#region protected methode
		/// <summary>
		/// Clean up any resources being used
		/// </summary>
		/// <param name="disposing"> true if managed disposing, false if not.</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// The settings-file subscription and the operating mode handler are removed
					// before the objects they belong to are disposed.
					TafReflector.UnsubscribeCategory(this, new TafReflectorEventHandler(this.TpsCtrlEventLog_UpdateMenu), "XML_FILE_CHANGED");
					if(_dclJogging != null)
					{
						_dclJogging.Dispose();
						_dclJogging = null;
					}
					if(_dclController != null)
					{
						_dclController.OperatingModeChange -= new Controller.OperatingModeChangeHandler(DclController_OperatingModeChange);
						_dclController.Dispose();
						_dclController = null;
					}
					if(_dclFileSystem != null)
					{
						_dclFileSystem.Dispose();
						_dclFileSystem = null;
					}
					if(_eventLog != null)
					{
						_eventLog.Dispose();
						_eventLog = null;
					}
					if(_dclMotion != null)
					{
						_dclMotion.Dispose();
						_dclMotion = null;
					}
					if(_saveFileDialog != null)
					{
						_saveFileDialog.Dispose();
						_saveFileDialog = null;
					}
					// Tasks still held in _rapidTasks, those not already released by a NewMessage
					// remove, are disposed here.
					if(_rapidTasks!=null)
					{
						foreach(Rapid.Task task in _rapidTasks)
						{
							task.Dispose();
						}
					}
					if(_dclRapid != null)
					{
						_dclRapid.Dispose();
						_dclRapid = null;
					}
					_tpsFPSystemSettings = null;
				}
				base.Dispose (disposing);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this,"Dispose",gex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"Dispose",ex);
			}
		}
		#endregion //protected methode

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			_listView = new ListView();
			_colIO = new ColumnHeader();
			_colMessage = new ColumnHeader();
			_colDate = new ColumnHeader();
			_helpLabel = new System.Windows.Forms.Label();
			/*
			 * 
			 * _colIO styles
			 * 
			 **/
			_colIO.Width			= 100;
			_colIO.Text			= _tpsRM.GetString("STBEVT_TXT_LISTID");
			/*
			 * 
			 * _colMessage styles
			 * 
			 **/
			_colMessage.Width		= 314;
			_colMessage.Text		= _tpsRM.GetString("STBEVT_TXT_LISTTITLE");
			/*
			 * 
			 * _colDate styles
			 * 
			 **/
			_colDate.Width		= 202;
			_colDate.Text		= _tpsRM.GetString("STBEVT_TXT_LISTTIME");
			/*
			 * 
			 * _listView styles
			 * 
			 **/
			_listView.Name							= "EventLogLV";
			_listView.Columns.Add(_colIO);
			_listView.Columns.Add(_colMessage);
			_listView.Columns.Add(_colDate);
			_listView.Location						= new System.Drawing.Point(2, 23);
			_listView.Size							= new System.Drawing.Size(636, 300);
			_listView.View							= System.Windows.Forms.View.Details;
			_listView.ItemActivate					+= new System.EventHandler(this._listView_ItemActivate);
			_listView.ScopeChange					+= new System.EventHandler(this._listView_ScopeChange);
			_listView.ItemHeigth					= 30;	// It should be 30 pixels.
			_listView.ShowNumberOfItems				= true;

			_helpLabel.Location						= new System.Drawing.Point(2, 2);
			_helpLabel.Size							= new System.Drawing.Size(630, 20);
			_helpLabel.Text						= "Tap a message to open it.";
			_helpLabel.Font							= TpsFont.Font10b;

			this.Menu								= new MainMenu();
			_miSave									= new MenuItem();
			_miDelete								= new MenuItem();
			_miRefresh								= new MenuItem();
			_miView									= new MenuItem();

			this.Menu.MenuItems.Add(_miSave);
			this.Menu.MenuItems.Add(_miDelete);
			this.Menu.MenuItems.Add(_miRefresh);
			this.Menu.MenuItems.Add(_miView);
			_miSave.Text							= "Save As...";
			_miSave.Click							+= new EventHandler(this._miSave_Click);
			_miDelete.Text							= "Delete";
			_miRefresh.Enabled						= false;
			_miRefresh.Text							= "Refresh";
			_miRefresh.Click						+= new EventHandler(this._miRefresh_Click);
			_miView.DockToRight						= true;
			_miView.Text							= "View";
			this.BackColor = System.Drawing.Color.White;
			this.MainPanel.Controls.Add(_helpLabel);
			this.MainPanel.Controls.Add(_listView);
		}

		#endregion

		#region TpsCtrlEventLog_OperatingModeChange

		/// <summary>
		/// Runs on the caller's thread; when TpsCtrlStatusBar.Active is true the update is
		/// marshalled onto the control's thread with Invoke, otherwise the change is ignored.
		/// </summary>
		private void DclController_OperatingModeChange(object sender, Controller.OperatingModeTypeArgs e)
		{
			try
			{
				if(TpsCtrlStatusBar.Active)
				{
					base.Invoke(new EventHandler(DclController_OperatingModeChangeUI), new Object[] {sender, e});
				}
			}
			catch (Exception exc)
			{
				ExceptionHelp.HandleException(this, "DclController_OperatingModeChange", exc);
			}
		}

		private void DclController_OperatingModeChangeUI(object sender, System.EventArgs args)
		{
			try
			{
				Controller.OperatingModeTypeArgs e = args as Controller.OperatingModeTypeArgs;

				// Delete is enabled unless the new mode is Init; without a grant it is also
				// limited to the Powerview level, matching the constructor's rules.
				if( _grantCLEAR == null)
				{
					if(_uasViewLevel.Equals(UASViewLevelTypes.Powerview.ToString()))
					{
						_miDelete.Enabled    = ( e.OperatingMode == Controller.OperatingModeType.Init ? false : true );
					}
					else
					{
						_miDelete.Enabled = false;
					}
				}
				else
				{
					_miDelete.Enabled    = ( e.OperatingMode == Controller.OperatingModeType.Init ? false : true );
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "DclController_OperatingModeChangeUI", ex);
			}
		}

		#endregion
	
		#region EventArgs class

		/// <summary>
		/// Class used to pass an instance of the selected EventMessage.
		/// </summary>
		public class EventLogArgs : EventArgs
		{
			/// <summary>
			/// the selected item is viewed at the detail view
			/// </summary>
			public EventMessage EventMessage;
		}
		#endregion  //EventArgs class
	}
}
