/*
 * Enables or disables the whole UI through the site's enable-state interface as the form is shown
 * or hidden, and decides after a deactivation whether to pass it on to the base form. Outside
 * WinCE, OnDeactivate starts a 5 ms timer whose tick disables it and runs the check, and
 * OnActivated stops the timer if the form comes back first; on WinCE the check runs at once. The
 * check reads the active window's title through AdaptBase.dll and forwards OnDeactivate to the
 * base unless that title is "Menu", or, on WinCE, also empty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Dcl;
using static DRAVEVIO.Robotics.Dcl.Jogging;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Taf;
using System.Runtime.InteropServices;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.Dcl.Motion;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	internal class StatusBarForm : TafFormBase
	{
		[DllImport("AdaptBase.dll", EntryPoint="AdaptGetWindowText", CharSet=CharSet.Unicode)]
		private static extern int AdaptGetWindowText(uint hWnd, System.Text.StringBuilder s, int nMaxCount);

		[DllImport("AdaptBase.dll", EntryPoint="AdaptGetActiveWindow")]
		private static extern uint AdaptGetActiveWindow();

		private Timer _timer = null;
		/// <summary>
		/// Taken from the static TpsCtrlStatusBar._itafSite at construction; a site that does not
		/// implement the interface makes the cast throw, which goes to GenerateException.
		/// </summary>
		private ITafUIEnableStates _iTafUIEnableStates;

		private bool _isVisible;

/// <param name="parent">The parent.</param>
		public StatusBarForm(TpsCtrlStatusBar parent) 
		{
			try
			{
				_isVisible = false;
				_iTafUIEnableStates = (DRAVEVIO.Robotics.WinCore.TPAppFwk.Base.ITafUIEnableStates)TpsCtrlStatusBar._itafSite;
				
				Size = new Size(640, 390);

				_timer = new Timer();
				_timer.Tick += new EventHandler(TimerEventProcessor);
				// A Windows Forms timer ticks on the UI thread, so the tick handler can call the
				// base form directly.
				_timer.Interval = 5;

			}
			catch ( System.Exception ex )
			{
				ExceptionHelp.GenerateException( this, "StatusBarForm", ex );
			}
		}

		/// <param name="e">Event arguments</param>
		protected override void OnActivated(EventArgs e)
		{
			if (Environment.OSVersion.Platform != PlatformID.WinCE)
			{
				_timer.Enabled = false;
			}
			base.OnActivated (e);
		}

		public override void Notify(bool bVisible)
		{
			try
			{
				IsVisible = bVisible;
				if (bVisible)
				{
					_iTafUIEnableStates.SetEnabledStates(this, EnableStates.All_enabled);
				}
				else
				{
					_iTafUIEnableStates.SetEnabledStates(this, EnableStates.All_disabled);
				}
			}
			finally
			{
				// base.Notify runs even if SetEnabledStates throws; the exception still propagates
				// because there is no catch.
				base.Notify(bVisible);
			}
		}

		public bool IsVisible
		{
			get
			{
				bool ret = false;
				// Reads and writes of _isVisible both lock on the form instance.
				lock(this)
				{
					ret = _isVisible;
				}
				return ret;
			}
			set
			{
				lock (this)
				{
					_isVisible = value;
				}
			}
		}

		private void TimerEventProcessor(Object sender, EventArgs e)
		{
			try
			{
				if (sender != null)
				{
					Timer t = (Timer)sender; 
					// Disabling the timer in its own tick makes each OnDeactivate produce a single
					// check; sender is null when the WinCE path calls this method directly.
					t.Enabled = false;
				}

				uint hWnd = AdaptGetActiveWindow();

				System.Text.StringBuilder s = new System.Text.StringBuilder(256);
				AdaptGetWindowText(hWnd, s, s.Capacity + 1);
				string name = s.ToString();
				if (Environment.OSVersion.Platform != PlatformID.WinCE)
				{
					if (name != "Menu")
					{
						// Calls the base implementation, not this class's override, so the check
						// does not start the timer again.
						base.OnDeactivate( EventArgs.Empty );
					}
				}
				else
				{
					if (name != "Menu" && name != string.Empty)
					{
						base.OnDeactivate( EventArgs.Empty );
					}
				}
			}
			catch ( System.Exception ex )
			{
				ExceptionHelp.HandleException( this, "TimerEventProcessor", ex );
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && _timer != null)
				{
					_timer.Dispose();
					_timer = null;
				}
				base.Dispose (disposing);
			}
			catch ( System.Exception ex )
			{
				ExceptionHelp.GenerateException( this, "Dispose", ex );
			}
		}

		/// <param name="e">Event arguments</param>
		protected override void OnDeactivate(EventArgs e)
		{
			try
			{
				if (Environment.OSVersion.Platform != PlatformID.WinCE)
				{
					_timer.Enabled = true;
				}
				else
				{
					TimerEventProcessor(null, EventArgs.Empty);
				}
			}
			catch ( System.Exception ex )
			{
				ExceptionHelp.HandleException( this, "OnDeactivate", ex );
			}
		}        
	}
}
