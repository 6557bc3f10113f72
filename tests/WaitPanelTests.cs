/*
 * Checks the panels shown in the operator window while a RAPID task waits on a condition or writes
 * a message. "tp" console lines start such a wait with condition XML and header, msg, icon and
 * image arguments, and "expr" lines store the controller's definitions of linked operands. The
 * tests read the panel's rows, header, note and images through its non-public fields. Each task
 * gets its own button in _buttonMsgs and its own panel, and a new wait of the same task replaces
 * that panel. Tapping a row either expands or collapses a linked operand, with ImageIndex 0 for
 * collapsed, 1 for expanded and -1 for not expandable, or changes the note for a part that cannot
 * be shown. One test builds Expression and ArgsInfo straight from XML, without a pendant.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Controls;
using Xunit;
using TpsListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using TpsListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;

namespace Tests
{
    public class WaitPanelTests
    {
        /// <summary>
        /// Prefix of an "expr" line that stores a definition at the task-local cyclic-bool path of
        /// T_ROB1. The definition XML follows after the space.
        /// </summary>
        private const string Flag1 = "expr RAPID/T_ROB1/<CYCLIC_BOOL>/EXPR/flag1 ";
        /// <summary>
        /// In the condition XML, val="0" marks a part as not met and val="1" as met, as the tests
        /// show. A met part is not shown. cb="1" marks flag1 as an operand whose definition can be
        /// expanded.
        /// </summary>
        private const string WaitFlag1 = "tp T_ROB1 WaitUntil <expr op=\"eq\" val=\"0\"><bool cb=\"1\">flag1</bool><bool>TRUE</bool></expr> | header=Waiting for flag1";

        /// <summary>The expression panel under the task's button in the operator window, or null.</summary>
        private static TpsCtrlExprsPanel Panel(Pendant p, string task)
        {
            // The button's _panel is null when the task has no panel, and then this returns null
            // instead of throwing.
            object panel = Pendant.Field<object>(Button(p, task), "_panel");
            return panel == null ? null : Pendant.Field<TpsCtrlExprsPanel>(panel, "_tpsWaitxPanel");
        }

        private static Control Button(Pendant p, string task)
        {
            // Hashtable keyed by task name. An unknown task gives null, and the cast keeps it
            // null.
            return (Control)Pendant.Field<Hashtable>(p.Bar._opBarBase._tpsCtrlTpx, "_buttonMsgs")[task];
        }

        private static TpsListView List(TpsCtrlExprsPanel panel)
        {
            return Pendant.Field<TpsListView>(panel, "_tpsTreeList");
        }

        private static string[] Rows(TpsCtrlExprsPanel panel)
        {
            // Texts are trimmed so that padding added for indenting or layout does not affect
            // comparisons.
            return List(panel).Items.Cast<TpsListViewItem>().Select(i => i.Text.Trim()).ToArray();
        }

        /// <summary>Text of the header or the bottom note (TpsCtrlExpression hides Control.Text).</summary>
        private static string Text(TpsCtrlExprsPanel panel, string name)
        {
            object label = Pendant.Field<object>(panel, name);
            // DeclaredOnly picks the Text property declared on the label's own type, not the
            // Control.Text that it hides.
            return (string)label.GetType().GetProperty("Text", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).GetValue(label);
        }

        private static void Tap(TpsCtrlExprsPanel panel, string row)
        {
            // Rows are found by their trimmed text, so the row must be present and its text
            // unique.
            List(panel).Tap(Array.IndexOf(Rows(panel), row));
        }

        private static string Flag1Or(string di1Value, string ai1Value)
        {
            // Defines flag1 as "di1 = 1 or ai1 > 2.5" with the given val for each part. A test can
            // send it again with "1" for a part to mark that part as met and watch its row go.
            return Flag1 + "<expr op=\"or\" val=\"0\"><expr op=\"eq\" val=\"" + di1Value + "\"><di>di1</di><num>1</num></expr>" +
                "<expr op=\"gt\" val=\"" + ai1Value + "\"><ai>ai1</ai><num>2.5</num></expr></expr>";
        }

        [Fact]
        public void HeaderIconImageAndMessageLinesAreShownInTheOperatorWindow()
        {
            Pendant.Run(p =>
            {
                const string msg = "Put the part in the fixture and close the door so the robot may go on";
                // No image is given, so message lines wrap at 52 characters. "...close the door
                // so" is 49 characters, and adding " the" would make 53, so "the robot may go on"
                // starts a second line. The wait's condition row follows the message lines.
                p.Do("tp T_ROB1 WaitDI di1 1 | header=Waiting for part | msg=" + msg + " | icon=2");
                TpsCtrlExprsPanel panel = Panel(p, "T_ROB1");
                Assert.True(TpsCtrlOpLauncher.IsVisible);
                Assert.Equal("OpMsgWnd", panel.FindForm().Name);
                Assert.Equal("Waiting for part", Text(panel, "_tpsCtrlHeader"));
                // icon=2 puts an image into the header, while the panel's own _image stays null
                // because no image argument was given.
                Assert.NotNull(Pendant.Field<object>(Pendant.Field<object>(panel, "_tpsCtrlHeader"), "_image"));
                Assert.Null(Pendant.Field<object>(panel, "_image"));
                Assert.Equal(new[] { "Put the part in the fixture and close the door so", "the robot may go on", "di1 = 1" }, Rows(panel));
                // Message rows come first and are disabled, so only condition rows react to taps.
                Assert.False(List(panel).Items[0].Enabled);

                // An image narrows the lines to 35 characters; a new wait of the task replaces the panel.
                p.Do("tp T_ROB1 WaitDI di1 1 | msg=" + msg + " | image=part.png");
                panel = Panel(p, "T_ROB1");
                Assert.NotNull(Pendant.Field<object>(panel, "_image"));
                Assert.Equal("Waiting: condition not met", Text(panel, "_tpsCtrlHeader"));
                Assert.Equal(new[] { "Put the part in the fixture and", "close the door so the robot may go", "on", "di1 = 1" }, Rows(panel));

                // Explicit line breaks are kept as given; UIMsgWrite has no default header and no condition.
                p.Do("tp T_ROB1 UIMsgWrite  | Line one of a message that is far longer than fifty-two characters;Line two");
                panel = Panel(p, "T_ROB1");
                Assert.Equal(string.Empty, Text(panel, "_tpsCtrlHeader"));
                Assert.Equal(new[] { "Line one of a message that is far longer than fifty-two characters", "Line two" }, Rows(panel));
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void ConditionIsShownAsRowsWithGroupsSeparatorsAndTheNote()
        {
            Pendant.Run(p =>
            {
                // and: di1, an or group under a header, a met part (hidden) and a part that cannot be resolved.
                p.Do("tp T_ROB1 WaitUntil <expr op=\"and\" val=\"0\">" +
                    "<expr op=\"eq\" val=\"0\"><di>di1</di><num>1</num></expr>" +
                    "<expr op=\"or\" val=\"0\"><expr op=\"eq\" val=\"0\"><di>di2</di><num>1</num></expr><expr op=\"gt\" val=\"0\"><ai>ai1</ai><num>2.5</num></expr></expr>" +
                    "<expr op=\"eq\" val=\"1\"><do>do3</do><num>0</num></expr>" +
                    "<expr op=\"ne\" val=\"-2\"><gi>gi1</gi><num>7</num></expr></expr> | header=Cell ready");
                TpsCtrlExprsPanel panel = Panel(p, "T_ROB1");
                // The unmet di1 part is one row. The or group nested in the and becomes a single
                // "<Expression> = 1" row. The met do3 part (val 1) is left out, and the gi1 part
                // with a negative val gets a trailing '*'.
                Assert.Equal(new[] { "di1 = 1", "<Expression> = 1", "gi1 <> 7*" }, Rows(panel));
                Control note = Pendant.Field<Control>(panel, "_tpsCtrlNotAnalysed");
                Assert.True(note.Visible);
                Assert.Equal("*Parts marked * could not be analysed", Text(panel, "_tpsCtrlNotAnalysed"));

                // Tapping a starred row replaces the note with that part's reason. Tapping an
                // ordinary row restores the general note.
                Tap(panel, "gi1 <> 7*");
                Assert.Equal("This part of the condition cannot be resolved.", Text(panel, "_tpsCtrlNotAnalysed"));
                Tap(panel, "di1 = 1");
                Assert.Equal("*Parts marked * could not be analysed", Text(panel, "_tpsCtrlNotAnalysed"));

                // or and xor groups get separator rows; a not group puts '!' before its part.
                p.Do("tp T_ROB1 WaitUntil <expr op=\"or\" val=\"0\">" +
                    "<expr op=\"xor\" val=\"0\"><expr op=\"le\" val=\"0\"><ao>ao1</ao><num>3</num></expr><expr op=\"eq\" val=\"-3\"><go>go1</go><num>4</num></expr></expr>" +
                    "<expr op=\"not\" val=\"0\"><expr op=\"eq\" val=\"0\"><do>do1</do><num>1</num></expr></expr></expr>");
                panel = Panel(p, "T_ROB1");
                // A separator row sits between the two parts of each xor or or group. The not
                // group's '!' is put before the inner part's text.
                Assert.Equal(new[] { "ao1 <= 3", "---XOR----------------------------------", "go1 = 4*",
                    "---OR----------------------------------", "!do1 = 1" }, Rows(panel));
                Assert.False(List(panel).Items[1].Enabled);
                // A val of -3 gives a different reason text from the -2 above, so the reason
                // follows the negative val.
                Tap(panel, "go1 = 4*");
                Assert.Equal("This part of the condition is too complex to show.", Text(panel, "_tpsCtrlNotAnalysed"));

                // A condition already met as a whole shows no rows and no note.
                p.Do("tp T_ROB1 WaitUntil <expr op=\"eq\" val=\"1\"><di>di1</di><num>1</num></expr>");
                panel = Panel(p, "T_ROB1");
                // The whole condition has val="1", so nothing is listed and the note is hidden.
                Assert.Empty(Rows(panel));
                Assert.False(Pendant.Field<Control>(panel, "_tpsCtrlNotAnalysed").Visible);
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void LinkedOperandExpandsCollapsesAndFollowsChangedValues()
        {
            Pendant.Run(p =>
            {
                // The definition is sent before the wait. flag1 has cb="1" and a stored
                // definition, so its row starts collapsed with ImageIndex 0.
                p.Do(Flag1Or("0", "0"), WaitFlag1);
                TpsCtrlExprsPanel panel = Panel(p, "T_ROB1");
                Assert.Equal(new[] { "flag1 = TRUE" }, Rows(panel));
                Assert.Equal(0, List(panel).Items[0].ImageIndex);

                Tap(panel, "flag1 = TRUE");
                // Expanding adds the definition's unmet parts below the linked row, with the or
                // separator between them, and sets ImageIndex to 1.
                Assert.Equal(new[] { "flag1 = TRUE", "di1 = 1", "---OR----------------------------------", "ai1 > 2.5" }, Rows(panel));
                Assert.Equal(1, List(panel).Items[0].ImageIndex);

                // While expanded the panel polls the definition: a met part goes, and comes back when unmet.
                p.Do(Flag1Or("1", "0"));
                // The update arrives through polling, not straight away, so the test pumps until
                // the row is gone. The failure message lists the rows seen.
                Assert.True(Pendant.Pump(() => !Rows(panel).Contains("di1 = 1")), string.Join("|", Rows(panel)));
                Assert.Equal(new[] { "flag1 = TRUE", "---OR----------------------------------", "ai1 > 2.5" }, Rows(panel));
                p.Do(Flag1Or("0", "0"));
                Assert.True(Pendant.Pump(() => Rows(panel).Contains("di1 = 1")), string.Join("|", Rows(panel)));

                // A second tap collapses the row back to its single line and to ImageIndex 0.
                Tap(panel, "flag1 = TRUE");
                Assert.Equal(new[] { "flag1 = TRUE" }, Rows(panel));
                Assert.Equal(0, List(panel).Items[0].ImageIndex);

                // A new wait replaces the panel, and the old panel's polling ends with it.
                Assert.Equal(string.Empty, Pendant.Errors(() =>
                {
                    // The never-true condition makes Pump wait the full span, which gives the
                    // discarded panel's polling a chance to run. Errors must stay empty.
                    p.Do(WaitFlag1);
                    Pendant.Pump(() => false, 1200);
                }));
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void LinkedAndDefinitionBehindAMetFirstPartExpandsAndFollowsItsValues()
        {
            Pendant.Run(p =>
            {
                string and = Flag1 + "<expr op=\"and\" val=\"0\"><expr op=\"eq\" val=\"0\"><di>di1</di><num>1</num></expr>" +
                    "<expr op=\"eq\" val=\"{0}\"><di>di2</di><num>1</num></expr></expr>";
                // No message rows: the first part of the condition is met and is the first row stored, not shown.
                p.Do(string.Format(and, "0"), "tp T_ROB1 WaitUntil <expr op=\"or\" val=\"0\"><expr op=\"eq\" val=\"1\"><di>di3</di><num>1</num></expr>" +
                    "<expr op=\"eq\" val=\"0\"><bool cb=\"1\">flag1</bool><bool>TRUE</bool></expr></expr>");
                TpsCtrlExprsPanel panel = Panel(p, "T_ROB1");
                Assert.Equal(new[] { "flag1 = TRUE" }, Rows(panel));

                Tap(panel, "flag1 = TRUE");
                // The definition is an and, so its two parts are listed with no separator row
                // between them.
                Assert.Equal(new[] { "flag1 = TRUE", "di1 = 1", "di2 = 1" }, Rows(panel));
                // Marking di2 as met in the stored definition must remove its row on a later poll,
                // leaving di1.
                p.Do(string.Format(and, "1"));
                Assert.True(Pendant.Pump(() => !Rows(panel).Contains("di2 = 1")), string.Join("|", Rows(panel)));
                Assert.Equal(new[] { "flag1 = TRUE", "di1 = 1" }, Rows(panel));
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void PanelsOfTwoTasksKeepTheirOwnExpandedRowsAndFollowTheirDefinitions()
        {
            // cellSafe uses the same task-local path as Flag1, with the name replaced. lamp is
            // stored at the cross-connection path.
            string cellSafe = Flag1.Replace("flag1", "cbCellSafe") + "<expr op=\"or\" val=\"0\"><expr op=\"eq\" val=\"{0}\"><di>diDoorLeft</di><num>1</num></expr>" +
                "<expr op=\"ge\" val=\"0\"><ai>aiLightCurtain</ai><num>3</num></expr></expr>";
            string lamp = "expr RAPID/<IO_CROSS>/EXPR/doLamp <expr op=\"and\" val=\"0\"><expr op=\"eq\" val=\"0\"><di>diReady</di><num>1</num></expr>" +
                "<expr op=\"eq\" val=\"{0}\"><di>diNoFault</di><num>1</num></expr></expr>";
            Pendant.Run(p =>
            {
                Assert.Equal(string.Empty, Pendant.Errors(() =>
                {
                    p.Do(string.Format(cellSafe, "0"), string.Format(lamp, "0"),
                        "tp T_ROB1 WaitUntil <expr op=\"eq\" val=\"0\"><bool cb=\"1\">cbCellSafe</bool><bool>TRUE</bool></expr>",
                        "tp T_PLC WaitUntil <expr op=\"eq\" val=\"0\"><do>doLamp</do><num>1</num></expr>");
                    TpsCtrlExprsPanel rob = Panel(p, "T_ROB1"), plc = Panel(p, "T_PLC");
                    // The operator picks each task's question and expands its linked row.
                    foreach (string task in new[] { "T_PLC", "T_ROB1" })
                    {
                        // Picking a button shows that task's panel, so the tap is meant for it.
                        // PerformMouseDown is called through reflection on the button's runtime
                        // type.
                        Button(p, task).GetType().GetMethod("PerformMouseDown").Invoke(Button(p, task), null);
                        Tap(Panel(p, task), task == "T_PLC" ? "doLamp = 1" : "cbCellSafe = TRUE");
                    }
                    Assert.Equal(new[] { "doLamp = 1", "diReady = 1", "diNoFault = 1" }, Rows(plc));
                    Assert.Equal(new[] { "cbCellSafe = TRUE", "diDoorLeft = 1", "---OR----------------------------------", "aiLightCurtain >= 3" }, Rows(rob));

                    // Both definitions change together. Each panel must drop only its own met row,
                    // which shows that each one polls its own definition.
                    p.Do(string.Format(cellSafe, "1"), string.Format(lamp, "1"));
                    Assert.True(Pendant.Pump(() => !Rows(rob).Contains("diDoorLeft = 1") && !Rows(plc).Contains("diNoFault = 1")),
                        string.Join("|", Rows(rob)) + " / " + string.Join("|", Rows(plc)));
                }));
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void LinkedDefinitionIsAskedForAtTheTaskLocalAndCrossConnectionPaths()
        {
            Pendant.Run(p =>
            {
                // flag2 carries tp="1", so its definition is stored under the task path with
                // T_ROB1/ added before the name.
                p.Do("expr RAPID/T_ROB1/<CYCLIC_BOOL>/EXPR/T_ROB1/flag2 <expr op=\"eq\" val=\"0\"><di>di7</di><num>1</num></expr>",
                    "expr RAPID/<IO_CROSS>/EXPR/di5 <expr op=\"eq\" val=\"0\"><do>do5</do><num>1</num></expr>",
                    // A reply naming the operand itself is not followed.
                    Flag1 + "<expr op=\"eq\" val=\"0\"><bool>flag1</bool><bool>TRUE</bool></expr>",
                    "tp T_ROB1 WaitUntil <expr op=\"and\" val=\"0\">" +
                    "<expr op=\"eq\" val=\"0\"><bool cb=\"1\" tp=\"1\">flag2</bool><bool>TRUE</bool></expr>" +
                    "<expr op=\"eq\" val=\"0\"><di>di5</di><num>1</num></expr>" +
                    "<expr op=\"eq\" val=\"0\"><bool cb=\"1\">flag1</bool><bool>TRUE</bool></expr>" +
                    "<expr op=\"eq\" val=\"0\"><bool cb=\"1\">flag4</bool><bool>TRUE</bool></expr></expr>");
                TpsCtrlExprsPanel panel = Panel(p, "T_ROB1");
                Assert.Equal(new[] { "flag2 = TRUE", "di5 = 1", "flag1 = TRUE", "flag4 = TRUE" }, Rows(panel));
                // di5 has no cb attribute but is still expandable, with its definition stored at
                // the cross-connection path. flag1's definition names flag1 itself and flag4 has
                // none, so both get -1.
                Assert.Equal(new[] { 0, 0, -1, -1 }, List(panel).Items.Cast<TpsListViewItem>().Select(i => i.ImageIndex).ToArray());

                Tap(panel, "flag2 = TRUE");
                Tap(panel, "di5 = 1");
                // Each expanded definition's row is inserted right under its own linked row, so
                // the original order stays around them.
                Assert.Equal(new[] { "flag2 = TRUE", "di7 = 1", "di5 = 1", "do5 = 1", "flag1 = TRUE", "flag4 = TRUE" }, Rows(panel));
            }, StatusStripTests.Cell);
        }

        [Fact]
        public void ConditionAndArgumentXmlIsRead()
        {
            // The parent argument is null for the root. Operator names are turned into symbols (ge
            // to ">=", lt to "<"), and val is kept as a string, "-1" here.
            TpsCtrlExprsPanel.Expression root = new TpsCtrlExprsPanel.Expression(null,
                "<expr op=\"and\" val=\"0\"><expr op=\"ge\" val=\"-1\"><ai tp=\"1\" cb=\"0\">ai1</ai><dnum>2.5</dnum></expr>" +
                "<bool cb=\"1\">flag1</bool><expr op=\"not\" val=\"1\"><expr op=\"lt\" val=\"0\"><string>s1</string><txt>abc</txt></expr></expr>" +
                "<lit>x</lit></expr>");
            Assert.Equal("and", root.Operator);
            Assert.Equal(TpsCtrlExprsPanel.OperatorType.Logical, root.OperatorType);
            Assert.Equal("0", root.Value);
            Assert.Null(root.Parent);
            Assert.Equal(4, root.Operands.Count);

            TpsCtrlExprsPanel.Expression ge = (TpsCtrlExprsPanel.Expression)root.Operands[0];
            Assert.Equal(">=", ge.Operator);
            Assert.Equal(TpsCtrlExprsPanel.OperatorType.Conditional, ge.OperatorType);
            Assert.Equal("-1", ge.Value);
            Assert.Same(root, ge.Parent);
            TpsCtrlExprsPanel.Operand ai = (TpsCtrlExprsPanel.Operand)ge.Operands[0];
            Assert.Equal("ai1", ai.Text);
            // Element names set the operand type: ai gives Signal, dnum Numeric, bool Boolean,
            // string String, txt Text and lit Literal.
            Assert.Equal(TpsCtrlExprsPanel.OperandType.Signal, ai.Type);
            Assert.True(ai.HasAttributes);
            // Attributes are kept in the order they appear in the element.
            Assert.Equal(new[] { "tp=1", "cb=0" }, ai.Attributes.Select(a => a.Name + "=" + a.Value).ToArray());
            Assert.Equal(TpsCtrlExprsPanel.OperandType.Numeric, ((TpsCtrlExprsPanel.Operand)ge.Operands[1]).Type);

            // The operand after a sub-expression is not skipped.
            TpsCtrlExprsPanel.Operand flag = (TpsCtrlExprsPanel.Operand)root.Operands[1];
            Assert.Equal(TpsCtrlExprsPanel.OperandType.Boolean, flag.Type);
            Assert.Equal("flag1", flag.Text);
            TpsCtrlExprsPanel.Expression lt = (TpsCtrlExprsPanel.Expression)((TpsCtrlExprsPanel.Expression)root.Operands[2]).Operands[0];
            Assert.Equal("<", lt.Operator);
            Assert.Equal("not", lt.Parent.Operator);
            Assert.Equal(new[] { TpsCtrlExprsPanel.OperandType.String, TpsCtrlExprsPanel.OperandType.Text },
                lt.Operands.Cast<TpsCtrlExprsPanel.Operand>().Select(o => o.Type).ToArray());
            Assert.Equal(TpsCtrlExprsPanel.OperandType.Literal, ((TpsCtrlExprsPanel.Operand)root.Operands[3]).Type);

            // The icon is read as an int. The message keeps its embedded newline as given.
            TpsCtrlExprsPanel.ArgsInfo args = new TpsCtrlExprsPanel.ArgsInfo(
                "<args><header>Load</header><msgarray>a\nb</msgarray><image>part.png</image><icon>3</icon></args>");
            Assert.Equal(new object[] { "Load", "a\nb", "part.png", 3 }, new object[] { args.Header, args.Message, args.Image, args.Icon });
            // An icon that is not a number stops the reading; what was read before stays.
            args = new TpsCtrlExprsPanel.ArgsInfo("<args><header>Load</header><icon>warn</icon><msgarray>m</msgarray></args>");
            // Reading stops at the non-numeric icon, so the msgarray after it is never read.
            // Message stays empty and Icon stays 0.
            Assert.Equal(new object[] { "Load", string.Empty, 0 }, new object[] { args.Header, args.Message, args.Icon });
            // The element right after the icon is read too.
            args = new TpsCtrlExprsPanel.ArgsInfo("<args><icon>2</icon><msgarray>m</msgarray><image>part.png</image></args>");
            Assert.Equal(new object[] { "m", "part.png", 2 }, new object[] { args.Message, args.Image, args.Icon });
        }

        [Fact]
        public void AbortOfTheTaskRemovesThePanelAndItsButtonAndSelectsTheNextQuestion()
        {
            Pendant.Run(p =>
            {
                // Two tasks wait at the same time, so the window has two buttons and two panels.
                p.Do("tp T_ROB1 WaitDI di1 1", "tp T_PLC WaitDO do1 0");
                Control buttons = Pendant.Field<Control>(p.Bar._opBarBase._tpsCtrlTpx, "_pnlButtons");
                Control panels = Pendant.Field<Control>(p.Bar._opBarBase._tpsCtrlTpx, "_pnlPanels");
                Control plcPanel = Panel(p, "T_PLC").Parent;
                Assert.Contains(Button(p, "T_PLC"), buttons.Controls.Cast<Control>());
                // The operator picks the PLC's question.
                Button(p, "T_PLC").GetType().GetMethod("PerformMouseDown").Invoke(Button(p, "T_PLC"), null);
                // After it is picked, the PLC panel's container is at index 0 of _pnlPanels.
                Assert.Same(plcPanel, panels.Controls[0]);

                // Aborting T_PLC disposes its panel's container and removes its button. The
                // remaining T_ROB1 button is pressed, and its panel moves to index 0.
                p.Do("tp T_PLC TPAbort");
                Assert.True(plcPanel.IsDisposed);
                Assert.DoesNotContain(Button(p, "T_PLC"), buttons.Controls.Cast<Control>());
                Assert.True(Pendant.Field<bool>(Button(p, "T_ROB1"), "_pressed"));
                Assert.Same(Panel(p, "T_ROB1").Parent, panels.Controls[0]);

                // The condition met: the controller aborts the wait; no answer goes back for a wait.
                p.Do("tp T_ROB1 TPAbort");
                Assert.DoesNotContain(Button(p, "T_ROB1"), buttons.Controls.Cast<Control>());
                // No request containing "answer" may have been sent to the controller for either
                // wait.
                Assert.DoesNotContain(VirtualController.Requests, r => r.Contains("answer"));
            }, StatusStripTests.Cell);
        }
    }
}
