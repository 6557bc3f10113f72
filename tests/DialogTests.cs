/*
 * Drives a simulated pendant through its info-bar dialogs: Pendant.Run builds it with the start-up
 * lines that Cell gives, and each test feeds controller events as text commands through p.Do,
 * presses dialog buttons and checks the dialog texts, button states, the status strip and the bar
 * state. Requests the pendant sends are read from VirtualController.Requests. Mark takes the count
 * before an action and Since returns what was appended after it, so each assertion sees only the
 * requests that action caused, in order. Expected texts are built from resource keys and compared
 * after Text turns CRLF into LF. Private fields are reached by name through Pendant.Field, so
 * renaming them in the dialogs breaks these tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using Xunit;
using States = DRAVEVIO.Robotics.Tps.Controls.TpsCtrlStatusBar.InternalStates;

namespace Tests
{
    /// <summary>The info bar's dialogs: operating-mode change, remote mastership request, energy saving, new I/O devices.</summary>
    public class DialogTests
    {
        /// <summary>
        /// One resource manager serves every test. Expected texts are looked up by key rather than
        /// written out, so the assertions follow the resource tables and not one language.
        /// </summary>
        private static readonly TpsResourceManager Rm = new TpsResourceManager();

        private static string T(string key) => Rm.GetString(key);

        /// <summary>A text of the operating-mode change dialog.</summary>
        private static string M(string key) => Rm.GetString("STBOPM_TXT_" + key);

        /// <summary>
        /// Expected multi-line texts use a bare "\n" to match Text, which normalises line ends.
        /// Empty arguments give blank lines: Lines("A", "", "B") is "A\n\nB".
        /// </summary>
        private static string Lines(params string[] lines) => string.Join("\n", lines);

        /// <summary>
        /// The shared start-up lines of StatusStripTests.Cell come first, and extras are appended
        /// after them in the order given. Cell("option KLMODESWITCH") therefore starts the pendant
        /// with the keyless mode switch on top of the common set-up.
        /// </summary>
        private static string[] Cell(params string[] extra) => StatusStripTests.Cell.Concat(extra).ToArray();

        /// <summary>
        /// The count of requests so far. It is passed to Since to cut off everything sent before
        /// the action under test.
        /// </summary>
        private static int Mark() => VirtualController.Requests.Count;

        /// <summary>The requests the controller received since the mark.</summary>
        private static string[] Since(int mark) => VirtualController.Requests.Skip(mark).ToArray();

        /// <summary>What the pendant sends when it takes mastership back.</summary>
        private static readonly string[] TakeBack = { "RequestMaster UAS", "RequestMaster Motion" };

        /// <summary>
        /// The button is read from a private field by its name, so a dialog whose field is renamed
        /// makes Pendant.Field fail here rather than the assertion.
        /// </summary>
        private static Button Btn(Control owner, string field) => Pendant.Field<Button>(owner, field);

        private static void Click(Control owner, string field) => Btn(owner, field).PerformClick();

        /// <summary>
        /// The information box may hold CRLF line ends, and they are replaced so that strings built
        /// with Lines compare equal.
        /// </summary>
        private static string Text(TpsCtrlOpModeChange dialog) =>
            Pendant.Field<TextBoxBase>(dialog, "_textBoxInformation").Text.Replace("\r\n", "\n");

        /// <summary>Every dialog of that type the site holds (each in its frame).</summary>
        private static T[] All<T>(Pendant p) where T : Control =>
            p.Window.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<T>()).ToArray();

        /// <summary>
        /// Searches only the window's direct children (searchAllChildren false) and takes the last
        /// match in control order. It gives null when no message box is open, which several tests
        /// assert after OK.
        /// </summary>
        private static Control Box(Pendant p) => p.Window.Controls.Find("GTPUMessageBox", false).LastOrDefault();

        /// <summary>
        /// Sends an error directive together with a mode change in one Do, so the directive is in
        /// place before OK sends the acknowledgement. It returns whatever operating-mode dialog is
        /// open afterwards, or null when the pendant closed it.
        /// </summary>
        private static TpsCtrlOpModeChange AckFails(Pendant p, string error, string mode)
        {
            p.Do(error, "mode " + mode);
            Click(p.Dialog<TpsCtrlOpModeChange>(), "_btn_OK");
            return p.Dialog<TpsCtrlOpModeChange>();
        }

        /// <summary>
        /// Auto change with conditions: the conditions must be acknowledged before OK is enabled.
        /// Cancel stays hidden without the keyless switch, and OK ends the change and returns the
        /// bar to Welcome.
        /// </summary>
        [Fact]
        public void AutoChangeWithConditionsShowsOneLinePerConditionAndOkAcknowledges()
        {
            Pendant.Run(p =>
            {
                // Each Name=Enabled/Disabled pair sets one auto condition and cycle sets the
                // execution cycle. Conditions not named produce no line in the text.
                p.Do("mode AutoChange DisableTasks=Enabled BlockedSignals=Disabled ApplyExecutionCycle=Enabled cycle=Once");
                TpsCtrlOpModeChange dialog = p.Dialog<TpsCtrlOpModeChange>();
                Assert.Equal(M("GTPUWARNING_AUTOCONDITION"), dialog.Text);
                // The text is laid out as the mode heading, a blank line, one line per condition
                // and another blank line, then the acknowledge and cancel hints. Here
                // DisableTasks=Enabled gives DISABLEDTASKS_ENABLED, BlockedSignals=Disabled gives
                // BLOCKEDSIGNALS_KEPT and ApplyExecutionCycle=Enabled with cycle=Once gives
                // RUNMODE_ONCE.
                Assert.Equal(Lines(M("MANAUTO"), "", M("DISABLEDTASKS_ENABLED"), M("BLOCKEDSIGNALS_KEPT"),
                    M("RUNMODE_ONCE"), "", M("OP_ACK_COND"), M("OPCANCEL")), Text(dialog));
                Assert.True(Btn(dialog, "_btn_ack_conditions").Visible);
                Assert.False(Btn(dialog, "_btn_OK").Enabled);
                Assert.False(Btn(dialog, "_btn_Cancel").Visible);
                // While the dialog is open, the bar is in OPModeRequest and the strip shows the
                // pending mode rather than the current one.
                Assert.Equal(States.OPModeRequest, p.Bar._currentState);
                Assert.Equal("Changing to Auto", p.Strip.OperationalMode);

                Click(dialog, "_btn_ack_conditions");
                Assert.True(Btn(dialog, "_btn_OK").Enabled);
                int mark = Mark();
                Click(dialog, "_btn_OK");
                // The order is checked: the acknowledgement comes first, then mastership is taken
                // back, UAS before Motion.
                Assert.Equal(new[] { "AcknowledgeAutoChange" }.Concat(TakeBack), Since(mark));
                Assert.Null(p.Dialog<TpsCtrlOpModeChange>());
                Assert.Equal("Auto", p.Strip.OperationalMode);
                Assert.Equal(States.Welcome, p.Bar._currentState);
            }, Cell());
        }

        /// <summary>
        /// Full speed change with the keyless switch option. OK sends only the acknowledgement,
        /// with no mastership take-back, unlike the auto change above. Cancel sets manual reduced
        /// speed and then takes mastership back.
        /// </summary>
        [Fact]
        public void FullSpeedChangeOkAcknowledgesAndCancelWithKeylessSwitchSetsManualReduced()
        {
            Pendant.Run(p =>
            {
                p.Do("mode ManualFullSpeedChange");
                TpsCtrlOpModeChange dialog = p.Dialog<TpsCtrlOpModeChange>();
                Assert.Equal(M("GTPUWARNING"), dialog.Text);
                // With the keyless switch, the last line is the on-screen cancel hint instead of
                // OPCANCEL, and Cancel is shown.
                Assert.Equal(Lines(M("MANFULL"), "", M("ACK"), M("OPCANCEL_ONSCREEN")), Text(dialog));
                Assert.True(Btn(dialog, "_btn_Cancel").Visible);
                int mark = Mark();
                Click(dialog, "_btn_OK");
                Assert.Equal(new[] { "AcknowledgeManualFullSpeedChange" }, Since(mark));
                Assert.Equal("Manual full speed", p.Strip.OperationalMode);
                // The strip is back in Welcome: an error pops up its message.
                p.Do("event 1 Error 10100 Brake fault | The brake failed.");
                Assert.Equal("10100 Brake fault", p.Strip.MessageText);
                Assert.True(Pendant.Field<Control>(p.Bar._eventBarBase, "_tpsCtrlEventMessage").Visible);

                p.Do("mode ManualFullSpeedChange");
                mark = Mark();
                Click(p.Dialog<TpsCtrlOpModeChange>(), "_btn_Cancel");
                // Cancel asks for ManualReduced explicitly, and the strip then shows "Manual".
                Assert.Equal(new[] { "SetOperationMode ManualReduced" }.Concat(TakeBack), Since(mark));
                Assert.Null(p.Dialog<TpsCtrlOpModeChange>());
                Assert.Equal("Manual", p.Strip.OperationalMode);
            }, Cell("option KLMODESWITCH"));
        }

        /// <summary>
        /// The controller reaching the target mode on its own closes the dialog without any button
        /// press. Each case sends exactly the take-back requests and leaves the bar in Welcome.
        /// </summary>
        [Fact]
        public void ControllerAnsweringAutoOrManualClosesDialogAndTakesMastershipBack()
        {
            Pendant.Run(p =>
            {
                // Each pair holds the change mode that opens the dialog, then the mode the
                // controller reports next.
                foreach (string[] change in new[] { new[] { "AutoChange", "Auto" }, new[] { "ManualFullSpeedChange", "Manual" } })
                {
                    p.Do("mode " + change[0]);
                    Assert.NotNull(p.Dialog<TpsCtrlOpModeChange>());
                    int mark = Mark();
                    p.Do("mode " + change[1]);
                    Assert.Null(p.Dialog<TpsCtrlOpModeChange>());
                    Assert.Equal(TakeBack, Since(mark));
                    Assert.Equal(States.Welcome, p.Bar._currentState);
                }
            }, Cell());
        }

        /// <summary>
        /// No Do runs here, so the dialog must come from the start-up line alone. Its target mode,
        /// text heading and strip text are checked.
        /// </summary>
        [Fact]
        public void ModeChangeInProgressAtStartIsShownAtOnce()
        {
            Pendant.Run(p =>
            {
                TpsCtrlOpModeChange dialog = p.Dialog<TpsCtrlOpModeChange>();
                Assert.Equal(Controller.OperatingModeType.ManualFullSpeedChange, dialog.OperationalModeTransitionToMode);
                Assert.StartsWith(M("MANFULL"), Text(dialog));
                Assert.Equal("Changing to Manual full speed", p.Strip.OperationalMode);
            }, Cell("mode ManualFullSpeedChange"));
        }

        /// <summary>
        /// Three rounds of a failed auto acknowledgement. A rejection without the keyless switch
        /// leaves the dialog open with neither OK nor Cancel. A failure with the switch adds the
        /// controller's message and an on-screen Cancel. A rejection with the switch closes the
        /// dialog, falls back to manual and shows a warning box.
        /// </summary>
        [Fact]
        public void AutoAcknowledgementRejectedOrFailedComesBackWithOnlyCancelOrReturnsToManualWithKeylessSwitch()
        {
            Pendant.Run(p =>
            {
                TpsCtrlOpModeChange dialog = AckFails(p, "reject next", "AutoChange");
                Assert.Equal(Lines(M("AUTOACK_REJECTED"), "", M("OPCANCEL")), Text(dialog));
                Assert.False(Btn(dialog, "_btn_OK").Visible);
                Assert.False(Btn(dialog, "_btn_Cancel").Visible);
                // The dialog is cleared by returning to Manual, and the keyless switch option is
                // turned on for the rounds that follow.
                p.Do("mode Manual", "option KLMODESWITCH");

                dialog = AckFails(p, "fail next", "AutoChange");
                // The failure text carries the controller's error message as its own paragraph,
                // between the heading and the cancel hint.
                Assert.Equal(Lines(M("AUTOACK_FAILED"), "", "The operating mode change failed.", "", M("OPCANCEL_ONSCREEN")), Text(dialog));
                Assert.False(Btn(dialog, "_btn_OK").Visible);
                Assert.True(Btn(dialog, "_btn_Cancel").Visible);
                int mark = Mark();
                Click(dialog, "_btn_Cancel");
                // Only the first request is checked, so whatever follows the SetOperationMode on
                // Cancel is left unasserted here.
                Assert.Equal("SetOperationMode ManualReduced", Since(mark)[0]);
                Assert.Null(p.Dialog<TpsCtrlOpModeChange>());

                mark = Mark();
                Assert.Null(AckFails(p, "reject next", "AutoChange"));
                // The keyless-switch rejection sends the acknowledgement, then ManualReduced, then
                // the take-back, all from the single OK press.
                Assert.Equal(new[] { "AcknowledgeAutoChange", "SetOperationMode ManualReduced" }.Concat(TakeBack), Since(mark));
                Assert.Equal(T("COMMON_TXT_WARNING"), Box(p).Controls["Caption"].Text);
                Assert.Equal(M("AUTOACK_REJECTED_KEYLESS"), Box(p).Controls["Text"].Text);
                Assert.Equal("Manual", p.Strip.OperationalMode);
            }, Cell());
        }

        /// <summary>
        /// The same three rounds as the auto case, for the manual full speed change, using the
        /// FULLACK texts.
        /// </summary>
        [Fact]
        public void FullSpeedAcknowledgementRejectedOrFailedComesBackWithOnlyCancelOrReturnsToManualWithKeylessSwitch()
        {
            Pendant.Run(p =>
            {
                TpsCtrlOpModeChange dialog = AckFails(p, "reject next", "ManualFullSpeedChange");
                Assert.Equal(Lines(M("FULLACK_REJECTED"), "", M("OPCANCEL")), Text(dialog));
                Assert.False(Btn(dialog, "_btn_OK").Visible);
                p.Do("mode Manual", "option KLMODESWITCH");

                dialog = AckFails(p, "fail next", "ManualFullSpeedChange");
                // StartsWith leaves the trailing cancel hint unchecked. The Cancel button being
                // visible stands in for it.
                Assert.StartsWith(Lines(M("FULLACK_FAILED"), "", "The operating mode change failed."), Text(dialog));
                Assert.True(Btn(dialog, "_btn_Cancel").Visible);
                Click(dialog, "_btn_Cancel");

                int mark = Mark();
                Assert.Null(AckFails(p, "reject next", "ManualFullSpeedChange"));
                Assert.Equal(new[] { "AcknowledgeManualFullSpeedChange", "SetOperationMode ManualReduced" }.Concat(TakeBack), Since(mark));
                Assert.Equal(M("FULLACK_REJECTED_KEYLESS"), Box(p).Controls["Text"].Text);
            }, Cell());
        }

        /// <summary>
        /// With soft safety on, an auto change is acknowledged at once and no dialog opens. A
        /// failed acknowledgement instead shows an error box with the keyless rejection text.
        /// </summary>
        [Fact]
        public void SoftSafetyAcknowledgesWithoutDialogAndAFailedAcknowledgementResetsTheModeKey()
        {
            Pendant.Run(p =>
            {
                int mark = Mark();
                p.Do("mode AutoChange");
                Assert.Null(p.Dialog<TpsCtrlOpModeChange>());
                Assert.Equal(new[] { "AcknowledgeAutoChange" }.Concat(TakeBack), Since(mark));
                Assert.Equal("Auto", p.Strip.OperationalMode);

                // In the first pass the failed acknowledgement is followed by a write of 0 to
                // VP_MODEKEY. The second pass comes after that write, and there the test expects
                // the acknowledgement alone. The null entry is filtered out before comparing.
                foreach (string expectedWrite in new[] { "WriteSignal VP_MODEKEY 0", null })
                {
                    p.Do("mode Manual", "fail next");
                    mark = Mark();
                    p.Do("mode AutoChange");
                    // "fail next" was sent with the preceding "mode Manual", so it applies to the
                    // acknowledgement caused by this AutoChange.
                    Assert.Equal(new[] { "AcknowledgeAutoChange", expectedWrite }.Where(r => r != null), Since(mark));
                    Assert.Null(p.Dialog<TpsCtrlOpModeChange>());
                    Assert.Equal(T("VIEWCAL_TXT_GTPUERROR"), Box(p).Controls["Caption"].Text);
                    Assert.Equal(M("AUTOACK_REJECTED_KEYLESS"), Box(p).Controls["Text"].Text);
                    ((Button)Box(p).Controls["OK"]).PerformClick();
                }
            }, Cell("softsafety on", "signal VP_MODEKEY 1"));
        }

        /// <summary>
        /// A user holding FP_UAS_AUTO_LOGOFF is logged off when the auto change is acknowledged.
        /// The test observes this as a single "Logon" message for the default user on the UAS
        /// reflector category.
        /// </summary>
        [Fact]
        public void UserWithAutoLogoffGrantIsLoggedOffAfterAcknowledge()
        {
            List<TafReflectionMessage> sent = new List<TafReflectionMessage>();
            // Every message published on the UAS category is recorded in the list, so the count
            // shows how many logons were sent.
            TafReflectorEventHandler uas = (sender, message) => sent.Add(message);
            Pendant.Run(p =>
            {
                TafReflector.SubscribeCategory(p, uas, "UAS");
                try
                {
                    p.Do("mode AutoChange");
                    TpsCtrlOpModeChange dialog = p.Dialog<TpsCtrlOpModeChange>();
                    // With the grant, the UAS_LOGOFF notice follows the acknowledge hint after a
                    // blank line, in place of the cancel hint.
                    Assert.Equal(Lines(M("MANAUTO"), "", M("ACK"), "", M("UAS_LOGOFF")), Text(dialog));
                    Click(dialog, "_btn_OK");
                    Assert.Equal("Logon", sent.Single().Message);
                    Assert.Equal("Default User", ((LogonInfo)sent.Single().Data).User);

                    // Without the grant, or as the default user, the cancel hint stands instead and OK sends nothing.
                    foreach (string[] lines in new[] { new[] { "revoke FP_UAS_AUTO_LOGOFF" }, new[] { "user Default User", "grant FP_UAS_AUTO_LOGOFF" } })
                    {
                        // Each variant runs its set-up lines, then leaves and re-enters AutoChange
                        // so that a new dialog is built under the changed user or grant.
                        p.Do(lines.Concat(new[] { "mode Manual", "mode AutoChange" }).ToArray());
                        dialog = p.Dialog<TpsCtrlOpModeChange>();
                        Assert.EndsWith(M("ACK") + "\n" + M("OPCANCEL"), Text(dialog));
                        Click(dialog, "_btn_OK");
                        // Still a single message: the logon from the first OK, so the later
                        // presses sent none.
                        Assert.Single(sent);
                    }
                }
                finally
                {
                    // The subscription is removed even when an assertion fails, so the handler
                    // does not keep recording after this test.
                    TafReflector.UnsubscribeCategory(p, uas, "UAS");
                }
            }, Cell("user Operator", "grant FP_UAS_AUTO_LOGOFF"));
        }

        /// <summary>
        /// A remote request in manual mode opens the mastership dialog with the three words after
        /// the id filled into the request text in order. Grant releases mastership and gives
        /// privileges to id 7. Take afterwards takes mastership back, withdraws them and closes the
        /// dialog.
        /// </summary>
        [Fact]
        public void RemoteRequestInManualIsGrantedThenTakenBack()
        {
            Pendant.Run(p =>
            {
                p.Do("request 7 Bob PC-12 Studio");
                TpsCtrlMasterShip dialog = p.Dialog<TpsCtrlMasterShip>();
                Assert.Equal(T("STBINFO_TXT_MASTERSHIPTITLE"), dialog.Text);
                Assert.Equal(string.Format(T("STBINFO_TXT_MASTERSHIPREQUEST"), "Bob", "PC-12", "Studio"), Pendant.Field<Label>(dialog, "_lbText").Text);
                Assert.Equal(States.MasterShipRequest, p.Bar._currentState);

                int mark = Mark();
                Click(dialog, "_btn_Grant");
                // Both release calls carry True. GrantManualModePrivileges gets the request id and
                // 0.
                Assert.Equal(new[] { "ReleaseMaster UAS True", "ReleaseMaster Motion True", "GrantManualModePrivileges 7 0" }, Since(mark));
                Assert.Equal(T("STBINFO_TXT_MASTERSHIPGRANTEDTITLE"), dialog.Text);
                // After granting, the dialog stays open and only Take remains visible.
                Assert.Equal(new[] { false, false, true }, new[] { "_btn_Grant", "_btn_Deny", "_btn_Take" }.Select(b => Btn(dialog, b).Visible));

                mark = Mark();
                Click(dialog, "_btn_Take");
                Assert.Equal(TakeBack.Concat(new[] { "DenyManualModePrivileges 7" }), Since(mark));
                Assert.Null(p.Dialog<TpsCtrlMasterShip>());
                Assert.Equal(States.Welcome, p.Bar._currentState);
            }, Cell());
        }

        /// <summary>
        /// The pending request comes from the start-up lines, and the dialog is already open when
        /// the body runs. Deny takes mastership back and then denies id 8.
        /// </summary>
        [Fact]
        public void RemoteRequestInAutoIsDeniedAndPendingRequestAtStartIsShown()
        {
            Pendant.Run(p =>
            {
                Assert.NotNull(p.Dialog<TpsCtrlMasterShip>());
                int mark = Mark();
                Click(p.Dialog<TpsCtrlMasterShip>(), "_btn_Deny");
                Assert.Equal(TakeBack.Concat(new[] { "DenyManualModePrivileges 8" }), Since(mark));
                Assert.Null(p.Dialog<TpsCtrlMasterShip>());
            }, Cell("mode Auto", "request 8 Ann PC-3 Studio"));
        }

        /// <summary>
        /// A reclaim while the dialog is open closes it and takes mastership back. After the mode
        /// moves to ManualFullSpeed, a reclaim closes the dialog without sending anything. A new
        /// request in that mode is denied at once and no dialog opens.
        /// </summary>
        [Fact]
        public void ReclaimClosesTheDialogAndRequestsInOtherModesAreDeniedAtOnce()
        {
            Pendant.Run(p =>
            {
                p.Do("request 7 Bob PC-12 Studio");
                int mark = Mark();
                p.Do("reclaim 7");
                Assert.Null(p.Dialog<TpsCtrlMasterShip>());
                Assert.Equal(TakeBack, Since(mark));

                p.Do("request 7 Bob PC-12 Studio", "mode ManualFullSpeed");
                mark = Mark();
                p.Do("reclaim 7");
                Assert.Null(p.Dialog<TpsCtrlMasterShip>());
                Assert.Empty(Since(mark));

                p.Do("request 9 Cy PC-1 Studio");
                Assert.Null(p.Dialog<TpsCtrlMasterShip>());
                // The mark from the earlier step still works here, because the step before it
                // asserted that the reclaim sent nothing.
                Assert.Equal(new[] { "DenyManualModePrivileges 9" }, Since(mark));
            }, Cell());
        }

        /// <summary>
        /// Each step holds an energy state and, optionally, the resource prefix of the dialog it
        /// should show. One element means no dialog and the bar back in Welcome. Two elements mean
        /// exactly one dialog with the prefix's TITLE and MSG texts and the mode switch button
        /// hidden.
        /// </summary>
        [Fact]
        public void EnergyStatesOpenAndCloseTheirTexts()
        {
            Pendant.Run(p =>
            {
                string[][] steps = { new[] { "Pausing", "ENERGY_PAUSING" }, new[] { "OnPauseMode", "ENERGY_SAVE" },
                    new[] { "Resuming", "ENERGY_RESUMING" }, new[] { "Normal" }, new[] { "Pausing", "ENERGY_PAUSING" }, new[] { "ResumeTimedout" } };
                foreach (string[] step in steps)
                {
                    p.Do("energy " + step[0]);
                    // The dialogs sit inside frames, so All looks one level below the window's
                    // children.
                    TpsCtrlEnergyState[] shown = All<TpsCtrlEnergyState>(p);
                    Assert.Equal(step.Length - 1, shown.Length);
                    Assert.Equal(step.Length == 1 ? States.Welcome : States.EnergySavingState, p.Bar._currentState);
                    if (step.Length > 1)
                    {
                        Assert.Equal(T(step[1] + "_TITLE"), shown[0].Text);
                        Assert.Equal(T(step[1] + "_MSG"), Pendant.Field<TextBoxBase>(shown[0], "_txtMessage").Text);
                        Assert.False(Btn(shown[0], "_btn_Switch").Visible);
                    }
                }
            }, Cell());
        }

        /// <summary>
        /// In pause mode with the keyless switch, the toggle shows a mode switch form inside the
        /// energy dialog. The frame grows to (0, 45, 640, 390) and the dialog to 640x390. Hiding
        /// the form again restores the toggle text, the frame and the size that were recorded
        /// first.
        /// </summary>
        [Fact]
        public void PausedWithKeylessSwitchShowsModeSwitchThatSetsTheModeAndHidesAgain()
        {
            Pendant.Run(p =>
            {
                TpsCtrlEnergyState dialog = p.Dialog<TpsCtrlEnergyState>();
                Button toggle = Btn(dialog, "_btn_Switch");
                Assert.True(toggle.Visible);
                Rectangle frame = dialog.Parent.Bounds;
                Size size = dialog.Size;

                toggle.PerformClick();
                TpsKeyLessModeSwitchForm modeSwitch = dialog.Controls.OfType<TpsKeyLessModeSwitchForm>().Single();
                Assert.Equal(T("COMMON_TXT_SWITCH_HIDE"), toggle.Text);
                Assert.Equal(new Rectangle(0, 45, 640, 390), dialog.Parent.Bounds);
                Assert.Equal(new Size(640, 390), dialog.Size);
                // Both rectangles are brought into the dialog's client coordinates through screen
                // coordinates, so the form must not cover the toggle that hides it.
                Assert.False(modeSwitch.Bounds.IntersectsWith(dialog.RectangleToClient(toggle.RectangleToScreen(toggle.ClientRectangle))));

                int mark = Mark();
                foreach (Button mode in modeSwitch.Controls.OfType<Button>())
                {
                    mode.PerformClick();
                }
                // Other requests are filtered out. The three SetOperationMode requests must arrive
                // in the order of the form's buttons in its Controls collection.
                Assert.Equal(new[] { "SetOperationMode Auto", "SetOperationMode ManualReduced", "SetOperationMode ManualFullSpeed" },
                    Since(mark).Where(r => r.StartsWith("SetOperationMode")));

                toggle.PerformClick();
                Assert.Empty(dialog.Controls.OfType<TpsKeyLessModeSwitchForm>());
                Assert.Equal(T("COMMON_TXT_SWITCH_SHOW"), toggle.Text);
                Assert.Equal(frame, dialog.Parent.Bounds);
                Assert.Equal(size, dialog.Size);
            }, Cell("option KLMODESWITCH", "energy OnPauseMode"));
        }

        /// <summary>
        /// The first I/O change shows nothing. Later ones show one notice box, and Single proves
        /// that two further changes did not stack two boxes. After OK closes the box, the next
        /// change opens it again.
        /// </summary>
        [Fact]
        public void SecondAndLaterIOChangesShowOneNoticeUntilAcknowledged()
        {
            Pendant.Run(p =>
            {
                p.Do("iochange");
                Assert.Null(Box(p));
                p.Do("iochange", "iochange");
                Assert.Equal("New I/O deivce", p.Window.Controls.Find("GTPUMessageBox", false).Single().Controls["Caption"].Text);
                ((Button)Box(p).Controls["OK"]).PerformClick();
                Assert.Null(Box(p));
                p.Do("iochange");
                Assert.NotNull(Box(p));
            }, Cell());
        }

        /// <summary>
        /// Each of the eight auto conditions maps to its own line, in a fixed order that does not
        /// follow the order of the pairs in the command. Enabled gives the change text and Disabled
        /// the kept text. For example, ApplyExecutionCycle=Enabled with cycle=Forever gives
        /// RUNMODE_FOREVER, and Disabled gives plain RUNMODE.
        /// </summary>
        [Fact]
        public void AutoConditionTextsFollowEachConfigurationAndTheCycle()
        {
            string[] types = { "DisableTasks", "BlockedSignals", "RemoveIllegalTPPosition", "OverrideSpeed", "ApplyExecutionCycle",
                "ApplyStartStatement", "ApplyRapidSpyingInstr", "ApplyProfiEnergOrder" };
            Pendant.Run(p =>
            {
                // Every type is set to Enabled in one command, for example "DisableTasks=Enabled
                // BlockedSignals=Enabled ... cycle=Forever".
                p.Do("mode AutoChange " + string.Join(" ", types.Select(t => t + "=Enabled")) + " cycle=Forever");
                Assert.Contains(Lines("", M("DISABLEDTASKS_ENABLED"), M("BLOCKEDSIGNALS_REMOVED_SIMULATION"),
                    M("ILLEGALENTRYPOINTMSG_MOVE_PP"), M("SPEED_OVERRIDE"), M("RUNMODE_FOREVER"),
                    M("STEXEC_STARTED"), M("RAPIDSPY_OFF"), M("PROFIENERGY_OFF"), ""), Text(p.Dialog<TpsCtrlOpModeChange>()));
                // The wrapped lines run past the box: a vertical bar scrolls them into view.
                Assert.True(Pendant.Field<ScrollBar>(Pendant.Field<TextBoxBase>(p.Dialog<TpsCtrlOpModeChange>(), "_textBoxInformation"), "vscroll").Visible);

                // Returning to Manual first lets the second AutoChange open a new dialog with the
                // Disabled set.
                p.Do("mode Manual", "mode AutoChange " + string.Join(" ", types.Select(t => t + "=Disabled")));
                TpsCtrlOpModeChange dialog = p.Dialog<TpsCtrlOpModeChange>();
                Assert.Contains(Lines("", M("DISABLEDTASKS_KEPT"), M("BLOCKEDSIGNALS_KEPT"),
                    M("ILLEGALENTRYPOINTMSG_KEPT"), M("SPEED_KEPT"), M("RUNMODE"),
                    M("STEXEC_KEPT"), M("RAPIDSPY_ON"), M("PROFIENERGY_ON"), ""), Text(dialog));

                // With the keyless switch OK is hidden until the conditions are acknowledged, then takes their place.
                Assert.False(Btn(dialog, "_btn_OK").Visible);
                // While OK is hidden, Cancel stands at x 251. Once the conditions are
                // acknowledged, OK appears at x 71 on the same row.
                Assert.Equal(new Point(251, 248), Btn(dialog, "_btn_Cancel").Location);
                Click(dialog, "_btn_ack_conditions");
                Assert.False(Btn(dialog, "_btn_ack_conditions").Visible);
                Assert.True(Btn(dialog, "_btn_OK").Visible);
                Assert.Equal(new Point(71, 248), Btn(dialog, "_btn_OK").Location);
            }, Cell("option KLMODESWITCH"));
        }

        /// <summary>
        /// A second change replaces the first dialog's content instead of adding a dialog. Calls
        /// through ShowOpModeChange keep the open instance. ManualFullSpeed keeps it, while
        /// Undefined closes it, releases mastership and returns the bar to Welcome.
        /// </summary>
        [Fact]
        public void ModeChangesWhileTheDialogIsOpenReplaceKeepOrCloseIt()
        {
            Pendant.Run(p =>
            {
                p.Do("mode AutoChange", "mode ManualFullSpeedChange");
                TpsCtrlOpModeChange dialog = p.Dialog<TpsCtrlOpModeChange>();
                Assert.Single(All<TpsCtrlOpModeChange>(p));
                Assert.StartsWith(M("MANFULL"), Text(dialog));

                // ShowOpModeChange (the start-up path) leaves an open dialog alone and refuses other modes.
                foreach (Controller.OperatingModeType mode in new[] { Controller.OperatingModeType.AutoChange, Controller.OperatingModeType.Auto })
                {
                    // The private base is called directly with an AutoChange and an Auto argument.
                    // Neither call may replace or close the full speed dialog already open.
                    Pendant.Field<InfoBarBase>(p.Bar, "_statusBarBase").ShowOpModeChange(new Controller.OperatingModeTypeArgs(mode, null, 0, DateTime.Now));
                }
                Assert.Same(dialog, p.Dialog<TpsCtrlOpModeChange>());

                int mark = Mark();
                p.Do("mode ManualFullSpeed");
                Assert.Same(dialog, p.Dialog<TpsCtrlOpModeChange>());
                p.Do("mode Undefined");
                // Closing on Undefined sends only the two releases, with no take-back and no
                // acknowledgement.
                Assert.Equal(new[] { "ReleaseMaster UAS True", "ReleaseMaster Motion True" }, Since(mark));
                Assert.Null(p.Dialog<TpsCtrlOpModeChange>());
                Assert.Equal(States.Welcome, p.Bar._currentState);
            }, Cell());
        }
    }
}
