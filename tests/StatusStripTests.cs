/*
 * Checks the status bar and its strip by starting a virtual cell from console lines, sending more
 * lines through p.Do, and then asserting on the strip's text properties, its StatusBarState,
 * non-public fields reached by name, and pixels drawn by its controls. Each test runs inside
 * Pendant.Run with the shared Cell lines, sometimes with extra lines added through CellWith. These
 * lines start the cell in motors on and manual mode, with two normal tasks and two units, of which
 * ROB_1 is active. Several tests check that a notice such as a safety mode is hidden while remote
 * access, an operator request, a mode change, energy saving or an error message is shown, and that
 * it returns once that state ends.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>The status strip, driven by device console lines through the installed status bar.</summary>
    public class StatusStripTests
    {
        /// <summary>
        /// Baseline cell, also used by WaitPanelTests, which is why it is internal. The tests read
        /// "Stopped (2 of 2)" right after start, so T_ROB1 and T_PLC are both counted. Both units
        /// belong to T_ROB1, so a task panel change for T_ROB1 affects both. Lines added by
        /// CellWith come after these, so an added "state" or "mode" line sets the state the strip
        /// is installed in.
        /// </summary>
        internal static readonly string[] Cell =
        {
            "system CellA CTRL-01 127.0.0.1", "task T_ROB1 motion", "task T_PLC",
            "unit ROB_1 Robot T_ROB1 activated", "unit TRACK_1 ExternalSingle T_ROB1 activated", "activeunit ROB_1",
            "state MotorsOn", "mode Manual",
        };

        /// <summary>
        /// Appended lines keep their order after Cell. With no arguments this returns a copy of
        /// Cell.
        /// </summary>
        private static string[] CellWith(params string[] more)
        {
            return Cell.Concat(more).ToArray();
        }

        /// <summary>
        /// The table is keyed by unit name. The Hashtable indexer yields null for an unknown name,
        /// so the cast gives null and the caller's property access throws.
        /// </summary>
        private static MechanicalUnitStatus Unit(Pendant p, string name)
        {
            return (MechanicalUnitStatus)Pendant.Field<Hashtable>(p.Bar, "_mechUnitsStatusTable")[name];
        }

        /// <summary>What the control draws at (x, y).</summary>
        private static Color Pixel(Control control, int x, int y)
        {
            // The bitmap covers the whole control, so x and y are in the control's own
            // coordinates. GetPixel throws if they fall outside Width or Height.
            using (Bitmap bitmap = new Bitmap(control.Width, control.Height))
            {
                control.DrawToBitmap(bitmap, new Rectangle(0, 0, control.Width, control.Height));
                return bitmap.GetPixel(x, y);
            }
        }

        private static bool Same(Color expected, Color actual)
        {
            // Compares ARGB values because Color equality also compares the colour's name. A named
            // colour such as Color.Red would not equal the unnamed colour that GetPixel returns,
            // even when both hold the same value.
            return expected.ToArgb() == actual.ToArgb();
        }

        /// <summary>Taps the acknowledge item of the event message the event view shows.</summary>
        private static void AcknowledgeError(Pendant p)
        {
            // Clicking the _miOk item is how a test clears an error event, so the strip can fall
            // back to the state it showed before the error.
            object message = Pendant.Field<object>(p.Bar._eventBarBase, "_tpsCtrlEventMessage");
            Pendant.Field<DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem>(message, "_miOk").PerformClick();
        }

        private static StatusBarForm Window(string name)
        {
            // LastOrDefault takes the most recently opened form with that name. With none open it
            // returns null, and a following .Visible would throw.
            return Application.OpenForms.OfType<StatusBarForm>().LastOrDefault(form => form.Name == name);
        }

        [Fact]
        public void StripReadsStateModeExecutionAndIdentityAndFollowsChanges()
        {
            // No "exec" line has run, so both normal tasks count as stopped. The identity is built
            // from the system and controller names of the "system" line as "name (controller)".
            // The table holds one entry per "unit" line, which gives two.
            Pendant.Run(p =>
            {
                Assert.Equal("Motors on", p.Strip.ControllerState);
                Assert.Equal("Manual", p.Strip.OperationalMode);
                Assert.Equal("Stopped (2 of 2)", p.Strip.ExecutionMode);
                Assert.Equal("CellA (CTRL-01)", Pendant.Field<string>(p.Strip, "_strRCIdentity"));
                Assert.Equal(2, Pendant.Field<System.Collections.Hashtable>(p.Bar, "_mechUnitsStatusTable").Count);

                // Lines given to one Do are applied in order, so the last state and mode win.
                p.Do("state MotorsOff", "mode Auto");
                Assert.Equal("Motors off", p.Strip.ControllerState);
                Assert.Equal("Auto", p.Strip.OperationalMode);
            }, Cell);
        }
        [Fact]
        public void StateModeAndSpeedFollowTheController()
        {
            Pendant.Run(p =>
            {
                // Enum-like console values are shown as spaced text, for example GuardStop as
                // "Guard stop" and ManualFullSpeed as "Manual full speed", and the speed is
                // wrapped as "(Speed 75%)".
                p.Do("state GuardStop", "mode ManualFullSpeed", "speed 75");
                Assert.Equal("Guard stop", p.Strip.ControllerState);
                Assert.Equal("Manual full speed", p.Strip.OperationalMode);
                Assert.Equal("(Speed 75%)", p.Strip.Speed);

                // From the console's thread, as in the example: the handlers marshal to the UI thread.
                System.Threading.Tasks.Task line = System.Threading.Tasks.Task.Run(() => VirtualController.Execute("mode Auto"));
                // The mode change comes from another thread, so reading the strip at once could
                // miss it. The check waits until both the task has finished and the strip shows
                // Auto, and Pump must report that this happened.
                Assert.True(Pendant.Pump(() => line.IsCompleted && p.Strip.OperationalMode == "Auto"));

                // With soft safety a guard stop reads as motors off.
                p.Do("softsafety on", "state GuardStop");
                // The order matters here: soft safety is switched on before the guard stop
                // arrives.
                Assert.Equal("Motors off", p.Strip.ControllerState);
            }, CellWith());
        }

        [Fact]
        public void InstalledInSysFailShowsItAndCrossesTheOperatorButton()
        {
            // The added "state SysFail" comes after Cell's "state MotorsOn", so the bar is
            // installed while the controller is already in system failure.
            Pendant.Run(p =>
            {
                Assert.Equal("System failure", p.Strip.ControllerState);
                // In system failure the execution text is empty rather than a task count.
                Assert.Equal(string.Empty, p.Strip.ExecutionMode);
                Assert.False(p.Bar._pnlOpWnd.Enabled);
                Assert.True(DclBase.SysFailState);
                // The red cross runs corner to corner over the 50x45 button.
                Assert.True(Same(Color.Red, Pixel(p.Bar._pnlOpWnd, 25, 22)));
            }, CellWith("state SysFail"));
        }

        [Fact]
        public void ExecutionCountsRunningNormalTasksOnly()
        {
            // T_SUPERVISE is a SemiStatic task, so it stays out of the "of 2" total. Its running
            // state never changes the count.
            Pendant.Run(p =>
            {
                Assert.Equal("Stopped (2 of 2)", p.Strip.ExecutionMode);
                p.Do("exec T_ROB1 Running");
                // One of the two normal tasks runs, so the strip shows Running with a count of 1.
                // It shows Stopped again only once both normal tasks have stopped.
                Assert.Equal("Running (1 of 2)", p.Strip.ExecutionMode);
                p.Do("exec T_SUPERVISE Running");
                Assert.Equal("Running (1 of 2)", p.Strip.ExecutionMode);
                p.Do("exec T_PLC Running");
                Assert.Equal("Running (2 of 2)", p.Strip.ExecutionMode);
                p.Do("exec T_ROB1 Stopped", "exec T_PLC Stopped");
                Assert.Equal("Stopped (2 of 2)", p.Strip.ExecutionMode);
            }, CellWith("task T_SUPERVISE SemiStatic"));
        }

        [Fact]
        public void UnitIconsFollowTaskPanelActiveUnitActivationAndCoordination()
        {
            // All pixel checks use row 13. Columns 408 and 425 lie inside the ROB_1 and TRACK_1
            // icons, 431 lies inside TRACK_1's icon, and 407 lies on ROB_1's frame one pixel to
            // the left of its icon.
            Pendant.Run(p =>
            {
                // ROB_1 is drawn at x 408 and TRACK_1 at 425; their frames start one pixel up and left.
                Color highlight = TpsControl.DRAVEVIO_BG_Head_B;
                // Cell makes ROB_1 the active unit, so it is marked for jogging and its icon is
                // drawn with the highlight colour.
                Assert.True(Unit(p, "ROB_1").IsActiveMechUnit && Unit(p, "ROB_1").MechUnitJogging);
                Assert.True(Same(highlight, Pixel(p.Strip, 408, 13)));
                Assert.False(Unit(p, "TRACK_1").MechUnitJogging);

                // Both units belong to T_ROB1, so deactivating that task's panel deactivates both,
                // and TRACK_1's icon turns black at column 431.
                p.Do("taskpanel T_ROB1 Deactivated");
                Assert.False(Unit(p, "ROB_1").MechUnitActivated);
                Assert.False(Unit(p, "TRACK_1").MechUnitActivated);
                Assert.True(Same(Color.Black, Pixel(p.Strip, 431, 13)));

                // After the task is reactivated, TRACK_1 becomes the active unit, so the highlight
                // moves to its icon and ROB_1 loses both the active and the jogging marks.
                p.Do("taskpanel T_ROB1 Activated", "activeunit TRACK_1");
                Assert.True(Unit(p, "TRACK_1").MechUnitActivated && Unit(p, "TRACK_1").IsActiveMechUnit);
                Assert.False(Unit(p, "ROB_1").IsActiveMechUnit || Unit(p, "ROB_1").MechUnitJogging);
                Assert.False(Same(Color.Black, Pixel(p.Strip, 431, 13)));
                Assert.True(Same(highlight, Pixel(p.Strip, 425, 13)));

                // Redefining ROB_1 as coordinated leaves it not activated but jogging with the
                // active unit, so a black frame appears at column 407.
                p.Do("unit ROB_1 Robot T_ROB1 coordinated");
                Assert.False(Unit(p, "ROB_1").MechUnitActivated);
                Assert.True(Unit(p, "ROB_1").MechUnitJogging);
                Assert.True(Same(Color.Black, Pixel(p.Strip, 407, 13)));

                // Auto draws no jog frames.
                p.Do("mode Auto");
                Assert.False(Same(Color.Black, Pixel(p.Strip, 407, 13)));
            }, CellWith());
        }

        [Fact]
        public void SafetyModesShowTheirNoticeAndGoBack()
        {
            Pendant.Run(p =>
            {
                // Each safety line switches the strip to its own notice state, and "safety None"
                // returns it to plain status info. This only works because the test adds an option
                // line.
                p.Do("safety Service");
                Assert.Equal(StatusBarStates.ServiceModeInfo, p.Strip.StatusBarState);
                p.Do("safety Commissioning");
                Assert.Equal(StatusBarStates.CommissioningModeInfo, p.Strip.StatusBarState);
                p.Do("safety None");
                Assert.Equal(StatusBarStates.StatusInfo, p.Strip.StatusBarState);
            }, CellWith("option SAFEMOVEPRO"));
        }

        [Fact]
        public void RemoteAccessInAutoShowsTheClientAndClearsWithTheLastRelease()
        {
            Pendant.Run(p =>
            {
                // In Auto mode a UAS grant raises the remote access alert. The alert text puts the
                // three grant fields in a different order from the line (computer, user,
                // application), joined by two spaces.
                p.Do("mastership UAS Granted Bob PC-12 Studio");
                Assert.Equal(StatusBarStates.RemoteAccessInfo, p.Strip.StatusBarState);
                Assert.Equal("PC-12  Bob  Studio", p.Strip.AlertMessageText);

                // The notice stays on remote access through the Commissioning change. When UAS is
                // released, the text switches to the Motion holder, who still holds mastership.
                p.Do("mastership Motion Granted Ann PC-7 Tool", "safety Commissioning", "mastership UAS None");
                Assert.Equal(StatusBarStates.RemoteAccessInfo, p.Strip.StatusBarState);
                Assert.Equal("PC-7  Ann  Tool", p.Strip.AlertMessageText);

                // Once the last holder releases, the strip falls back to the Commissioning notice
                // set earlier, not to plain status info.
                p.Do("mastership Motion None");
                Assert.Equal(StatusBarStates.CommissioningModeInfo, p.Strip.StatusBarState);
            }, CellWith("option SAFEMOVEPRO", "mode Auto"));
        }

        [Fact]
        public void ReflectorMessagesFromOtherAppsReachTheStrip()
        {
            Pendant.Run(p =>
            {
                // Reflector lines stand for broadcast messages from other applications. Each flag
                // follows the ON or OFF that is sent, and JOYSTICK_MSG OFF sets JoystickDisabled.
                p.Do("reflect NONMOTIONEXECUTION_CHANGED ON");
                Assert.True(Pendant.Field<bool>(p.Strip, "_nonMotExeActivated"));
                p.Do("reflect NONMOTIONEXECUTION_CHANGED OFF", "reflect JOYSTICK_MSG OFF");
                Assert.False(Pendant.Field<bool>(p.Strip, "_nonMotExeActivated"));
                Assert.True(p.Strip.JoystickDisabled);
                p.Do("reflect JOYSTICK_MSG ON");
                Assert.False(p.Strip.JoystickDisabled);

                // A stale jogging flag is read again from the controller.
                Unit(p, "TRACK_1").MechUnitJogging = true;
                p.Do("reflect JOGGING_SETTINGS WORKOBJECT_CHANGED");
                Assert.False(Unit(p, "TRACK_1").MechUnitJogging);

                // The button is pressed only after pumping, because OpenView acts after a timer,
                // as the next test shows.
                TpsCtrlStatusBar.OpenView(TpsCtrlStatusBar.ViewType.Operator);
                Assert.True(Pendant.Pump(() => p.Bar._pnlOpWnd.Pressed));
                p.Do("reflect SERV_ROUT CLOSE_OP_WND");
                Assert.False(p.Bar._pnlOpWnd.Pressed);
                p.Do("reflect TPSHOW SHOW");
                Assert.True(p.Bar._pnlOpWnd.Pressed);
            }, CellWith());
        }

        [Fact]
        public void OpenViewPressesItsButtonAndOpensItsWindowAfterItsTimer()
        {
            Pendant.Run(p =>
            {
                // Right after OpenView the button is still up. It goes down only once its timer
                // has run during Pump, and at that point the operator launcher is visible.
                TpsCtrlStatusBar.OpenView(TpsCtrlStatusBar.ViewType.Operator);
                Assert.False(p.Bar._pnlOpWnd.Pressed);
                Assert.True(Pendant.Pump(() => p.Bar._pnlOpWnd.Pressed));
                Assert.True(TpsCtrlOpLauncher.IsVisible);

                // Opening the event view releases the operator button and hides the launcher, so
                // only one view is open at a time.
                TpsCtrlStatusBar.OpenView(TpsCtrlStatusBar.ViewType.Event);
                Assert.True(Pendant.Pump(() => p.Strip.Pressed));
                Assert.False(p.Bar._pnlOpWnd.Pressed);
                Assert.False(TpsCtrlOpLauncher.IsVisible);
                Assert.True(Window("EventLog").Visible);
            }, CellWith());
        }

        [Fact]
        public void UninstallStopsReactingAndDisposeUnsubscribesEverything()
        {
            Pendant.Run(p =>
            {
                // After Uninstall the strip keeps the values it had when installed. Speed stays
                // empty because Cell has no speed line.
                p.Bar.Uninstall();
                p.Do("state GuardStop", "mode Auto", "speed 50", "safety Service", "mastership UAS Granted Bob PC-12 Studio",
                    "reflect JOYSTICK_MSG OFF");
                Assert.Equal("Motors on", p.Strip.ControllerState);
                Assert.Equal("Manual", p.Strip.OperationalMode);
                Assert.Equal(string.Empty, p.Strip.Speed);
                Assert.Equal(StatusBarStates.StatusInfo, p.Strip.StatusBarState);
                Assert.False(p.Strip.JoystickDisabled);

                // After Dispose, console lines, reflector messages and OpenView must cause no
                // errors. Errors must return an empty string for the whole block. The pump
                // condition never holds, so the full given span passes and any pending timers get
                // a chance to fire.
                Assert.Equal(string.Empty, Pendant.Errors(() =>
                {
                    p.Bar.Dispose();
                    p.Do("state MotorsOn", "mode Manual", "speed 10", "exec T_ROB1 Running", "taskpanel T_ROB1 Deactivated",
                        "activeunit TRACK_1", "unit ROB_1 Robot T_ROB1", "safety None", "mastership UAS None",
                        "reflect TPSHOW SHOW", "reflect JOYSTICK_MSG ON");
                    TpsCtrlStatusBar.OpenView(TpsCtrlStatusBar.ViewType.Event);
                    Pendant.Pump(() => false, 100);
                }));
            }, CellWith("option SAFEMOVEPRO"));
        }

        [Fact]
        public void SafetyModesAreFollowedOnlyWithASafetyOption()
        {
            Pendant.Run(p =>
            {
                // With no option line, a safety mode line leaves the strip on status info.
                p.Do("safety Commissioning");
                Assert.Equal(StatusBarStates.StatusInfo, p.Strip.StatusBarState);
            }, CellWith());
        }

        [Fact]
        public void SafetyNoticeComesBackWhenAModeChangeOrEnergySavingEnds()
        {
            Pendant.Run(p =>
            {
                // AutoChange opens the mode change dialog, which hides the safety notice. The
                // notice comes back once the mode settles on Auto.
                p.Do("safety Service", "mode AutoChange");
                Assert.NotNull(p.Dialog<TpsCtrlOpModeChange>());
                Assert.Equal(StatusBarStates.StatusInfo, p.Strip.StatusBarState);
                p.Do("mode Auto");
                Assert.Equal(StatusBarStates.ServiceModeInfo, p.Strip.StatusBarState);

                // Energy saving in Pausing hides the notice as well, and Normal brings it back.
                p.Do("safety Commissioning", "energy Pausing");
                Assert.Equal(StatusBarStates.StatusInfo, p.Strip.StatusBarState);
                p.Do("energy Normal");
                Assert.Equal(StatusBarStates.CommissioningModeInfo, p.Strip.StatusBarState);
            }, CellWith("option SAFEMOVEBASIC"));
        }

        [Fact]
        public void SafetyNoticeComesBackAfterAnOperatorMessageAndAnError()
        {
            Pendant.Run(p =>
            {
                // An operator write presses the operator window button and puts the bar in
                // OperatorRequest. Running and then stopping the task ends the request, and the
                // safety notice returns.
                p.Do("safety Service", "tp T_ROB1 TPWrite Hello");
                Assert.True(p.Bar._pnlOpWnd.Pressed);
                Assert.Equal(TpsCtrlStatusBar.InternalStates.OperatorRequest, p.Bar._currentState);
                p.Do("exec T_ROB1 Running", "exec T_ROB1 Stopped");
                Assert.Equal(StatusBarStates.ServiceModeInfo, p.Strip.StatusBarState);

                // The message text is the number and title before " | ". After the error is
                // acknowledged the strip goes back to the safety notice, not to status info.
                p.Do("event 1 Error 10100 Brake fault | The brake failed.");
                Assert.Equal(StatusBarStates.Message, p.Strip.StatusBarState);
                Assert.Equal("10100 Brake fault", p.Strip.MessageText);
                AcknowledgeError(p);
                Assert.Equal(StatusBarStates.ServiceModeInfo, p.Strip.StatusBarState);
            }, CellWith("option PROFISAFEFD"));
        }

        [Fact]
        public void RemoteAccessAlertOutlastsOperatorRequestsAndComesBackAfterAnError()
        {
            Pendant.Run(p =>
            {
                // While remote access is shown in Auto, an operator question does not take over
                // the strip and does not press the operator window button.
                p.Do("mastership UAS Granted Bob PC-12 Studio", "tp T_ROB1 TPReadFK Pick one | A | B");
                Assert.Equal(StatusBarStates.RemoteAccessInfo, p.Strip.StatusBarState);
                Assert.False(p.Bar._pnlOpWnd.Pressed);

                p.Do("event 1 Error 10100 Brake fault | The brake failed.");
                Assert.Equal(StatusBarStates.Message, p.Strip.StatusBarState);
                AcknowledgeError(p);
                Assert.Equal(StatusBarStates.RemoteAccessInfo, p.Strip.StatusBarState);
            }, CellWith("mode Auto"));
        }

        [Fact]
        public void OutsideAutoAGrantRaisesNoAlertButAReleaseStillClearsIt()
        {
            Pendant.Run(p =>
            {
                // Cell is in Manual mode, so a grant there raises no alert.
                p.Do("mastership Motion Granted Bob PC-12 Studio");
                Assert.Equal(StatusBarStates.StatusInfo, p.Strip.StatusBarState);

                // Once the alert has been raised in Auto, switching back to Manual keeps it. The
                // release still clears it, back to status info.
                p.Do("mode Auto", "mastership UAS Granted Ann PC-7 Tool", "mode Manual");
                Assert.Equal(StatusBarStates.RemoteAccessInfo, p.Strip.StatusBarState);
                p.Do("mastership UAS None");
                Assert.Equal(StatusBarStates.StatusInfo, p.Strip.StatusBarState);
            }, CellWith());
        }
    }
}
