// Stand-in for the robot controller's RAPID side: the virtual controller's tasks, their execution, selection and build
// state, and the TP instructions the tasks send to the pendant, with the console lines that drive them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using DRAVEVIO.Robotics.Dcl.Rapid;
using static DRAVEVIO.Robotics.Dcl.Rapid.Tpx;

namespace DRAVEVIO.Robotics.Dcl
{
    public static partial class VirtualController
    {
        /// <summary>One RAPID task of the virtual controller.</summary>
        internal sealed class RapidTaskState
        {
            public string Name;
            public bool Motion;
            public TaskType Type = TaskType.Normal;
            public TaskSelectionState Panel = TaskSelectionState.Activated;
            public ExecutionState State = ExecutionState.Stopped;
            public readonly List<RapidBuildErrorState> BuildErrors = new List<RapidBuildErrorState>();
        }

        internal sealed class RapidBuildErrorState
        {
            public string Module;
            public int Line;
            public string Text;
            public DateTime Time;
        }

        /// <summary>Every task, in the order the console declared them.</summary>
        internal static readonly List<RapidTaskState> RapidTasks = new List<RapidTaskState>();

        /// <summary>TP instructions sent and neither completed nor aborted.</summary>
        internal static readonly List<TpxEventArgs> PendingTp = new List<TpxEventArgs>();

        /// <summary>Live Rapid, Task and Tpx views (added by their constructors, removed by Dispose).</summary>
        private static readonly List<object> RapidViews = new List<object>();

        static partial void AddRapidCommands()
        {
            Commands["task"] = RapidConsole.TaskCommand;
            Commands["exec"] = RapidConsole.ExecCommand;
            Commands["taskpanel"] = RapidConsole.TaskPanelCommand;
            Commands["builderror"] = RapidConsole.BuildErrorCommand;
            Commands["tp"] = RapidConsole.TpCommand;
        }

        static partial void ResetRapid()
        {
            lock (Sync)
            {
                RapidTasks.Clear();
                foreach (TpxEventArgs pending in PendingTp)
                {
                    pending.MarkAborted();
                }
                PendingTp.Clear();
            }
        }

        internal static void AddRapidView(object view)
        {
            lock (Sync)
            {
                RapidViews.Add(view);
            }
        }

        internal static void RemoveRapidView(object view)
        {
            lock (Sync)
            {
                RapidViews.Remove(view);
            }
        }

        /// <summary>The console lines of the RAPID side and their parsing.</summary>
        private static class RapidConsole
        {
            private static readonly string[] TpInstructions =
            {
                "TPWrite", "TPPrint", "TPErase", "TPShow", "TPAbort", "TPReadFK", "TPReadNum", "TPReadDnum", "IMessageBox",
                "INumEntry", "IDnumEntry", "INumTune", "IDnumTune", "IAlphaEntry", "IListView", "UIShow",
                "WaitDI", "WaitDO", "WaitAI", "WaitAO", "WaitGI", "WaitGO", "WaitUntil", "UIMsgWrite"
            };

            #region Console lines

            /// <summary>task NAME [motion] [Normal|Static|SemiStatic]</summary>
            internal static void TaskCommand(string rest)
            {
                string[] words = Words(rest);
                bool motion = words.Length > 1 && Same(words[1], "motion");
                int typeIndex = motion ? 2 : 1;
                if (words.Length < 1 || words.Length > typeIndex + 1)
                {
                    throw new FormatException("expected: task NAME [motion] [Normal|Static|SemiStatic]");
                }
                TaskType type = words.Length > typeIndex ? ParseName<TaskType>(words[typeIndex]) : TaskType.Normal;
                lock (Sync)
                {
                    RapidTaskState task = FindTask(words[0]);
                    if (task == null)
                    {
                        task = new RapidTaskState { Name = words[0] };
                        RapidTasks.Add(task);
                    }
                    task.Motion = motion;
                    task.Type = type;
                }
            }

            /// <summary>exec TASK Running|Stopped</summary>
            internal static void ExecCommand(string rest)
            {
                string[] words = Words(rest);
                if (words.Length != 2)
                {
                    throw new FormatException("expected: exec TASK Running|Stopped");
                }
                ExecutionState state = ParseName<ExecutionState>(words[1]);
                Rapid.Rapid.ExecutionStateArgs args;
                lock (Sync)
                {
                    GetTask(words[0]).State = state;
                    args = new Rapid.Rapid.ExecutionStateArgs(RapidTasks.ConvertAll(
                        t => new Rapid.Rapid.TaskExecutionState { Name = t.Name, State = t.State }).ToArray());
                }
                RaiseEach<Rapid.Rapid>(view => view.OnExecutionStateChange(args));
            }

            /// <summary>taskpanel TASK Activated|Deactivated</summary>
            internal static void TaskPanelCommand(string rest)
            {
                string[] words = Words(rest);
                if (words.Length != 2)
                {
                    throw new FormatException("expected: taskpanel TASK Activated|Deactivated");
                }
                TaskSelectionState state = ParseName<TaskSelectionState>(words[1]);
                lock (Sync)
                {
                    GetTask(words[0]).Panel = state;
                }
                Rapid.Rapid.TaskPanelEventArgs args = new Rapid.Rapid.TaskPanelEventArgs();
                RaiseEach<Rapid.Rapid>(view => view.OnTaskPanelChanged(args));
            }

            /// <summary>builderror TASK MODULE LINE TEXT: the task's last build failed with this error.</summary>
            internal static void BuildErrorCommand(string rest)
            {
                string[] words = rest.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length != 4)
                {
                    throw new FormatException("expected: builderror TASK MODULE LINE TEXT");
                }
                RapidTaskState task;
                Rapid.Task.BuildStatusArgs args;
                lock (Sync)
                {
                    task = GetTask(words[0]);
                    task.BuildErrors.Clear();
                    task.BuildErrors.Add(new RapidBuildErrorState
                    {
                        Module = words[1],
                        Line = int.Parse(words[2], CultureInfo.InvariantCulture),
                        Text = words[3].Trim(),
                        Time = DateTime.Now
                    });
                    args = new Rapid.Task.BuildStatusArgs(task.BuildErrors.Count);
                }
                RaiseEach<Rapid.Task>(view =>
                {
                    if (view.State == task)
                    {
                        view.OnBuildStatus(args);
                    }
                });
            }

            /// <summary>tp TASK INSTRUCTION ARGS (fields separated by '|'; TASK * only with TPAbort)</summary>
            internal static void TpCommand(string rest)
            {
                string[] words = rest.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 2)
                {
                    throw new FormatException("expected: tp TASK INSTRUCTION ARGS");
                }
                string instruction = TpInstructions.FirstOrDefault(name => Same(name, words[1]));
                if (instruction == null)
                {
                    throw new FormatException("unknown TP instruction " + words[1]);
                }
                string args = words.Length > 2 ? words[2] : string.Empty;
                TpxEventArgs e;
                lock (Sync)
                {
                    string task = words[0] == "*" && instruction == "TPAbort" ? string.Empty : GetTask(words[0]).Name;
                    e = instruction == "TPAbort" ? AbortTp(task, args) : CreateTp(instruction, task, args);
                    if (e.Pending)
                    {
                        PendingTp.Add(e);
                    }
                }
                RaiseEach<Tpx>(view => view.OnTpxEvent(e));
            }

            #endregion

            #region TP instructions

            /// <summary>Aborts the pending instructions of the task ("" = every task) and makes the TPAbort.</summary>
            private static TpxEventArgs AbortTp(string task, string args)
            {
                TpFields fields = new TpFields(args, "level");
                foreach (TpxEventArgs pending in PendingTp.Where(p => task.Length == 0 || p.TaskName == task).ToList())
                {
                    pending.MarkAborted();
                    PendingTp.Remove(pending);
                }
                TpxEventArgs e = new TpxEventArgs("TPAbort", task, fields.Level, false);
                e.Abort = true;
                return e;
            }

            private static TpxEventArgs CreateTp(string instruction, string task, string args)
            {
                TpFields f;
                switch (instruction)
                {
                    case "TPWrite":
                    case "TPPrint":
                    case "TPShow":
                        f = new TpFields(args, "level");
                        return new TpxEventArgs(instruction, task, f.Level, false) { Text = string.Join(" | ", f.Positional) };
                    case "TPErase":
                        f = new TpFields(args, "level");
                        return new TpxEventArgs(instruction, task, f.Level, false);
                    case "TPReadFK":
                        f = new TpFields(args, "level");
                        return new TpReadFKEventArgs(instruction, task, f.Level)
                        {
                            Text = f.Get(0),
                            FunctionKeys = f.Positional.Skip(1).ToArray()
                        };
                    case "IMessageBox":
                        f = new TpFields(args, "level", "icon", "buttons", "image");
                        return new TpReadFKEventArgs(instruction, task, f.Level) { UIData = Dialog(f, f.Get(1), true) };
                    case "TPReadNum":
                    case "TPReadDnum":
                        f = new TpFields(args, "level", "init", "min", "max", "int");
                        return SetLimits(new TpReadNumEventArgs(instruction, task, f.Level) { Text = f.Get(0) }, f);
                    case "INumEntry":
                    case "IDnumEntry":
                        f = new TpFields(args, "level", "init", "min", "max", "int", "icon");
                        return SetLimits(new TpReadNumEventArgs(instruction, task, f.Level) { UIData = Dialog(f, f.Get(1), false) }, f);
                    case "INumTune":
                    case "IDnumTune":
                        f = new TpFields(args, "level", "inc", "min", "max", "msg", "icon");
                        if (f.Get(1).Length == 0)
                        {
                            throw new FormatException("expected: " + instruction + " HEADER | INIT [| inc=N] ...");
                        }
                        TpReadTuneEventArgs tune = new TpReadTuneEventArgs(instruction, task, f.Level)
                        {
                            UIData = Dialog(f, f.Option("msg") ?? string.Empty, false),
                            InitValueEnabled = true,
                            InitValue = Number(f.Get(1)),
                            Increment = Number(f.Option("inc") ?? "1")
                        };
                        return SetLimits(tune, f);
                    case "IAlphaEntry":
                        f = new TpFields(args, "level", "init", "icon");
                        return new TpReadStrEventArgs(instruction, task, f.Level)
                        {
                            UIData = Dialog(f, f.Get(1), false),
                            InitString = f.Option("init") ?? string.Empty
                        };
                    case "IListView":
                        return CreateList(task, args);
                    case "UIShow":
                        f = new TpFields(args, "level", "init", "id", "noclose");
                        if (f.Get(0).Length == 0 || f.Get(1).Length == 0)
                        {
                            throw new FormatException("expected: UIShow ASSEMBLYPATH | TYPENAME");
                        }
                        string id = f.Option("id");
                        return new TpUIShowEventArgs(task, f.Level, f.Get(0), f.Get(1), id != null,
                            id == null ? 0 : int.Parse(id, CultureInfo.InvariantCulture), f.Option("init"))
                        {
                            NoCloseBtn = f.Flag("noclose")
                        };
                    case "UIMsgWrite":
                        f = new TpFields(args, "level", "icon", "image");
                        return CreateWait(instruction, task, f, string.Empty, f.Get(0), f.Get(1));
                    case "WaitUntil":
                        f = new TpFields(args, "level", "header", "msg", "icon", "image");
                        return CreateWait(instruction, task, f, CheckXml(f.Get(0)), f.Option("header"), f.Option("msg"));
                    default:
                        f = new TpFields(args, "level", "header", "msg", "icon", "image");
                        return CreateWait(instruction, task, f, SignalCondition(instruction, f.Get(0)), f.Option("header"), f.Option("msg"));
                }
            }

            /// <summary>IListView HEADER | ITEM;ITEM;.. [| buttons=..] [| default=N] [| images=A;B;..] [| icon=..]</summary>
            private static TpxEventArgs CreateList(string task, string args)
            {
                TpFields f = new TpFields(args, "level", "buttons", "default", "images", "icon");
                TpReadListEventArgs list = new TpReadListEventArgs("IListView", task, f.Level)
                {
                    UIData = Dialog(f, string.Empty, false),
                    DefaultIndex = int.Parse(f.Option("default") ?? "0", CultureInfo.InvariantCulture)
                };
                list.Texts.AddRange(SplitList(f.Get(1)));
                string[] images = SplitList(f.Option("images") ?? string.Empty);
                for (int i = 0; i < list.Texts.Count; i++)
                {
                    list.ImageNames.Add(i < images.Length ? images[i] : string.Empty);
                }
                return list;
            }

            /// <summary>A wait panel: condition XML, argument XML and the RAPID path "RAPID/TASK/&lt;WAIT&gt;/".</summary>
            private static TpxEventArgs CreateWait(string instruction, string task, TpFields f, string condition, string header, string lines)
            {
                StringBuilder xml = new StringBuilder("<args>");
                if (!string.IsNullOrEmpty(header))
                {
                    xml.Append("<header>").Append(SecurityElement.Escape(header)).Append("</header>");
                }
                if (!string.IsNullOrEmpty(lines))
                {
                    xml.Append("<msgarray>").Append(SecurityElement.Escape(string.Join("\n", SplitList(lines)))).Append("</msgarray>");
                }
                if (f.Option("image") != null)
                {
                    xml.Append("<image>").Append(SecurityElement.Escape(f.Option("image"))).Append("</image>");
                }
                if (f.Option("icon") != null)
                {
                    xml.Append("<icon>").Append(int.Parse(f.Option("icon"), CultureInfo.InvariantCulture)).Append("</icon>");
                }
                xml.Append("</args>");
                TpWaitxEventArgs wait = new TpWaitxEventArgs(instruction, task, f.Level)
                {
                    InputExpr = condition,
                    Path = "RAPID/" + task + "/<WAIT>/"
                };
                wait._inputArgs = xml.ToString();
                return wait;
            }

            /// <summary>"SIGNAL [OP] VALUE" -> &lt;expr op="OP" val="0"&gt;&lt;di&gt;SIGNAL&lt;/di&gt;&lt;num&gt;VALUE&lt;/num&gt;&lt;/expr&gt;</summary>
            private static string SignalCondition(string instruction, string condition)
            {
                string[] words = Words(condition);
                if (words.Length != 2 && words.Length != 3)
                {
                    throw new FormatException("expected: " + instruction + " SIGNAL [OP] VALUE");
                }
                string op = "eq";
                if (words.Length == 3)
                {
                    string[] symbols = { "<", "<=", ">", ">=", "<>", "=" };
                    string[] names = { "lt", "le", "gt", "ge", "ne", "eq" };
                    int index = Array.IndexOf(symbols, words[1]);
                    op = index >= 0 ? names[index] : names.FirstOrDefault(n => Same(n, words[1]));
                    if (op == null)
                    {
                        throw new FormatException("unknown operator " + words[1]);
                    }
                }
                string value = words[words.Length - 1];
                Number(value);
                string element = instruction.Substring(4).ToLowerInvariant();
                return string.Format("<expr op=\"{0}\" val=\"0\"><{1}>{2}</{1}><num>{3}</num></expr>",
                    op, element, SecurityElement.Escape(words[0]), SecurityElement.Escape(value));
            }

            private static string CheckXml(string xml)
            {
                try
                {
                    new XmlDocument().LoadXml(xml);
                }
                catch (XmlException ex)
                {
                    throw new FormatException("WaitUntil needs an XML condition: " + ex.Message);
                }
                return xml;
            }

            /// <summary>Dialog data: header = first field; icon=, image=, buttons=NAME|TEXT;TEXT|none.</summary>
            private static UIDialogData Dialog(TpFields f, string message, bool okByDefault)
            {
                UIDialogData data = new UIDialogData
                {
                    Header = f.Get(0),
                    Message = string.Join("\n", SplitList(message)),
                    ImageName = f.Option("image") ?? string.Empty
                };
                if (f.Option("icon") != null)
                {
                    data.Icon = ParseName<MessageBoxIcon>(f.Option("icon"));
                }
                string buttons = f.Option("buttons");
                if (buttons == null)
                {
                    data.ButtonsEnabled = okByDefault;
                    data.Buttons = MessageBoxButtons.OK;
                }
                else if (Enum.GetNames(typeof(MessageBoxButtons)).Any(name => Same(name, buttons)))
                {
                    data.ButtonsEnabled = true;
                    data.Buttons = ParseName<MessageBoxButtons>(buttons);
                }
                else if (!Same(buttons, "none"))
                {
                    data.ButtonTexts = SplitList(buttons);
                }
                return data;
            }

            private static TpReadNumEventArgs SetLimits(TpReadNumEventArgs num, TpFields f)
            {
                num.AsInteger = f.Flag("int");
                if (f.Option("init") != null)
                {
                    num.InitValueEnabled = true;
                    num.InitValue = Number(f.Option("init"));
                }
                if (f.Option("min") != null)
                {
                    num.MinValueEnabled = true;
                    num.MinValue = Number(f.Option("min"));
                }
                if (f.Option("max") != null)
                {
                    num.MaxValueEnabled = true;
                    num.MaxValue = Number(f.Option("max"));
                }
                return num;
            }

            /// <summary>
            /// The ARGS of a tp line split at '|': a field "KEY=VALUE" whose KEY the instruction knows, or a flag it
            /// knows, is an option; every other field is positional, in order.
            /// </summary>
            private sealed class TpFields
            {
                public readonly List<string> Positional = new List<string>();
                private readonly Dictionary<string, string> _options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                public TpFields(string args, params string[] keys)
                {
                    foreach (string raw in args.Trim().Length == 0 ? new string[0] : args.Split('|'))
                    {
                        string field = raw.Trim();
                        int equals = field.IndexOf('=');
                        string key = equals > 0 ? field.Substring(0, equals).Trim() : field;
                        if (keys.Any(k => Same(k, key)))
                        {
                            _options[key] = equals > 0 ? field.Substring(equals + 1).Trim() : string.Empty;
                        }
                        else
                        {
                            Positional.Add(field);
                        }
                    }
                    Level = Option("level") == null ? ExecutionLevel.Normal : ParseName<ExecutionLevel>(Option("level"));
                }

                public ExecutionLevel Level { get; }

                public string Get(int index)
                {
                    return index < Positional.Count ? Positional[index] : string.Empty;
                }

                public string Option(string key)
                {
                    string value;
                    return _options.TryGetValue(key, out value) ? value : null;
                }

                public bool Flag(string key)
                {
                    return _options.ContainsKey(key);
                }
            }

            #endregion

            #region Helpers

            private static RapidTaskState FindTask(string name)
            {
                return RapidTasks.Find(t => Same(t.Name, name));
            }

            private static RapidTaskState GetTask(string name)
            {
                RapidTaskState task = FindTask(name);
                if (task == null)
                {
                    throw new ArgumentException("no task " + name);
                }
                return task;
            }

            /// <summary>Calls every live view of type T, outside the lock; a failing handler is reported, not fatal.</summary>
            private static void RaiseEach<T>(Action<T> raise)
            {
                List<T> views;
                lock (Sync)
                {
                    views = RapidViews.OfType<T>().ToList();
                }
                foreach (T view in views)
                {
                    try
                    {
                        raise(view);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("controller: event handler failed: {0}: {1}", ex.GetType().Name, ex.Message);
                    }
                }
            }

            private static T ParseName<T>(string word) where T : struct
            {
                string name = Enum.GetNames(typeof(T)).FirstOrDefault(n => Same(n, word));
                if (name == null)
                {
                    throw new FormatException(string.Format("expected one of {0}, not {1}", string.Join("|", Enum.GetNames(typeof(T))), word));
                }
                return (T)Enum.Parse(typeof(T), name);
            }

            private static double Number(string text)
            {
                return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            private static string[] Words(string text)
            {
                return text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            }

            private static string[] SplitList(string text)
            {
                return text.Length == 0 ? new string[0] : text.Split(';').Select(s => s.Trim()).ToArray();
            }

            private static bool Same(string a, string b)
            {
                return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
            }

            #endregion
        }
    }
}
