// Stand-in for the controller's teach-pendant instruction channel (Dcl.Rapid.Tpx): the TP and UI instructions a
// RAPID task sends to the pendant, and the answers the pendant sends back, on the virtual controller.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>A view on the virtual controller's TP instruction channel: TpxEvent is raised for every instruction.</summary>
    public class Tpx : IDisposable
    {
        public delegate void TpxEventHandler(object sender, TpxEventArgs e);

        public event TpxEventHandler TpxEvent;

        public Tpx()
        {
            VirtualController.AddRapidView(this);
        }

        public void Dispose()
        {
            VirtualController.RemoveRapidView(this);
        }

        internal void OnTpxEvent(TpxEventArgs e)
        {
            TpxEventHandler handler = TpxEvent;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// One TP instruction. An instruction that waits for the pendant stays pending until Completed() is called
        /// or the task sends TPAbort; after that SetAnswer and Completed throw GeneralException 0xC0048409.
        /// </summary>
        public class TpxEventArgs : EventArgs
        {
            internal const int NotPending = unchecked((int)0xC0048409);

            /// <summary>The argument XML of a Wait instruction or UIMsgWrite ("" when none).</summary>
            public string _inputArgs = string.Empty;

            private bool _released;
            private string _answer;

            internal TpxEventArgs(string instructionName, string taskName, ExecutionLevel level, bool pending)
            {
                InstructionName = instructionName;
                TaskName = taskName;
                ExecutionLevel = level;
                Text = string.Empty;
                Path = string.Empty;
                _released = !pending;
            }

            public string InstructionName { get; }

            /// <summary>The task that sent the instruction; "" for a TPAbort of every task.</summary>
            public string TaskName { get; }

            public string Text { get; internal set; }

            public ExecutionLevel ExecutionLevel { get; }

            /// <summary>True on a TPAbort and on an instruction it aborted.</summary>
            public bool Abort { get; internal set; }

            /// <summary>RAPID path of a Wait instruction, e.g. "RAPID/T_ROB1/&lt;WAIT&gt;/".</summary>
            public string Path { get; internal set; }

            /// <summary>Dialog data of the UI (I...) instructions; null for the classic TP ones.</summary>
            public UIDialogData UIData { get; internal set; }

            /// <summary>Releases the instruction with the answer set before and reports it to the controller.</summary>
            public void Completed()
            {
                string request;
                lock (VirtualController.Sync)
                {
                    CheckPending();
                    _released = true;
                    VirtualController.PendingTp.Remove(this);
                    request = string.Format("{0} {1} answer {2}", InstructionName, TaskName, _answer ?? "none");
                }
                VirtualController.Report(request);
            }

            internal bool Pending
            {
                get { return !_released; }
            }

            /// <summary>Marks a pending instruction aborted (caller holds VirtualController.Sync).</summary>
            internal void MarkAborted()
            {
                _released = true;
                Abort = true;
            }

            private protected void SetAnswerText(string answer)
            {
                lock (VirtualController.Sync)
                {
                    CheckPending();
                    _answer = answer;
                }
            }

            private protected static string Number(double value)
            {
                return value.ToString("R", CultureInfo.InvariantCulture);
            }

            private void CheckPending()
            {
                if (_released)
                {
                    throw new GeneralException(InstructionName + " of " + TaskName + " is no longer pending.", NotPending);
                }
            }
        }

        /// <summary>Header, message, icon, image and buttons of a UI dialog instruction.</summary>
        public class UIDialogData
        {
            internal UIDialogData()
            {
                Header = string.Empty;
                Message = string.Empty;
                ImageName = string.Empty;
                ButtonTexts = new string[0];
                Icon = MessageBoxIcon.None;
            }

            public string Header { get; internal set; }

            public string Message { get; internal set; }

            public MessageBoxIcon Icon { get; internal set; }

            /// <summary>Custom button texts; empty = standard Buttons (when ButtonsEnabled) or none.</summary>
            public string[] ButtonTexts { get; internal set; }

            public bool ButtonsEnabled { get; internal set; }

            public MessageBoxButtons Buttons { get; internal set; }

            /// <summary>"" = no image.</summary>
            public string ImageName { get; internal set; }
        }

        /// <summary>TPReadFK (function keys) and IMessageBox (buttons).</summary>
        public class TpReadFKEventArgs : TpxEventArgs
        {
            internal TpReadFKEventArgs(string instructionName, string taskName, ExecutionLevel level)
                : base(instructionName, taskName, level, true)
            {
                FunctionKeys = new string[0];
            }

            public string[] FunctionKeys { get; internal set; }

            /// <summary>1-based function key or custom button.</summary>
            public void SetAnswer(int key)
            {
                SetAnswerText(key.ToString(CultureInfo.InvariantCulture));
            }

            /// <summary>A standard message box button.</summary>
            public void SetAnswer(DialogResult result)
            {
                SetAnswerText(result.ToString());
            }
        }

        /// <summary>TPReadNum, TPReadDnum, INumEntry and IDnumEntry.</summary>
        public class TpReadNumEventArgs : TpxEventArgs
        {
            internal TpReadNumEventArgs(string instructionName, string taskName, ExecutionLevel level)
                : base(instructionName, taskName, level, true)
            {
            }

            public bool AsInteger { get; internal set; }

            public bool InitValueEnabled { get; internal set; }

            public double InitValue { get; internal set; }

            public bool MinValueEnabled { get; internal set; }

            public double MinValue { get; internal set; }

            public bool MaxValueEnabled { get; internal set; }

            public double MaxValue { get; internal set; }

            public void SetAnswer(double value)
            {
                SetAnswerText(Number(value));
            }
        }

        /// <summary>INumTune and IDnumTune.</summary>
        public class TpReadTuneEventArgs : TpReadNumEventArgs
        {
            internal TpReadTuneEventArgs(string instructionName, string taskName, ExecutionLevel level)
                : base(instructionName, taskName, level)
            {
            }

            public double Increment { get; internal set; }
        }

        /// <summary>IAlphaEntry.</summary>
        public class TpReadStrEventArgs : TpxEventArgs
        {
            internal TpReadStrEventArgs(string instructionName, string taskName, ExecutionLevel level)
                : base(instructionName, taskName, level, true)
            {
                InitString = string.Empty;
            }

            public string InitString { get; internal set; }

            public void SetAnswer(string text)
            {
                SetAnswerText(text);
            }
        }

        /// <summary>IListView.</summary>
        public class TpReadListEventArgs : TpxEventArgs
        {
            internal TpReadListEventArgs(string instructionName, string taskName, ExecutionLevel level)
                : base(instructionName, taskName, level, true)
            {
                Texts = new List<string>();
                ImageNames = new List<string>();
            }

            public List<string> Texts { get; internal set; }

            /// <summary>One image name per item, "" = none.</summary>
            public List<string> ImageNames { get; internal set; }

            /// <summary>1-based preselected item, 0 = none.</summary>
            public int DefaultIndex { get; internal set; }

            /// <summary>1-based item and 1-based custom button, -1 = no button.</summary>
            public void SetAnswer(int item, int button)
            {
                SetAnswerText(item.ToString(CultureInfo.InvariantCulture) + " " + button.ToString(CultureInfo.InvariantCulture));
            }

            /// <summary>1-based item and the standard button pressed.</summary>
            public void SetAnswer(int item, DialogResult result)
            {
                SetAnswerText(item.ToString(CultureInfo.InvariantCulture) + " " + result);
            }
        }

        /// <summary>WaitDI/DO/AI/AO/GI/GO, WaitUntil and UIMsgWrite: shown until the task aborts them.</summary>
        public class TpWaitxEventArgs : TpxEventArgs
        {
            internal TpWaitxEventArgs(string instructionName, string taskName, ExecutionLevel level)
                : base(instructionName, taskName, level, true)
            {
                InputExpr = string.Empty;
            }

            /// <summary>Argument XML: &lt;header&gt;, &lt;msgarray&gt;, &lt;icon&gt;, &lt;image&gt;.</summary>
            public string InputArgs
            {
                get { return _inputArgs; }
            }

            /// <summary>Condition XML: &lt;expr op=".." val=".."&gt; with operands or nested expr.</summary>
            public string InputExpr { get; internal set; }
        }

        /// <summary>UIShow: launch a pendant application.</summary>
        public class TpUIShowEventArgs : TpxEventArgs
        {
            private readonly bool _hasInstanceId;
            private readonly int _instanceId;
            private readonly string _initCmd;
            private int? _instanceIdAnswer;
            private int? _statusAnswer;

            internal TpUIShowEventArgs(string taskName, ExecutionLevel level, string assemblyPath, string typeName,
                bool hasInstanceId, int instanceId, string initCmd)
                : base("UIShow", taskName, level, true)
            {
                AssemblyPath = assemblyPath;
                TypeName = typeName;
                _hasInstanceId = hasInstanceId;
                _instanceId = instanceId;
                _initCmd = initCmd;
            }

            public string AssemblyPath { get; }

            public string TypeName { get; }

            public bool NoCloseBtn { get; internal set; }

            public bool GetInstanceID(out int instanceId)
            {
                instanceId = _instanceId;
                return _hasInstanceId;
            }

            public bool GetInitCmd(out string initCmd)
            {
                initCmd = _initCmd ?? string.Empty;
                return _initCmd != null;
            }

            public void SetInstanceIDAnswer(int instanceId)
            {
                lock (VirtualController.Sync)
                {
                    SetAnswerText(UIShowAnswer(instanceId, _statusAnswer));
                    _instanceIdAnswer = instanceId;
                }
            }

            public void SetStatusAnswer(int status)
            {
                lock (VirtualController.Sync)
                {
                    SetAnswerText(UIShowAnswer(_instanceIdAnswer, status));
                    _statusAnswer = status;
                }
            }

            private static string UIShowAnswer(int? instanceId, int? status)
            {
                string answer = string.Empty;
                if (instanceId.HasValue)
                {
                    answer = "instance " + instanceId.Value.ToString(CultureInfo.InvariantCulture);
                }
                if (status.HasValue)
                {
                    answer += (answer.Length > 0 ? " " : "") + "status " + status.Value.ToString(CultureInfo.InvariantCulture);
                }
                return answer;
            }
        }
    }
}
