/*
 * Keeps an operator-bar display state and publishes every change through RefreshData, passing one
 * of three shared StatusRefreshArgs. Unless it is built in emergency state, the control creates a
 * Rapid object and a TpsCtrlTpx child and subscribes to their events. Tpx focus, text, completion
 * and close events map to TpWrite, TpReadx or Welcome, and a Rapid execution-state change with no
 * running task raises Welcome on the UI thread. Every raise goes through OnRefreshData, which
 * stores the state in currentOPState and then calls the handlers under _eLock. Dispose
 * unsubscribes from both sources and disposes them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;

using DRAVEVIO.Robotics.Dcl;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Motion;
using static DRAVEVIO.Robotics.Dcl.Jogging;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Summary description for OpBarBase.
	/// </summary>
	internal class OpBarBase : TpsControl
	{
		/// <summary>
		/// Display states the bar reports; each one has a matching shared StatusRefreshArgs
		/// instance below.
		/// </summary>
		public enum  OpBarState
		{ Welcome,  TpReadx,  TpWrite};
   		
		private EventHandler _refreshDataHandler;
		/// <summary>
		/// Last state passed to OnRefreshData, stored before any handler runs.
		/// </summary>
		private OpBarBase.OpBarState currentOPState;

		internal TpsCtrlTpx _tpsCtrlTpx;

		private Rapid _rapid;
		
		/// <summary>
		/// Adds to and removes from the same backing delegate as RefreshData, but synchronizes on
		/// the instance itself rather than on _eLock.
		/// </summary>
		private event System.EventHandler _refreshDataInt {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				_refreshDataHandler = ((System.EventHandler) System.Delegate.Combine(_refreshDataHandler, value));
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				_refreshDataHandler = ((System.EventHandler) System.Delegate.Remove(_refreshDataHandler, value));
			}
		}

		/// <summary>
		/// Event data carrying one OpBarState; the three static instances let every raise reuse an
		/// object instead of allocating a new one.
		/// </summary>
		public class StatusRefreshArgs : System.EventArgs
		{
			public static readonly StatusRefreshArgs Welcome = new StatusRefreshArgs(OpBarBase.OpBarState.Welcome);
			public static readonly StatusRefreshArgs TpReadx = new StatusRefreshArgs(OpBarBase.OpBarState.TpReadx);
			public static readonly StatusRefreshArgs TpWrite = new StatusRefreshArgs(OpBarBase.OpBarState.TpWrite);
			private OpBarBase.OpBarState _st;

			public OpBarBase.OpBarState State
			{
				get
				{
					return _st;
				}

			}

			public StatusRefreshArgs(OpBarBase.OpBarState st)
			{
				_st = st;
			}
		}
		
		public event System.EventHandler RefreshData
		{
			add
			{
				// Taking _eLock here means a subscribe or unsubscribe from another thread waits
				// while OnRefreshData is calling handlers.
				lock (_eLock)
				{
					_refreshDataHandler += value;
				}
			}
			remove
			{
				lock (_eLock)
				{
					_refreshDataHandler -= value;
				}
			}
		}

		/// <summary>
		/// Records the state, then calls the handlers while holding _eLock; Monitor locks are
		/// reentrant, so a handler can change subscriptions on the same thread. An exception from
		/// any handler stops the remaining handlers and is passed to GenerateException instead of
		/// propagating.
		/// </summary>
		protected virtual void OnRefreshData(OpBarBase.StatusRefreshArgs e)
		{
			try
			{
				currentOPState = e.State;
				lock (_eLock)
				{
					if (_refreshDataHandler != null)
					{
						_refreshDataHandler(this, e);
					}
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnRefreshData", ex);
			}
		}

		// object used for lock
		private object _eLock = new object();

		public OpBarBase(StateType state, object tafSite) 
		{
			try
			{
				_tpsCtrlTpx = null;
				// In emergency state neither Rapid nor the Tpx child is created, _tpsCtrlTpx stays
				// null and Size is left unchanged, so Dispose must null-check both.
				if ( state != StateType.Emergency )
				{
					_rapid = new Rapid();
					_rapid.ExecutionStateChange += new Rapid.RapidExecutionStateChangeHandler( this.rapid_ExecutionStateChange );
				
				
					_tpsCtrlTpx = new TpsCtrlTpx(tafSite);

					_tpsCtrlTpx.GiveMeFocus += new DRAVEVIO.Robotics.Dcl.Rapid.Tpx.TpxEventHandler(_tpsCtrlTpx_GiveMeFocus);
					_tpsCtrlTpx.TpCompleted += new DRAVEVIO.Robotics.Dcl.Rapid.Tpx.TpxEventHandler(_tpsCtrlTpx_Completed);
					_tpsCtrlTpx.TpText += new DRAVEVIO.Robotics.Dcl.Rapid.Tpx.TpxEventHandler(_tpsCtrlTpx_TpText);
					// CloseMe is handled by _tpsCtrlTpx_TpLatest, which returns the bar to
					// Welcome.
					_tpsCtrlTpx.CloseMe += new DRAVEVIO.Robotics.Dcl.Rapid.Tpx.TpxEventHandler(_tpsCtrlTpx_TpLatest);
					Size = new Size(640, 390);
					Controls.Add(_tpsCtrlTpx);
				}
			}
			catch( GeneralException ge )
			{
				ExceptionHelp.ReThrowException( this, "OpBarBase", ge );
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException( this, "OpBarBase", ex );
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// The IsDisposed guard keeps a repeated Dispose call from running the release
				// steps and base.Dispose twice.
				if( !IsDisposed )
				{
					if( disposing )
					{
						if(_rapid != null)
						{
							// A newly created delegate removes the earlier subscription because
							// delegate equality compares target and method.
							_rapid.ExecutionStateChange -= new Rapid.RapidExecutionStateChangeHandler(this.rapid_ExecutionStateChange);
							_rapid.Dispose();
							_rapid = null;
						}
						if( _tpsCtrlTpx != null)
						{
							_tpsCtrlTpx.GiveMeFocus -= new DRAVEVIO.Robotics.Dcl.Rapid.Tpx.TpxEventHandler(_tpsCtrlTpx_GiveMeFocus);
							_tpsCtrlTpx.TpCompleted -= new DRAVEVIO.Robotics.Dcl.Rapid.Tpx.TpxEventHandler(_tpsCtrlTpx_Completed);
							_tpsCtrlTpx.TpText -= new DRAVEVIO.Robotics.Dcl.Rapid.Tpx.TpxEventHandler(_tpsCtrlTpx_TpText);
							_tpsCtrlTpx.CloseMe -= new DRAVEVIO.Robotics.Dcl.Rapid.Tpx.TpxEventHandler(_tpsCtrlTpx_TpLatest);
							_tpsCtrlTpx.Dispose();
							_tpsCtrlTpx = null;
						}
					}
					base.Dispose( disposing );
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException( this, "Dispose", ex );
			}
		}
		
		private void rapid_ExecutionStateChange( object sender, Rapid.ExecutionStateArgs args)
		{
			// Counts tasks in RapidRunning. For example, three tasks with one running gives 1 and
			// nothing is raised, while an empty task list gives 0 and raises Welcome.
			int tasksRapidRunning = 0;
				
			foreach ( Rapid.TaskExecutionState task in args.Task )
			{
				if ( task.State == ExecutionState.RapidRunning )
					tasksRapidRunning++;
			}
			if ( tasksRapidRunning == 0)
			{
				// The following is to make sure RAPID is executed.
				// This sleep so that PP_to_Main is guaranteed to be executed
				System.Threading.Thread.Sleep(200);
			
				// Invoke marshals to the UI thread and blocks the caller until the listeners have
				// returned; it throws while the bar has no window handle, which is reported here
				// instead of reaching the Rapid event source.
				try
				{
					Invoke(new EventHandler(rapid_ExecutionStateChangeUI),new object[]{sender, args});
				}
				catch (System.Exception ex)
				{
					ExceptionHelp.TraceHandledSystemExceptions( this, "rapid_ExecutionStateChange", ex );
				}
			}
		}

		/// <summary>
		/// Runs on the UI thread through Invoke; sender and args are ignored and the bar is always
		/// reset to Welcome.
		/// </summary>
		private void rapid_ExecutionStateChangeUI(object sender, System.EventArgs args)
		{
			OnRefreshData(OpBarBase.StatusRefreshArgs.Welcome);
		}

		private void _tpsCtrlTpx_GiveMeFocus(object sender, DRAVEVIO.Robotics.Dcl.Rapid.Tpx.TpxEventArgs e)
		{
			try
			{
				// An exact, case-sensitive match on these four output instructions selects
				// TpWrite; any other name, including null, selects TpReadx.
				if (e.InstructionName == "TPAbort" 
					|| e.InstructionName == "TPWrite"
					|| e.InstructionName == "TPPrint"
					|| e.InstructionName == "TPErase"
				   )
				{
					OnRefreshData(OpBarBase.StatusRefreshArgs.TpWrite);
				}
				else
				{
					OnRefreshData(OpBarBase.StatusRefreshArgs.TpReadx);
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.TraceHandledSystemExceptions( this, "_tpsCtrlTpx_GiveMeFocus", ex );
			}
		}

		private void _tpsCtrlTpx_Completed(object sender, DRAVEVIO.Robotics.Dcl.Rapid.Tpx.TpxEventArgs e)
		{
			try
			{
				OnRefreshData(OpBarBase.StatusRefreshArgs.Welcome);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.TraceHandledSystemExceptions( this, "_tpsCtrlTpx_Completed", ex );
			}
		}

		/// <summary>
		/// Text output always switches the bar to TpWrite, whatever instruction produced it.
		/// </summary>
		private void _tpsCtrlTpx_TpText(object sender, DRAVEVIO.Robotics.Dcl.Rapid.Tpx.TpxEventArgs e)
		{
			try
			{
				OnRefreshData(OpBarBase.StatusRefreshArgs.TpWrite);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.TraceHandledSystemExceptions( this, "_tpsCtrlTpx_TpText", ex );
			}
		}
		
		private void _tpsCtrlTpx_TpLatest(object sender, DRAVEVIO.Robotics.Dcl.Rapid.Tpx.TpxEventArgs e)
		{
			try
			{
				OnRefreshData(OpBarBase.StatusRefreshArgs.Welcome);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.TraceHandledSystemExceptions( this, "_tpsCtrlTpx_TpLatest", ex );
			}
		}
	}
}
