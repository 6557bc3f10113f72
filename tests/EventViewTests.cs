/*
 * Tests for the event log and event message views that the status strip opens. Each test hands
 * Pendant.Run a script of cell, domain and event lines and then drives the pendant from inside the
 * callback. Views are opened by a simulated tap on the strip, or picked up with Of when a popup
 * has already opened them. The View helper finds their controls by field name, menu items are
 * clicked with PerformClick, and the tests check rows, texts, icon colours and the requests
 * VirtualController recorded. Save tests run inside WithFiles, which points
 * VirtualController.FileRoot at a fresh temporary folder and removes the settings file before and
 * after.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using GTPUSaveFileDialog = DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUSaveFileDialog;

namespace Tests
{
    public class EventViewTests
    {
        /// <summary>
        /// Script lines: each event is "event &lt;domain&gt; &lt;type&gt; &lt;number&gt;
        /// &lt;title&gt; | description | consequences | causes | actions | args". Domains 1, 2 and
        /// 5 appear in the View menu as Operational, System and Motion. The four events are listed
        /// oldest first, so the view shows 10011 on top.
        /// </summary>
        private static readonly string[] Log = StatusStripTests.Cell.Concat(new[]
        {
            "domain 1 Operational", "domain 2 System", "domain 5 Motion",
            "event 2 Information 20010 Controller started | The controller has been started.",
            "event 1 Warning 10015 Manual mode selected | Manual mode. | Slow runs. | The key was turned. | Turn the key.",
            "event 5 Warning 50100 Path point skipped | A point was a stop point. | | | | T_ROB1;MainModule",
            "event 1 Information 10011 Motors on state | The motors are on.",
        }).ToArray();

        /// <summary>
        /// Settings file in the test's base directory; WithFiles deletes it so the view level
        /// starts from no stored settings.
        /// </summary>
        private static readonly string Settings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tps-settings.txt");

        /// <summary>The event view as the strip opened it.</summary>
        private sealed class View
        {
            /// <summary>
            /// Set by Of from the event bar; the message view is reached through Msg.
            /// </summary>
            public TpsCtrlEventLog Log;
            public TpsCtrlEventMessage Msg;

            /// <summary>
            /// Looked up again on every use rather than cached, so it reflects the current list
            /// control.
            /// </summary>
            public ListView List => Pendant.Field<ListView>(Log, "_listView");
            /// <summary>
            /// Row text is the event number and subitem 1 the title, giving for example "10011
            /// Motors on state"; subitem 2 holds the date.
            /// </summary>
            public string[] Rows => List.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text).ToArray();
            /// <summary>
            /// Only these four menu items belong to the message view; any other name, such as
            /// _miSave, _miView, _miRefresh or _miDelete, is looked up on the log.
            /// </summary>
            public MenuItem Item(string field) => Pendant.Field<MenuItem>(new[] { "_miOk", "_miShowLog", "_miPrev", "_miNext" }.Contains(field) ? (object)Msg : Log, field);
            public string Text(string label) => Pendant.Field<Control>(Msg, label).Text;
            /// <summary>
            /// The form holding the log; the first test checks that it is hidden once a second
            /// press closes the view.
            /// </summary>
            public Form Form => (Form)Log.TopLevelControl;
            /// <summary>
            /// Top-left pixel of the message type image; the tests expect Gold for warnings,
            /// RoyalBlue for information and Red for errors.
            /// </summary>
            public Color Icon => ((Bitmap)Pendant.Field<PictureBox>(Msg, "_messageType").Image).GetPixel(0, 0);

            /// <summary>The message box on the view's form, or null.</summary>
            public Control Box => Find(Form, c => c.Name == "GTPUMessageBox");

            /// <summary>Presses a button of the message box; returns its "caption: text".</summary>
            public string Answer(string button)
            {
                // Box is read once so the text and the pressed button come from the same box; if
                // no box is shown, box.Controls throws NullReferenceException.
                Control box = Box;
                // The text is taken before the click because pressing the button may close the
                // box.
                string text = box.Controls["Caption"].Text + ": " + box.Controls["Text"].Text;
                ((Button)box.Controls[button]).PerformClick();
                return text;
            }
        }

        /// <summary>
        /// Builds a View without touching the strip, for cases where a popup has already opened the
        /// view.
        /// </summary>
        private static View Of(Pendant p)
        {
            // The bar's event bar base owns both the log control and the message control.
            EventBarBase bar = p.Bar._eventBarBase;
            return new View { Log = Pendant.Field<TpsCtrlEventLog>(bar, "_tpsCtrlEventLog"), Msg = Pendant.Field<TpsCtrlEventMessage>(bar, "_tpsCtrlEventMessage") };
        }

        /// <summary>
        /// Taps the strip first so the log is showing when the View is built.
        /// </summary>
        private static View Open(Pendant p)
        {
            Press(p.Strip);
            return Of(p);
        }

        /// <summary>What a tap on the strip does.</summary>
        private static void Press(Control control)
        {
            // OnMouseDown is protected on Control, so it is invoked through reflection with a
            // single left click at (10, 10).
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0) });
            // Lets the messages posted by the tap run before the caller asserts.
            Application.DoEvents();
        }

        /// <summary>
        /// Depth-first, pre-order search below root; root itself is never tested. Returns the first
        /// match, or null when nothing matches.
        /// </summary>
        private static Control Find(Control root, Func<Control, bool> match)
        {
            foreach (Control child in root.Controls)
            {
                // When a child matches, its own children are not searched.
                Control found = match(child) ? child : Find(child, match);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Single throws on zero or several items with that text, so every use also checks that the
        /// caption is unique.
        /// </summary>
        private static MenuItem Sub(MenuItem menu, string text) => menu.MenuItems.Cast<MenuItem>().Single(i => i.Text == text);

        /// <summary>Save As, then OK on the name typed (the proposed one for "", Cancel for null); returns the proposal.</summary>
        private static string SaveAs(View v, string typed)
        {
            // Save is a log menu item; the dialog must be visible as soon as the click returns.
            v.Item("_miSave").PerformClick();
            GTPUSaveFileDialog dialog = Pendant.Field<GTPUSaveFileDialog>(v.Log, "_saveFileDialog");
            Assert.True(dialog.Visible, "dialog");
            // The proposal is the directory text followed by the file name, for example "ctrl:/" +
            // "Elog_all<yyMMdd>.txt".
            string proposed = dialog.Controls["Directory"].Text + dialog.Controls["FileName"].Text;
            // An empty string keeps the proposed name; null also replaces the name, but Cancel is
            // pressed afterwards.
            if (typed != "")
            {
                dialog.Controls["FileName"].Text = typed;
            }
            ((Button)dialog.Controls[typed == null ? "Cancel" : "OK"]).PerformClick();
            return proposed;
        }

        private static string[] WaitForFile(View v, string name)
        {
            string path = Path.Combine(VirtualController.FileRoot, name);
            // Waits until the file exists and the log's _progressBar field is null again, so the
            // file is read only after the save has finished.
            Assert.True(Pendant.Pump(() => File.Exists(path) && Pendant.Field<object>(v.Log, "_progressBar") == null), "saved");
            return File.ReadAllLines(path);
        }

        /// <summary>A body with the controller's file system in a fresh temporary folder and no settings file.</summary>
        private static void WithFiles(Action<string> body)
        {
            // The old root is kept so the finally block can restore it for other tests.
            string root = VirtualController.FileRoot;
            // The "N" format gives a GUID without hyphens, so each run gets its own folder.
            VirtualController.FileRoot = Path.Combine(Path.GetTempPath(), "evtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(VirtualController.FileRoot);
            // File.Delete does not throw when the file is missing, so this also works on a first
            // run.
            File.Delete(Settings);
            try
            {
                body(VirtualController.FileRoot);
            }
            finally
            {
                // Recursive delete; the root and settings cleanup run even when the body throws.
                Directory.Delete(VirtualController.FileRoot, true);
                VirtualController.FileRoot = root;
                File.Delete(Settings);
            }
        }

        [Fact]
        public void LogShowsNewestFirstFiltersByDomainAndRefreshShowsNewEvents()
        {
            Pendant.Run(p =>
            {
                View v = Open(p);
                Assert.True(v.Log.Visible);
                // Newest first: the last script event, 10011, is the top row.
                Assert.Equal(new[] { "10011 Motors on state", "50100 Path point skipped", "10015 Manual mode selected", "20010 Controller started" }, v.Rows);
                Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", v.List.Items[0].SubItems[2].Text);
                // Image index 2 matches the Information events and 1 the Warnings.
                Assert.Equal(new[] { 2, 1, 1, 2 }, v.List.Items.Cast<ListViewItem>().Select(i => i.ImageIndex));
                // All comes first, then the domains in script order.
                Assert.Equal(new[] { "All", "Operational", "System", "Motion" }, v.Item("_miView").MenuItems.Cast<MenuItem>().Select(i => i.Text));

                // Filtering adds the domain to the title and leaves Refresh off while nothing new
                // has arrived.
                Sub(v.Item("_miView"), "Motion").PerformClick();
                Assert.Equal("Event Log - Motion", v.Log.Text);
                Assert.Equal(new[] { "50100 Path point skipped" }, v.Rows);
                Assert.False(v.Item("_miRefresh").Enabled);

                // A warning with nothing pending is kept for the next refresh.
                p.Do("event 5 Warning 50200 Speed reduced | The speed was reduced.");
                // The new Motion warning turns Refresh on without adding a row until Refresh is
                // clicked.
                Assert.True(v.Item("_miRefresh").Enabled);
                v.Item("_miRefresh").PerformClick();
                Assert.Equal(new[] { "50200 Speed reduced", "50100 Path point skipped" }, v.Rows);
                Assert.False(v.Item("_miRefresh").Enabled);

                // An error of another domain pops up too; Show Log returns to the log, which only keeps its own domain's.
                p.Do("event 1 Error 10100 Brake fault | The brake failed.");
                Assert.True(v.Msg.Visible);
                v.Item("_miShowLog").PerformClick();
                Assert.True(v.Log.Visible);
                // The error belongs to domain 1, so the Motion log has nothing new and Refresh
                // stays off.
                Assert.False(v.Item("_miRefresh").Enabled);
                p.Do("event 5 Error 50300 Collision | The robot hit something.");
                Assert.True(v.Item("_miRefresh").Enabled);
                v.Item("_miRefresh").PerformClick();
                Assert.Equal(new[] { "50300 Collision", "50200 Speed reduced", "50100 Path point skipped" }, v.Rows);
                Assert.False(v.Item("_miRefresh").Enabled);

                // The SYSTEM domain is read through its own log and leaves Refresh on.
                Sub(v.Item("_miView"), "System").PerformClick();
                Assert.Equal(new[] { "20010 Controller started" }, v.Rows);
                Assert.True(v.Item("_miRefresh").Enabled);
                // Only the chosen view is checked in the View menu.
                Assert.Equal(new[] { false, false, true, false }, v.Item("_miView").MenuItems.Cast<MenuItem>().Select(i => i.Checked));

                // A second tap closes the view: the strip is released and the form hidden.
                Press(p.Strip);
                Assert.False(p.Strip.Pressed);
                Assert.False(v.Form.Visible);
            }, Log);
        }

        [Fact]
        public void ShowLogAddsArrivedEventsTrimsTheOldestAndReloadsPastTheMaximum()
        {
            // Static field, so the limit is lowered here and set back to 1000 in the finally
            // block, keeping it from leaking into other tests.
            FieldInfo max = typeof(TpsCtrlEventLog).GetField("_maxNoEvents", BindingFlags.Static | BindingFlags.NonPublic);
            Pendant.Run(p =>
            {
                View v = Open(p);
                max.SetValue(null, 5);
                try
                {
                    // Two errors arrive (the second while the first is pending): 4 shown + 2 > 5 trims the oldest row.
                    p.Do("event 1 Error 10101 First | a", "event 1 Error 10102 Second | b");
                    v.Item("_miShowLog").PerformClick();
                    v.Item("_miRefresh").PerformClick();
                    // Four rows plus two arrivals make 6, which is over 5, so the oldest row
                    // (20010) is dropped and five remain.
                    Assert.Equal(new[] { "10102 Second", "10101 First", "10011 Motors on state", "50100 Path point skipped", "10015 Manual mode selected" }, v.Rows);

                    // Rows already shown are skipped when the acknowledge shows the log again.
                    p.Do("event 1 Error 10103 Third | c");
                    v.Item("_miOk").PerformClick();
                    Assert.Equal("10103 Third", v.Rows[0]);
                    // Third is added and the oldest remaining row is trimmed again, so the count
                    // stays at 5.
                    Assert.Equal(5, v.Rows.Length);

                    // Six arrivals are more than the maximum: the whole log is read again, untrimmed.
                    for (int i = 0; i < 6; i++)
                    {
                        // Event numbers 10200 to 10205.
                        p.Do("event 1 Error 1020" + i + " Burst | d");
                    }
                    v.Item("_miShowLog").PerformClick();
                    v.Item("_miRefresh").PerformClick();
                    // 13 = 4 script events + First, Second, Third + 6 bursts, so 20010, trimmed
                    // earlier, is back as the last row.
                    Assert.Equal(13, v.Rows.Length);
                    Assert.Equal("10205 Burst", v.Rows[0]);
                    Assert.Equal("20010 Controller started", v.Rows[12]);
                }
                finally
                {
                    max.SetValue(null, 1000);
                }
            }, Log);
        }

        [Fact]
        public void TappingARowShowsTheMessageAndBrowsesToItsNeighbours()
        {
            Pendant.Run(p =>
            {
                View v = Open(p);
                // Row 2 is the warning 10015.
                v.List.Tap(2);
                Assert.False(v.Log.Visible);
                Assert.True(v.Msg.Visible);
                Assert.Equal("Event message 10015", v.Text("_messageNumber"));
                Assert.Equal("Manual mode selected", v.Text("_messageTitle"));
                // The message shows the same date text as the row's date column.
                Assert.Equal(v.List.Items[2].SubItems[2].Text, v.Text("_messageDate"));
                // Sections are written as heading, newline, text, then a blank line.
                Assert.Equal("Description\nManual mode.\n\nConsequences\nSlow runs.\n\nProbable causes\nThe key was turned.\n\nActions\nTurn the key.", v.Text("_messageText"));
                Assert.Equal(Color.Gold.ToArgb(), v.Icon.ToArgb());
                Assert.Equal("OK", v.Item("_miOk").Text);
                // Next steps down the newest-first list, Previous up.
                Assert.Equal(new[] { "Previous", "Next" }, new[] { v.Item("_miPrev").Text, v.Item("_miNext").Text });
                Assert.True(v.Item("_miPrev").Enabled && v.Item("_miNext").Enabled);
                // Show log is off when the message was opened from the log.
                Assert.False(v.Item("_miShowLog").Enabled);

                // Next from row 2 reaches row 3, the last row, so Next turns off.
                v.Item("_miNext").PerformClick();
                Assert.Equal("Event message 20010", v.Text("_messageNumber"));
                // With empty consequences, causes and actions, only the description section is
                // written.
                Assert.Equal("Description\nThe controller has been started.\n\n", v.Text("_messageText"));
                Assert.Equal(Color.RoyalBlue.ToArgb(), v.Icon.ToArgb());
                Assert.False(v.Item("_miNext").Enabled);

                // Three Previous steps go from row 3 to row 0, where Previous turns off.
                v.Item("_miPrev").PerformClick();
                v.Item("_miPrev").PerformClick();
                v.Item("_miPrev").PerformClick();
                Assert.Equal("Event message 10011", v.Text("_messageNumber"));
                Assert.False(v.Item("_miPrev").Enabled);
                Assert.True(v.Item("_miNext").Enabled);

                // OK on a message opened from the log returns to the log.
                v.Item("_miOk").PerformClick();
                Assert.True(v.Log.Visible);
                Assert.False(v.Msg.Visible);
            }, Log);
        }

        [Fact]
        public void ErrorPopsUpAndAcknowledgeReturnsToTheLogAndTellsTheController()
        {
            Pendant.Run(p =>
            {
                // The error opens the view by itself, so Of is used instead of Open.
                p.Do("event 1 Error 10100 Brake fault | The brake failed.");
                View v = Of(p);
                Assert.True(p.Strip.Pressed);
                Assert.True(v.Msg.Visible);
                Assert.Equal("Event message 10100", v.Text("_messageNumber"));
                Assert.Equal(Color.Red.ToArgb(), v.Icon.ToArgb());
                // A popup has Acknowledge and Show log instead of OK, and browsing is off.
                Assert.Equal("Acknowledge", v.Item("_miOk").Text);
                Assert.Equal("Show log", v.Item("_miShowLog").Text);
                Assert.False(v.Item("_miPrev").Enabled || v.Item("_miNext").Enabled);
                Assert.Equal(StatusBarStates.Message, p.Strip.StatusBarState);
                // The strip shows "number title" for the pending message.
                Assert.Equal("10100 Brake fault", p.Strip.MessageText);

                // The view opened for the error closes again; pressing the strip shows the log.
                v.Item("_miOk").PerformClick();
                Assert.False(p.Strip.Pressed);
                Assert.Equal(StatusBarStates.StatusInfo, p.Strip.StatusBarState);
                Press(p.Strip);
                Assert.True(v.Log.Visible);
                Assert.False(v.Msg.Visible);
                Assert.Equal("10100 Brake fault", v.Rows[0]);
                // Exactly one acknowledge request was sent, the one for this error.
                Assert.Equal(new[] { "AcknowledgeCollisionDetect" }, VirtualController.Requests.Where(r => r.StartsWith("Ack")));
            }, Log);
        }

        [Fact]
        public void Ids10151And10156AcknowledgeAPendingPopupAnd20127And20128TellJoggingSettings()
        {
            Pendant.Run(p =>
            {
                // Collects every message published under the JOGGING_SETTINGS category; the
                // finally block unsubscribes.
                List<string> heard = new List<string>();
                TafReflectorEventHandler listen = (sender, message) => heard.Add(message.Message);
                TafReflector.SubscribeCategory(this, listen, "JOGGING_SETTINGS");
                try
                {
                    View v = Open(p);
                    // 10151 with no popup pending sends no acknowledge request.
                    p.Do("event 1 Information 10151 Power fail | Nothing is pending.");
                    Assert.DoesNotContain("AcknowledgeCollisionDetect", VirtualController.Requests);

                    // 10156 arriving while the 10100 popup is pending acknowledges it: the strip
                    // goes back to status info and is released.
                    p.Do("event 1 Error 10100 Brake fault | a", "event 1 Information 10156 Emergency stop | b");
                    Assert.False(p.Strip.Pressed);
                    Assert.Equal(StatusBarStates.StatusInfo, p.Strip.StatusBarState);
                    Press(p.Strip);
                    // The acknowledge request is checked only after the strip is tapped again.
                    Assert.Contains("AcknowledgeCollisionDetect", VirtualController.Requests);
                    // Both events are still in the log, newest first.
                    Assert.Equal(new[] { "10156 Emergency stop", "10100 Brake fault" }, v.Rows.Take(2));

                    p.Do("event 1 Information 20127 Tool changed | c", "event 1 Information 20128 Work object changed | d");
                    // 20127 and 20128 publish TOOL_CHANGED and WORKOBJECT_CHANGED, in that order.
                    Assert.Equal(new[] { "TOOL_CHANGED", "WORKOBJECT_CHANGED" }, heard);
                }
                finally
                {
                    TafReflector.UnsubscribeCategory(this, listen, "JOGGING_SETTINGS");
                }
            }, Log);
        }

        [Fact]
        public void JogBuildAndFPLogErrorsPopUpWithComposedTexts()
        {
            Pendant.Run(p =>
            {
                View v = Open(p);
                p.Do("jogerror RobotHold");
                Assert.True(v.Msg.Visible);
                Assert.Equal("Jogging error", v.Text("_messageTitle"));
                // Messages not kept in the event log get a fixed note line after the description.
                Assert.Equal("Description\nJogging not possible: robot held by a program\nThis message is not stored in the event log.\n\n", v.Text("_messageText"));
                Assert.Equal("", v.Text("_messageDate"));
                // Such a popup has no date and an empty Show log item.
                Assert.Equal("", v.Item("_miShowLog").Text);
                // The strip text is "number title" with an empty number, hence the leading space.
                Assert.Equal(" Jogging error", p.Strip.MessageText);

                // A build error replaces the pending jog error, which is acknowledged first.
                p.Do("builderror T_ROB1 MainModule 12 Unknown identifier reg7");
                Assert.Contains("AcknowledgeCollisionDetect", VirtualController.Requests);
                // The title is composed from the task, module and line of the build error.
                Assert.Equal("RAPID error in task T_ROB1, module MainModule, line 12", v.Text("_messageTitle"));
                Assert.Equal("Description\nUnknown identifier reg7\nThis message is not stored in the event log.\n\n", v.Text("_messageText"));

                // After OK the next fplog entry pops up at once, because nothing is pending.
                v.Item("_miOk").PerformClick();
                p.Do("fplog Jog failed | The jog request was refused.");
                Assert.True(v.Msg.Visible);
                Assert.Equal("Jog failed", v.Text("_messageTitle"));
                Assert.Equal("Description\nThe jog request was refused.\nThis message is not stored in the event log.\n\n", v.Text("_messageText"));
                Assert.Equal(" Jog failed", p.Strip.MessageText);
                // A second entry waits for the pending popup to be acknowledged.
                p.Do("fplog Jog failed again | b");
                Assert.Equal("Jog failed", v.Text("_messageTitle"));
                v.Item("_miOk").PerformClick();
                Assert.Equal("Jog failed again", v.Text("_messageTitle"));
                Assert.Equal(" Jog failed again", p.Strip.MessageText);
            }, Log);
            // Entries logged before the bar was installed pop up one after the other.
            Pendant.Run(p =>
            {
                // The queued entries opened the view during start-up, so Of is used.
                View v = Of(p);
                Assert.Equal("Early one", v.Text("_messageTitle"));
                v.Item("_miOk").PerformClick();
                // Acknowledging the first early entry keeps the view open for the second.
                Assert.True(v.Msg.Visible);
                Assert.Equal("Early two", v.Text("_messageTitle"));
            }, Log.Concat(new[] { "fplog Early one | a", "fplog Early two | b" }).ToArray());
        }

        [Fact]
        public void SaveAsProposesAFreeNameAndWritesHeaderSoftwareAndEventsOfAllThenEachDomain()
        {
            WithFiles(root => Pendant.Run(p =>
            {
                View v = Open(p);
                // The proposed file name is Elog_all followed by today's date in yyMMdd form.
                string name = "Elog_all" + DateTime.Now.ToString("yyMMdd");
                Assert.Equal("ctrl:/" + name + ".txt", SaveAs(v, ""));
                // While saving, the progress window is a child of the log.
                Assert.Same(v.Log, Pendant.Field<TpsCtrlProgressWnd>(v.Log, "_progressBar").Parent);
                string[] lines = WaitForFile(v, name + ".txt");
                Assert.Contains(VirtualController.Requests, r => r.StartsWith("SaveFile ") && r.EndsWith(" ctrl:/" + name + ".txt"));
                // Save is enabled again once the file is written.
                Assert.True(v.Item("_miSave").Enabled);

                Assert.Equal("Event log", lines[0]);
                Assert.StartsWith("Date:\t" + DateTime.Now.ToString("yyyy-MM-dd"), lines[1]);
                // Header: system and controller data, a blank line, the software version, then the
                // cell's key and options; the option line comes from the script's "option
                // CellLink".
                Assert.Equal(new[] { "System name:\tCellA", "Controller name:\tCTRL-01", "Controller ID:\tN/A", "", "Controller software: 6.0",
                    "CellA", "Key:\t", "Options:\t", "\tCellLink" }, lines.Skip(2).Take(9));
                int all = Array.IndexOf(lines, "Event log: All");
                Assert.StartsWith("Seq. no.", lines[all + 1]);
                // The All section is written oldest first; sequence numbers count the script
                // events in order, so 10015 is number 2.
                Assert.Equal(new[] { "2", "W", "Operational", "10015", "Manual mode selected" }, lines[all + 3].Split('\t').Take(5).Select(c => c.Trim()));
                Assert.Equal(new[] { "Event log: Operational", "Event log: System", "Event log: Motion" }, lines.Where(l => l.StartsWith("Event log: ")).Skip(1));
                // Skipping the heading and the six All rows, the per-domain rows are Operational
                // 2, 4, System 1, Motion 3, 5, 6.
                Assert.Equal(new[] { "2", "4", "1", "3", "5", "6" }, lines.Skip(all + 8).Where(l => char.IsDigit(l.FirstOrDefault())).Select(l => l.Split('\t')[0].Trim()));
                // The arguments stop at a placeholder or at an empty one.
                Assert.Equal(new[] { "", "", "{args: \"T_ROB1\", \"MainModule\"}", "", "{args: \"ROB_1\"}", "{args: }" }, lines.Skip(all + 2).Take(6).Select(l => l.Split('\t').Last()));

                // With the _1 name taken, the next free proposal is _2; null cancels, so only the
                // proposal is read.
                File.WriteAllText(Path.Combine(root, name + "_1.txt"), "");
                Assert.Equal("ctrl:/" + name + "_2.txt", SaveAs(v, null));

                // Disposed before the progress window's first tick: its timer goes with it and no save starts.
                SaveAs(v, "late.txt");
                // Pump runs with a condition that never holds, so messages are processed until it
                // gives up; Errors must report nothing.
                Assert.Equal(string.Empty, Pendant.Errors(() => { p.Bar.Dispose(); Pendant.Pump(() => false, 300); }));
                Assert.DoesNotContain(VirtualController.Requests, r => r.EndsWith("late.txt"));
            }, Log.Concat(new[] { "option CellLink", "event 5 Warning 50101 Stop | x | | | | ROB_1;<arg2>;y", "event 5 Warning 50102 Empty | x | | | | ;y" }).ToArray()));
        }

        [Fact]
        public void BadNamesExistingTargetsAndControllerFailuresShowTheirBoxesAndTheLastFolderIsProposed()
        {
            WithFiles(root => Pendant.Run(p =>
            {
                View v = Open(p);
                // CheckFileName: empty, leading dot, trailing dot, backslash, one of : / * ? < > | "
                foreach (string bad in new[] { " ", ".log", "log.", "a\\b.txt", "a?b.txt" })
                {
                    // Each bad name is refused at once with a box, before any request reaches the
                    // controller.
                    SaveAs(v, bad);
                    Assert.Equal("Save failed: Could not save the log file ctrl:/" + bad + ".", v.Answer("OK"));
                }
                Assert.DoesNotContain(VirtualController.Requests, r => r.StartsWith("SaveFile"));

                File.WriteAllText(Path.Combine(root, "old.txt"), "");
                // An existing target is refused only after the save has started, so the test pumps
                // until the box appears.
                SaveAs(v, "old.txt");
                Assert.True(Pendant.Pump(() => v.Box != null));
                Assert.Equal("Save failed: Could not save the log file ctrl:/old.txt.", v.Answer("OK"));

                SaveAs(v, "ctrl:/missing/x.txt");
                Assert.True(Pendant.Pump(() => v.Box != null));
                // A controller failure adds a newline and further detail after the standard text.
                Assert.StartsWith("Save failed: Could not save the log file ctrl:/missing/x.txt.\n", v.Answer("OK"));
                // Save comes back on after a failed save.
                Assert.True(Pendant.Pump(() => v.Item("_miSave").Enabled));

                Directory.CreateDirectory(Path.Combine(root, "logs"));
                SaveAs(v, "ctrl:/logs/mine.txt");
                WaitForFile(v, "logs/mine.txt");
                // The next proposal uses the folder of the last successful save.
                Assert.StartsWith("ctrl:/logs/Elog_all", SaveAs(v, null));
            }, Log));
        }

        [Fact]
        public void WithTheClearGrantDeleteAsksAndClearsOnYesFollowsTheModeAndShowsARefusal()
        {
            Pendant.Run(p =>
            {
                View v = Open(p);
                MenuItem delete = v.Item("_miDelete");
                Assert.True(delete.Enabled);
                Sub(delete, "Delete log").PerformClick();
                // Answering No keeps all four rows.
                Assert.Equal("Delete log: Delete all events in log 'All'?", v.Answer("No"));
                Assert.Equal(4, v.Rows.Length);

                Sub(v.Item("_miView"), "Motion").PerformClick();
                Sub(delete, "Delete log").PerformClick();
                v.Answer("Yes");
                Assert.Empty(v.Rows);
                Sub(delete, "Delete all logs").PerformClick();
                // The prompt names the view that is current.
                Assert.Equal("Delete all logs: Delete all event logs? (current: Motion)", v.Answer("Yes"));
                // Requests in order: Clear MOTION for the Motion log, then ClearAll, then Clear
                // SYSTEM.
                Assert.Equal(new[] { "Clear MOTION", "ClearAll", "Clear SYSTEM" }, VirtualController.Requests.Where(r => r.StartsWith("Clear")));
                Sub(v.Item("_miView"), "All").PerformClick();
                Assert.Empty(v.Rows);

                // In Init mode Delete is disabled; in Manual mode it is enabled again.
                p.Do("mode Init");
                Assert.False(delete.Enabled);
                p.Do("mode Manual");
                Assert.True(delete.Enabled);

                // The controller refuses the clear after Yes, and a second box reports it.
                p.Do("revoke UAS_EVENTLOG_CLEAR");
                Sub(delete, "Delete log").PerformClick();
                v.Answer("Yes");
                Assert.Equal("Access denied: You do not have the rights for this action.", v.Answer("OK"));
            }, Log.Concat(new[] { "grant UAS_EVENTLOG_CLEAR" }).ToArray());
        }

        [Fact]
        public void WithoutTheGrantDeleteShowsOnlyInThePowerViewAndAnswersAccessDenied()
        {
            WithFiles(root => Pendant.Run(p =>
            {
                View v = Open(p);
                MenuItem delete = v.Item("_miDelete");
                // Without the grant, in the normal view level, Delete has no caption, is disabled
                // and has no submenu.
                Assert.Equal("", delete.Text);
                Assert.False(delete.Enabled);
                Assert.Equal(0, delete.MenuItems.Count);

                // The view level is read again only when the settings file is said to have changed.
                p.Do("setting UASViewLevel level Powerview");
                Assert.Equal("", delete.Text);
                p.Do("reflect XML_FILE_CHANGED UASViewLevel");
                Assert.Equal("Delete", delete.Text);
                Assert.True(delete.Enabled);
                p.Do("mode Init");
                Assert.False(delete.Enabled);
                p.Do("mode Manual");

                // The refusal comes before any controller request: no Clear request is sent and
                // the rows stay.
                Sub(delete, "Delete all logs").PerformClick();
                Assert.Equal("Access denied: You do not have the rights for this action.", v.Answer("OK"));
                Assert.DoesNotContain(VirtualController.Requests, r => r.StartsWith("Clear"));
                Assert.Equal(4, v.Rows.Length);

                // Back at the Normal level, Delete is hidden again.
                p.Do("setting UASViewLevel level Normal", "reflect XML_FILE_CHANGED UASViewLevel");
                Assert.Equal("", delete.Text);
                Assert.Equal(0, delete.MenuItems.Count);
            }, Log));
        }
    }
}
