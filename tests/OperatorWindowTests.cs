/*
 * Drives the pendant's status bar with device console lines and checks how the operator window
 * reacts: its task buttons, the all-tasks and per-task logs, its question panels and the answers
 * the virtual controller receives. Each test runs inside Pendant.Run, sends lines with p.Do or
 * messages with Reflect, and then reads private fields of the operator controls through
 * Pendant.Field, because most of that state has no public accessor. The helpers reach everything
 * from the TpsCtrlTpx held in the bar's op bar base. They find child controls by name or type and
 * click buttons or menu items the way a user would. An answer is read as the last request the
 * controller recorded, so each check has to come after the click that produced it.
 */
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using TextBox = System.Windows.Forms.TextBox;

namespace Tests
{
    /// <summary>The operator window: TP instructions of the RAPID tasks, shown and answered through the status bar.</summary>
    public class OperatorWindowTests
    {
        #region Helpers

        /// <summary>
        /// Every helper below starts here, because the operator control sits two private levels
        /// down, inside the op bar base of the status bar.
        /// </summary>
        private static TpsCtrlTpx Tpx(Pendant p)
        {
            return p.Bar._opBarBase._tpsCtrlTpx;
        }

        /// <summary>The task names on the button strip, all-tasks button first.</summary>
        private static string[] Buttons(Pendant p)
        {
            // Reads the strip in control order; Pendant.Field finds _taskName on the button's own
            // type or one of its base types.
            return Find(Tpx(p), "OPWndBtnPan").Controls.Cast<Control>().Select(b => Pendant.Field<string>(b, "_taskName")).ToArray();
        }

        /// <summary>
        /// Single throws when no button, or more than one, carries the task name, so a call here
        /// also proves the button exists exactly once.
        /// </summary>
        private static Control Button(Pendant p, string task)
        {
            return Find(Tpx(p), "OPWndBtnPan").Controls.Cast<Control>().Single(b => Pendant.Field<string>(b, "_taskName") == task);
        }

        /// <summary>The panel shown under the selected button.</summary>
        private static Control Shown(Pendant p)
        {
            // The first child of the panel holder is taken as the selected button's panel; the
            // call throws if the holder is empty.
            return Find(Tpx(p), "OPWndPanPan").Controls[0];
        }

        /// <summary>
        /// Single fails when the text is absent from the menu or appears more than once.
        /// </summary>
        private static MenuItem Item(Control panel, string text)
        {
            return Menu(panel).Single(mi => mi.Text == text);
        }

        /// <summary>
        /// Takes the first CommandBar that All returns, and All lists a parent before its children,
        /// so a more deeply nested command bar is never used.
        /// </summary>
        private static MenuItem[] Menu(Control panel)
        {
            return All<CommandBar>(panel).First().Menu.MenuItems.Cast<MenuItem>().ToArray();
        }

        /// <summary>The rows of the all-tasks log.</summary>
        private static string[] Log(Pendant p)
        {
            // The log list lives in the panel of _commonButton, the all-tasks button, whichever
            // panel is currently shown.
            Control log = Pendant.Field<Control>(Pendant.Field<Control>(Tpx(p), "_commonButton"), "_panel");
            return Pendant.Field<ListView>(log, "_listView").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        private static string[] TaskLog(Pendant p, string task)
        {
            // _buttonMsgs maps a task name to its button; a Hashtable returns null for an unknown
            // task, and Field then fails on that null.
            object button = Pendant.Field<System.Collections.Hashtable>(Tpx(p), "_buttonMsgs")[task];
            // _messagesNormal holds the task's own texts, without the "task->" prefix that the
            // all-tasks log adds.
            return Pendant.Field<System.Collections.Queue>(button, "_messagesNormal").Cast<string>().ToArray();
        }

        private static void Keys(Control panel, string keys)
        {
            // Exactly one keypad must be present in the panel.
            NumPad pad = All<NumPad>(panel).Single();
            foreach (char key in keys)
            {
                // Each character is matched to the keypad button with that text, so characters
                // such as '-' and '.' must exist as buttons on the pad.
                pad.Controls.Cast<Control>().OfType<System.Windows.Forms.Button>().Single(b => b.Text == key.ToString()).PerformClick();
            }
        }

        /// <summary>The text of the message box shown in the operator window, or null.</summary>
        private static string Box(Pendant p)
        {
            // The box is searched for in the whole form, since it is not a child of the operator
            // control.
            Control box = Find(Tpx(p).FindForm(), "GTPUMessageBox");
            // Find returns null for a null root, so when no box is shown this returns null instead
            // of throwing.
            return box == null ? null : Find(box, "Text").Text;
        }

        private static void CloseBox(Pendant p)
        {
            ((System.Windows.Forms.Button)Find(Find(Tpx(p).FindForm(), "GTPUMessageBox"), "OK")).PerformClick();
        }

        /// <summary>A tap on a task button.</summary>
        private static void Press(Control button)
        {
            // PerformMouseDown is looked up by name on the runtime type and called with no
            // arguments, which acts like a touch on the button.
            button.GetType().GetMethod("PerformMouseDown").Invoke(button, null);
        }

        private static bool Shown(Pendant p, bool shown)
        {
            // Both the launcher panel's pressed state and the launcher's static IsVisible must
            // equal the expected value; if the two disagree, the result is false for either
            // expectation.
            return p.Bar._pnlOpWnd.Pressed == shown && TpsCtrlOpLauncher.IsVisible == shown;
        }

        private static OpBarBase.OpBarState OpState(Pendant p)
        {
            // currentOPState is not public in OpBarBase, so it is read by reflection.
            return Pendant.Field<OpBarBase.OpBarState>(p.Bar._opBarBase, "currentOPState");
        }

        private static void Reflect(string message, object data = null)
        {
            // Posts a TPX_OP_MESSAGE_RESPONSE message with the given text and optional Data, the
            // same channel other applications use to answer or command the operator window.
            TafReflector.SendTafReflectorMessage(new TafReflectionMessage("TPX_OP_MESSAGE_RESPONSE", message) { Data = data });
            // One DoEvents lets the window handle the message before the test checks the result.
            Application.DoEvents();
        }

        private static Control Find(Control root, string name)
        {
            // Controls.Find with true searches all descendants; when several controls share the
            // name, the first match is used.
            return root == null ? null : root.Controls.Find(name, true).FirstOrDefault();
        }

        private static T[] All<T>(Control root)
        {
            // Walks depth-first, so each control comes before its own descendants; the cast goes
            // through object because T is unconstrained.
            return root.Controls.Cast<Control>().SelectMany(c => (c is T ? new[] { (T)(object)c } : new T[0]).Concat(All<T>(c))).ToArray();
        }

        /// <summary>The last request the controller received.</summary>
        private static string Answer()
        {
            // Last throws when no request was recorded, so the test fails there instead of
            // comparing with nothing.
            return VirtualController.Requests.Last();
        }

        #endregion

        /// <summary>
        /// A write fills both logs, raises the window and sets the op bar and status bar to their
        /// write and operator-request states; TPErase empties both logs again.
        /// </summary>
        [Fact]
        public void WritesGoToTheLogsAndBringTheWindowUp()
        {
            Pendant.Run(p =>
            {
                Assert.Equal(new[] { "All tasks" }, Buttons(p));
                p.Do("tp T_ROB1 TPWrite Hello from the robot", "tp T_PLC TPPrint " + new string('x', 45));
                // Pumped because the rows arrive through the message loop; two writes give three
                // rows because the long one wraps.
                Assert.True(Pendant.Pump(() => Log(p).Length == 3));
                // Wrap example: "T_PLC->" is 7 characters and leaves room for 40 of the 45 x's, so
                // the last 5 go to a second row indented by 7 spaces.
                Assert.Equal(new[] { "T_ROB1->Hello from the robot", "T_PLC->" + new string('x', 40), new string(' ', 7) + "xxxxx" }, Log(p));
                // The task log keeps only the T_ROB1 text, without its prefix.
                Assert.Equal(new[] { "Hello from the robot" }, TaskLog(p, "T_ROB1"));
                Assert.True(Shown(p, true));
                Assert.Equal(OpBarBase.OpBarState.TpWrite, OpState(p));
                Assert.Equal(TpsCtrlStatusBar.InternalStates.OperatorRequest, p.Bar._currentState);

                p.Do("tp T_ROB1 TPErase");
                Assert.Empty(Log(p));
                Assert.Empty(TaskLog(p, "T_ROB1"));
            }, StatusStripTests.Cell);
        }

        /// <summary>
        /// The log panel's menu clears the rows, drops the task prefix from later rows and hides
        /// the log.
        /// </summary>
        [Fact]
        public void LogPanelClearsAndBlocksTheLogAndTheTaskNames()
        {
            Pendant.Run(p =>
            {
                p.Do("tp T_ROB1 TPWrite one");
                Assert.True(Pendant.Pump(() => Log(p).Length == 1));
                Control log = Shown(p);
                Item(log, "Clear").PerformClick();
                Assert.Empty(Log(p));

                Item(log, "Don't show task names").PerformClick();
                p.Do("tp T_ROB1 TPWrite two");
                Assert.True(Pendant.Pump(() => Log(p).Length == 1));
                // Once task names are turned off, the new row is just "two", without "T_ROB1->".
                Assert.Equal("two", Log(p)[0]);

                Item(log, "Don't show log").PerformClick();
                Assert.False(Pendant.Field<ListView>(log, "_listView").Visible);
                // While the log is hidden, the item that shows task names again is disabled.
                Assert.False(Item(log, "Show task names").Enabled);
                // Pressed is reset by hand so the next check can see whether a write raises the
                // window again.
                p.Bar._pnlOpWnd.Pressed = false;
                p.Do("tp T_ROB1 TPWrite three");
                // Pump returns false after the full 300 ms, which shows that writes no longer
                // bring the window up while the log is hidden.
                Assert.False(Pendant.Pump(() => p.Bar._pnlOpWnd.Pressed, 300));
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void WriteQueueKeepsTheNewestElevenWhileTheWindowIsShown()
        {
            Pendant.Run(p =>
            {
                p.Do("tp T_ROB1 TPWrite first");
                Assert.True(Pendant.Pump(() => Log(p).Length == 1) && Shown(p, true));
                // Fifteen more writes, 16 in all, go straight to the controller with no pumping in
                // between, so they queue up before the window handles them.
                for (int i = 1; i <= 15; i++)
                {
                    VirtualController.Execute("tp T_PLC TPWrite line " + i);
                }
                // The write queue holds 11 of the 16 writes.
                Assert.Equal(11, Pendant.Field<System.Collections.Queue>(Tpx(p), "_messages").Count);
                Assert.True(Pendant.Pump(() => Log(p).Last() == "T_PLC->line 15"));
                Assert.Equal("T_PLC->line 5", Log(p)[0]);
                Assert.Equal(11, Log(p).Length);
                // The T_PLC task queue has its own limit and holds 7 of its 15 lines.
                Assert.Equal(7, TaskLog(p, "T_PLC").Length);
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void FunctionKeyAnswerGoesBackAndTheNextQuestionIsSelected()
        {
            Pendant.Run(p =>
            {
                // Two questions add one button per asking task after the all-tasks button, and the
                // first task's question is shown.
                p.Do("tp T_ROB1 TPReadFK Pick one | Left | Right", "tp T_PLC TPReadFK Load part? | Done");
                Assert.Equal(new[] { "All tasks", "T_ROB1", "T_PLC" }, Buttons(p));
                Control question = Shown(p);
                Assert.Equal(new[] { "Left", "Right" }, Menu(question).Select(mi => mi.Text));
                Assert.Equal("Pick one", Pendant.Field<Label>(question, "_lbText").Text);
                Assert.True(Shown(p, true));
                Assert.Equal(OpBarBase.OpBarState.TpReadx, OpState(p));

                Item(question, "Right").PerformClick();
                // The answer 2 is the one-based position of "Right" among the function keys.
                Assert.Equal("TPReadFK T_ROB1 answer 2", Answer());
                // The answered task's button goes away, and the next waiting task is selected and
                // shown.
                Assert.Equal(new[] { "All tasks", "T_PLC" }, Buttons(p));
                Assert.True(Pendant.Field<bool>(Button(p, "T_PLC"), "_pressed"));
                Assert.Equal("Load part?", Pendant.Field<Label>(Shown(p), "_lbText").Text);
                // Both logs record the answer as "question -> answer".
                Assert.Contains("T_ROB1->Pick one -> Right", Log(p));
                Assert.Equal(new[] { "Pick one -> Right" }, TaskLog(p, "T_ROB1"));
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void NumberQuestionRefusesBadValuesAndAnswersAGoodOne()
        {
            Pendant.Run(p =>
            {
                // INumEntry with a start value and a 0 to 10 range.
                p.Do("tp T_PLC INumEntry Speed | Enter the speed | init=5 | min=0 | max=10");
                Control question = Shown(p);
                Assert.Equal("5", Pendant.Field<TextBox>(question, "_tbAnswer").Text);
                Keys(question, "12");
                Item(question, "OK").PerformClick();
                // A value over max=10 is refused with a message box.
                Assert.Equal("The value must not be greater than 10.", Box(p));
                // The T_PLC button is still there, so the refused value sent no answer.
                Assert.Equal(new[] { "All tasks", "T_PLC" }, Buttons(p));
                CloseBox(p);

                Keys(question, "-.");
                Item(question, "OK").PerformClick();
                // "-." is not a number, and it gets a different message from the range check.
                Assert.Equal("Invalid value.", Box(p));
                CloseBox(p);

                Keys(question, "7");
                Item(question, "OK").PerformClick();
                Assert.Equal("INumEntry T_PLC answer 7", Answer());
                Assert.Contains("T_PLC->Speed -> 7", Log(p));

                // TPReadDnum uses the same number panel with no range given, and 2.5 is sent as
                // typed.
                p.Do("tp T_ROB1 TPReadDnum Distance?");
                Keys(Shown(p), "2.5");
                Item(Shown(p), "OK").PerformClick();
                Assert.Equal("TPReadDnum T_ROB1 answer 2.5", Answer());
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void TuneAnswersTheValueChangedByItsIncrements()
        {
            Pendant.Run(p =>
            {
                // Starts at 50, moves in steps of 5, within 0 to 60.
                p.Do("tp T_ROB1 IDnumTune Tune speed | 50 | inc=5 | min=0 | max=60 | msg=Tune it");
                Control question = Shown(p);
                System.Windows.Forms.Button more = Pendant.Field<System.Windows.Forms.Button>(question, "_btMore");
                System.Windows.Forms.Button less = Pendant.Field<System.Windows.Forms.Button>(question, "_btLess");
                more.PerformClick();
                more.PerformClick();
                // Two steps up reach 60, the max, which disables the more button.
                Assert.False(more.Enabled);
                less.PerformClick();
                // One step down gives 60 - 5 = 55.
                Assert.Equal("55", Pendant.Field<TextBox>(question, "_tbAnswer").Text);
                Item(question, "OK").PerformClick();
                Assert.Equal("IDnumTune T_ROB1 answer 55", Answer());
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void TextAnswerIsQuotedAndOverEightyCharactersReopensThePad()
        {
            Pendant.Run(p =>
            {
                p.Do("tp T_PLC IAlphaEntry Name | Enter a name | init=abc");
                Control question = Shown(p);
                // The pad opens from the "ABC..." item; the text is set directly, and the pad's
                // own OK closes it with that text.
                Item(question, "ABC...").PerformClick();
                Find(All<AlphaPad>(question).Single(), "AlphaPadText").Text = new string('x', 81);
                ((System.Windows.Forms.Button)Find(All<AlphaPad>(question).Single(), "OK")).PerformClick();
                Item(question, "OK").PerformClick();
                // 81 characters is over the 80 limit, so OK shows the box instead of answering.
                Assert.Equal("The text is too long (max 80 characters).", Box(p));
                Assert.DoesNotContain(VirtualController.Requests, r => r.StartsWith("IAlphaEntry"));

                CloseBox(p);
                // Closing the box reopens a pad that still holds the refused text; Last picks the
                // newest pad.
                AlphaPad pad = All<AlphaPad>(question).Last();
                Assert.True(pad.Visible);
                Assert.Equal(new string('x', 81), Find(pad, "AlphaPadText").Text);
                Find(pad, "AlphaPadText").Text = "Bob";
                ((System.Windows.Forms.Button)Find(pad, "OK")).PerformClick();
                Item(question, "OK").PerformClick();
                // A text answer is sent in double quotes.
                Assert.Equal("IAlphaEntry T_PLC answer \"Bob\"", Answer());
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void ListAnswersTheItemAndTheButton()
        {
            Pendant.Run(p =>
            {
                p.Do("tp T_ROB1 IListView Choose a part | Bolt;Nut;Washer | buttons=Take;Cancel | default=2");
                Control question = Shown(p);
                ListView list = All<ListView>(question).Single();
                // default=2 is one-based, so the list starts with index 1, "Nut", selected.
                Assert.Equal(1, list.SelectedIndex);
                list.Tap(2);
                Item(question, "Take").PerformClick();
                // "3 1": Tap(2) picks Washer, item 3 counted from one, and "Take" is button 1 of
                // "Take;Cancel".
                Assert.Equal("IListView T_ROB1 answer 3 1", Answer());
                Assert.Contains("T_ROB1->Choose a part -> Washer -> Take", Log(p));
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void AnswerCompositionFollowsTheKindOfButtons()
        {
            Pendant.Run(p =>
            {
                p.Do("tp T_ROB1 IMessageBox Careful | Open the gate? | buttons=YesNo");
                Item(Shown(p), "No").PerformClick();
                // With the predefined YesNo set, the answer is the button's text.
                Assert.Equal("IMessageBox T_ROB1 answer No", Answer());

                p.Do("tp T_ROB1 IMessageBox Careful | Open the gate? | buttons=Open;Wait");
                Item(Shown(p), "Wait").PerformClick();
                // With custom button texts, the answer is the one-based index, so "Wait" is 2.
                Assert.Equal("IMessageBox T_ROB1 answer 2", Answer());

                p.Do("tp T_ROB1 IListView Pick | A;B | buttons=none");
                Assert.Empty(Menu(Shown(p)));
                All<ListView>(Shown(p)).Single().Tap(1);
                // With no buttons there is no menu, and the tap itself answers: item 2, with -1
                // for no button.
                Assert.Equal("IListView T_ROB1 answer 2 -1", Answer());

                p.Do("tp T_ROB1 IListView Pick | A;B | buttons=OKCancel");
                // OK stays disabled until an item is selected, while Cancel is enabled at once.
                Assert.False(Item(Shown(p), "OK").Enabled);
                Assert.True(Item(Shown(p), "Cancel").Enabled);
                All<ListView>(Shown(p)).Single().Tap(0);
                Item(Shown(p), "OK").PerformClick();
                // With OKCancel, the button part of the answer is its text: item 1 and OK.
                Assert.Equal("IListView T_ROB1 answer 1 OK", Answer());
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void AbortClosesTheQuestionAndLiftsTheFocusBlock()
        {
            Pendant.Run(p =>
            {
                // BLOCK FOCUS keeps questions and writes from raising the window.
                Reflect("BLOCK FOCUS");
                p.Do("tp T_ROB1 IMessageBox Wait | Keep clear");
                Assert.Equal(new[] { "All tasks", "T_ROB1" }, Buttons(p));
                Assert.True(Shown(p, false));
                // _userInput marks the button of a task that waits for input while the window
                // stays down.
                Assert.True(Pendant.Field<bool>(Button(p, "T_ROB1"), "_userInput"));
                p.Do("tp T_ROB1 TPWrite Quiet");
                Assert.False(Pendant.Pump(() => p.Bar._pnlOpWnd.Pressed, 300));

                int requests = VirtualController.Requests.Count;
                p.Do("tp T_ROB1 TPAbort");
                Assert.Equal(new[] { "All tasks" }, Buttons(p));
                // TPAbort removes the question without sending any answer, so the request count is
                // unchanged.
                Assert.Equal(requests, VirtualController.Requests.Count);
                Assert.False(Tpx(p).UserInput);
                Assert.Equal(OpBarBase.OpBarState.Welcome, OpState(p));

                p.Do("tp T_ROB1 TPWrite Loud");
                // A write raises the window again after the abort, which shows the focus block was
                // lifted.
                Assert.True(Shown(p, true));
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void ButtonSelectedPastTheStripsEndScrollsIntoView()
        {
            // Eight waiting tasks are more than the strip shows at once; the extra controller
            // lines add the last six of them.
            string[] tasks = { "T_ROB1", "T_PLC", "T_A", "T_B", "T_C", "T_D", "T_E", "T_F" };
            Pendant.Run(p =>
            {
                TpsCtrlStatusBar.OpenView(TpsCtrlStatusBar.ViewType.Operator);
                Assert.True(Pendant.Pump(() => Shown(p, true)));
                // The window is already open when focus is blocked, so the strip is on screen
                // while the questions arrive.
                Reflect("BLOCK FOCUS");
                foreach (string task in tasks)
                {
                    // Each WaitDI line adds that task's button, and the last one, T_F, ends up
                    // selected.
                    p.Do("tp " + task + " WaitDI di1 1");
                }
                Control strip = Find(Tpx(p), "OPWndBtnPan"), left = Find(Tpx(p), "OPWndLeftBtn"), right = Find(Tpx(p), "OPWndRightBtn");
                Assert.True(Pendant.Field<bool>(Button(p, "T_F"), "_pressed"));
                // Button bounds are relative to the strip, so strip.Left is added before comparing
                // with the right scroll button; on failure the message shows strip.Left.
                Assert.True(Button(p, "T_F").Visible && strip.Left + Button(p, "T_F").Right <= right.Left, strip.Left.ToString());

                // REFRESH OP selects T_ROB1 again, and the strip must scroll back so its button
                // clears the left scroll button.
                Reflect("REFRESH OP");
                Assert.True(Pendant.Field<bool>(Button(p, "T_ROB1"), "_pressed"));
                Assert.True(Button(p, "T_ROB1").Visible && strip.Left + Button(p, "T_ROB1").Left >= left.Right, strip.Left.ToString());
            }, StatusStripTests.Cell.Concat(tasks.Skip(2).Select(t => "task " + t)).ToArray());
        }

        [Fact]
        public void ShowOpensTheLastViewAndTheLatestClosesIt()
        {
            Pendant.Run(p =>
            {
                TpsCtrlStatusBar.OpenView(TpsCtrlStatusBar.ViewType.Operator);
                Assert.True(Pendant.Pump(() => Shown(p, true)));
                p.Bar._pnlOpWnd.Pressed = false;

                // TPShow TP_PROGRAM raises the window that was closed by hand.
                p.Do("tp T_ROB1 TPShow TP_PROGRAM");
                Assert.True(Shown(p, true));

                p.Do("tp T_ROB1 TPReadFK Go on? | Yes");
                // TP_LATEST with a question waiting closes the window and returns the op bar to
                // Welcome.
                p.Do("tp T_ROB1 TPShow TP_LATEST");
                Assert.True(Shown(p, false));
                Assert.Equal(OpBarBase.OpBarState.Welcome, OpState(p));
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void UIShowLaunchesTheControlAndAnswersInstanceAndStatus()
        {
            Pendant.Run(p =>
            {
                // UIShow names an assembly and a type; the control is created in the pendant
                // window, and the answer carries instance 1 and status 0.
                p.Do("tp T_ROB1 UIShow System.Windows.Forms | System.Windows.Forms.CheckBox | init=start | id=3");
                Assert.Equal("UIShow T_ROB1 answer instance 1 status 0", Answer());
                Assert.Single(All<CheckBox>(p.Window));

                // An assembly that cannot be loaded is answered with status -1 and no instance.
                p.Do("tp T_PLC UIShow NoSuchApp.dll | NoSuchApp.View");
                Assert.Equal("UIShow T_PLC answer status -1", Answer());
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void LauncherBlinksWhileAQuestionWaitsUnlessBlinkIsBlocked()
        {
            Pendant.Run(p =>
            {
                p.Do("tp T_ROB1 TPReadFK Continue? | Yes");
                // A waiting question makes the launcher blink.
                Assert.True(p.Bar._pnlOpWnd.Blink);

                // TASKBARFLASHBUTTON with BLINKON is sent before the second question, and that
                // question does not turn blinking on.
                TafReflector.SendTafReflectorMessage(new TafReflectionMessage("TASKBARFLASHBUTTON", "BLINKON"));
                p.Do("tp T_PLC TPReadFK Load? | Done");
                Assert.False(p.Bar._pnlOpWnd.Blink);

                Item(Shown(p), "Yes").PerformClick();
                // Pressing the all-tasks button and refreshing selects the still-waiting T_PLC,
                // and the blink is on again.
                Press(Button(p, "All tasks"));
                Reflect("REFRESH OP");
                Assert.True(p.Bar._pnlOpWnd.Blink);
                Assert.True(Pendant.Field<bool>(Button(p, "T_PLC"), "_pressed"));

                Item(Shown(p), "Done").PerformClick();
                // No question is left, so the blinking stops.
                Assert.False(p.Bar._pnlOpWnd.Blink);
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void AnotherAppAnswersTheMessageBoxItWasSent()
        {
            Pendant.Run(p =>
            {
                // Captures the originator of the TPX_OP_MESSAGE the window sends for the message
                // box; an answer must carry that same object.
                object originator = null;
                TafReflectorEventHandler sent = (sender, message) => originator = message.Originator;
                TafReflector.SubscribeCategory(null, sent, "TPX_OP_MESSAGE");
                try
                {
                    Reflect("BLOCK FOCUS");
                    p.Do("tp T_ROB1 IMessageBox Careful | Open the gate? | buttons=YesNo");
                    Assert.True(Shown(p, false));
                    // An answer from an unknown originator is ignored, so the T_ROB1 button stays,
                    // although the focus block is lifted.
                    Reflect("IMESSAGEBOX ANSWER", new OPMessageResponse { Originator = new object(), ButtonText = "Yes" });
                    Assert.Equal(new[] { "All tasks", "T_ROB1" }, Buttons(p));
                    Assert.False(Pendant.Field<bool>(Tpx(p), "_blockAutoFocus"));

                    // With the matching originator, the YesNo box is answered by text, here "No".
                    Reflect("IMESSAGEBOX ANSWER", new OPMessageResponse { Originator = originator, ButtonText = "No", ButtonIndex = 1 });
                    Assert.Equal("IMessageBox T_ROB1 answer No", Answer());
                    Assert.Equal(new[] { "All tasks" }, Buttons(p));
                }
                finally
                {
                    // The reflector subscription is static, so it is removed even when an
                    // assertion fails, keeping it out of later tests.
                    TafReflector.UnsubscribeCategory(null, sent, "TPX_OP_MESSAGE");
                }
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void ExecutionStopWithNoTaskRunningReturnsToWelcome()
        {
            Pendant.Run(p =>
            {
                // T_ROB1 stops but T_PLC still runs, so the question stays up.
                p.Do("tp T_ROB1 TPReadFK Continue? | Yes", "exec T_ROB1 Running", "exec T_PLC Running", "exec T_ROB1 Stopped");
                Assert.Equal(OpBarBase.OpBarState.TpReadx, OpState(p));
                Assert.True(Shown(p, true));

                // Once no task runs, the op bar and the status bar go back to Welcome and the
                // window closes.
                p.Do("exec T_PLC Stopped");
                Assert.Equal(OpBarBase.OpBarState.Welcome, OpState(p));
                Assert.Equal(TpsCtrlStatusBar.InternalStates.Welcome, p.Bar._currentState);
                Assert.True(Shown(p, false));
            }, StatusStripTests.Cell);
        }
    }
}
