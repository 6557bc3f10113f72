// Stand-in for the robot controller itself: the state of the virtual controller (system, users, mechanical units,
// event log, modes, mastership, energy, safety, I/O) and the console lines that change it. Each line raises the event
// the controller would raise, synchronously on the calling thread and outside the lock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.UI;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using ExecutionCycle = DRAVEVIO.Robotics.Dcl.Rapid.ExecutionCycle;
using OperatingModeType = DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType;
using StateType = DRAVEVIO.Robotics.Dcl.Controller.StateType;

namespace DRAVEVIO.Robotics.Dcl
{
    public static partial class VirtualController
    {
        #region Error codes

        /// <summary>A generic failure (E_FAIL): `fail next`, unknown signals, file copy errors.</summary>
        internal const int ErrFailed = unchecked((int)0x80004005);
        internal const int ErrRejected = unchecked((int)0xC0048407);
        internal const int ErrInvalidMechUnit = unchecked((int)0xC004A804);
        internal const int ErrFileExists = unchecked((int)0xC004A004);
        internal const int ErrReadOnlyFile = unchecked((int)0xC0040605);
        internal const int ErrNoDeleteAccess = unchecked((int)0xC0048415);

        #endregion

        #region State

        internal class UnitData
        {
            public string Name;
            public MechanicalUnitType Type;
            public string Task;
            public bool Activated;
            public bool Coordinated;
        }

        /// <summary>Who holds a mastership resource.</summary>
        internal class MasterData
        {
            public MastershipStatus Status = MastershipStatus.None;
            public string Alias = string.Empty;
            public string Location = string.Empty;
            public string Application = string.Empty;
            public bool IsMe;
        }

        internal const string VersionName = "6.0";
        internal const string ControllerId = "VC-0001";

        internal static string SystemName;
        internal static string ControllerName;
        internal static string IPAddress;
        internal static string User;
        internal static readonly List<string> Options = new List<string>();
        internal static readonly HashSet<string> Grants = new HashSet<string>();
        internal static readonly List<UnitData> Units = new List<UnitData>();
        internal static string ActiveUnit;
        internal static bool NonMotion;
        internal static readonly SortedDictionary<int, string> Domains = new SortedDictionary<int, string>();
        internal static readonly List<EventMessage> Events = new List<EventMessage>();
        internal static int NextSequenceNumber;
        internal static readonly SortedDictionary<string, int> Signals = new SortedDictionary<string, int>();
        internal static StateType State;
        internal static OperatingModeType Mode;
        internal static AutoCondition[] Conditions;
        internal static ExecutionCycle Cycle;
        internal static readonly Dictionary<MastershipResource, MasterData> Masters = new Dictionary<MastershipResource, MasterData>();
        internal static Controller.MastershipPrivilegesArgs PendingRequest;
        internal static SystemEnergyState Energy;
        internal static SafetyModeStatus Safety;
        internal static bool SoftSafety;
        /// <summary>The error the next acknowledgement throws (`reject next` / `fail next`); 0 = none.</summary>
        internal static int NextAcknowledgeError;
        internal static readonly Dictionary<string, string> Expressions = new Dictionary<string, string>();

        internal static UnitData FindUnit(string name)
        {
            return Units.Find(unit => unit.Name == name);
        }

        internal static MasterData Master(MastershipResource resource)
        {
            MasterData master;
            if (!Masters.TryGetValue(resource, out master))
            {
                master = new MasterData();
                Masters[resource] = master;
            }
            return master;
        }

        /// <summary>Back to an empty controller in Motors Off, Manual Reduced; every view and handler is dropped.</summary>
        static partial void ResetCore()
        {
            lock (Sync)
            {
                SystemName = string.Empty;
                ControllerName = string.Empty;
                IPAddress = string.Empty;
                User = "Default User";
                Options.Clear();
                Grants.Clear();
                Units.Clear();
                ActiveUnit = null;
                NonMotion = false;
                Domains.Clear();
                Events.Clear();
                NextSequenceNumber = 1;
                Signals.Clear();
                State = StateType.MotOff;
                Mode = OperatingModeType.ManualReduced;
                Conditions = new AutoCondition[0];
                Cycle = ExecutionCycle.Unknown;
                Masters.Clear();
                PendingRequest = null;
                Energy = SystemEnergyState.Normal;
                Safety = SafetyModeStatus.None;
                SoftSafety = false;
                NextAcknowledgeError = 0;
                Expressions.Clear();

                Controller.Views.Clear();
                EventLog.Views.Clear();
                Jogging.Views.Clear();
                Jogging.JogDataChanged.Clear();
                Motion.Motion.Views.Clear();
                Motion.Motion.ActiveMechUnitChanged.Clear();
                Motion.MechUnit.Views.Clear();
                IOSystem.IOSystem.Views.Clear();
            }
        }

        #endregion

        #region Event delivery

        /// <summary>Broadcasts raised on this thread while one is being delivered wait until it ends (as a queue would).</summary>
        [ThreadStatic]
        private static Queue<Action> _pendingBroadcasts;

        /// <summary>
        /// Raises an event on every live view (a copy of the list taken under the lock; the handlers run outside it). A
        /// change made by a handler is delivered after this one.
        /// </summary>
        internal static void Broadcast<T>(List<T> views, Action<T> raise)
        {
            Action broadcast = () =>
            {
                List<T> live;
                lock (Sync)
                {
                    live = new List<T>(views);
                }
                foreach (T view in live)
                {
                    raise(view);
                }
            };
            if (_pendingBroadcasts != null)
            {
                _pendingBroadcasts.Enqueue(broadcast);
                return;
            }
            _pendingBroadcasts = new Queue<Action>();
            _pendingBroadcasts.Enqueue(broadcast);
            try
            {
                while (_pendingBroadcasts.Count > 0)
                {
                    _pendingBroadcasts.Dequeue()();
                }
            }
            finally
            {
                _pendingBroadcasts = null;
            }
        }

        /// <summary>Calls every handler; a failing handler is reported on standard error and the others still run.</summary>
        internal static void Raise(Delegate handlers, params object[] args)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                try
                {
                    handler.DynamicInvoke(args);
                }
                catch (TargetInvocationException ex)
                {
                    Console.Error.WriteLine("controller: event handler {0}.{1} failed: {2}: {3}", handler.Method.DeclaringType.Name,
                        handler.Method.Name, ex.InnerException.GetType().Name, ex.InnerException.Message);
                }
            }
        }

        /// <summary>Event handlers registered together with their owner (the subscribing control).</summary>
        internal class HandlerList
        {
            private readonly List<KeyValuePair<object, EventHandler>> _handlers = new List<KeyValuePair<object, EventHandler>>();

            public void Add(object owner, EventHandler handler)
            {
                lock (Sync)
                {
                    _handlers.Add(new KeyValuePair<object, EventHandler>(owner, handler));
                }
            }

            public void Remove(object owner, EventHandler handler)
            {
                lock (Sync)
                {
                    _handlers.RemoveAll(pair => pair.Key == owner && pair.Value == handler);
                }
            }

            public void Clear()
            {
                _handlers.Clear();
            }

            public void Raise()
            {
                Broadcast(_handlers, pair => VirtualController.Raise(pair.Value, null, EventArgs.Empty));
            }
        }

        #endregion

        #region Console lines

        static partial void AddCoreCommands()
        {
            Commands["system"] = rest =>
            {
                string[] words = Words(rest, 3, 3);
                lock (Sync)
                {
                    SystemName = words[0];
                    ControllerName = words[1] == "-" ? string.Empty : words[1];
                    IPAddress = words[2];
                }
            };
            Commands["option"] = rest =>
            {
                string name = Words(rest, 1, 1)[0];
                lock (Sync)
                {
                    if (!Options.Contains(name))
                    {
                        Options.Add(name);
                    }
                }
            };
            Commands["user"] = rest => User = Words(rest, 1, 1)[0];
            Commands["grant"] = rest => Locked(() => Grants.Add(Words(rest, 1, 1)[0]));
            Commands["revoke"] = rest => Locked(() => Grants.Remove(Words(rest, 1, 1)[0]));
            Commands["unit"] = UnitLine;
            Commands["activeunit"] = rest =>
            {
                string name = Words(rest, 1, 1)[0];
                lock (Sync)
                {
                    if (FindUnit(name) == null)
                    {
                        throw new ArgumentException("no mechanical unit " + name);
                    }
                    ActiveUnit = name;
                }
                Motion.Motion.ActiveMechUnitChanged.Raise();
                Jogging.JogDataChanged.Raise();
            };
            Commands["nonmotion"] = rest => NonMotion = OnOff(rest);
            Commands["domain"] = rest =>
            {
                string[] words = Words(rest, 2, 2);
                int number = DomainNumber(words[0]);
                lock (Sync)
                {
                    Domains[number] = words[1];
                }
            };
            Commands["event"] = EventLine;
            Commands["jogerror"] = rest => Jogging.RaiseJogError(Parse<JogErrorState>(rest));
            Commands["signal"] = rest =>
            {
                string[] words = Words(rest, 2, 2);
                int value = int.Parse(words[1], CultureInfo.InvariantCulture);
                lock (Sync)
                {
                    Signals[words[0]] = value;
                }
            };
            Commands["iochange"] = rest => IOSystem.IOSystem.RaiseIOSystemChange();
            Commands["state"] = rest =>
            {
                StateType state = ParseState(rest);
                State = state;
                Controller.RaiseStateChange(state);
            };
            Commands["mode"] = ModeLine;
            Commands["speed"] = rest =>
            {
                int speed = int.Parse(rest, CultureInfo.InvariantCulture);
                if (speed < 0 || speed > 100)
                {
                    throw new ArgumentException("speed must be 0..100");
                }
                Controller.RaiseSpeedRatioChange(speed);
            };
            Commands["mastership"] = MastershipLine;
            Commands["request"] = rest =>
            {
                string[] words = Words(rest, 4, 4);
                Controller.MastershipPrivilegesArgs request = new Controller.MastershipPrivilegesArgs(
                    true, int.Parse(words[0], CultureInfo.InvariantCulture), words[1], words[2], words[3]);
                PendingRequest = request;
                Controller.RaiseMasterShipOtherClient(request);
            };
            Commands["reclaim"] = rest =>
            {
                int userId = int.Parse(Words(rest, 1, 1)[0], CultureInfo.InvariantCulture);
                Controller.MastershipPrivilegesArgs request;
                lock (Sync)
                {
                    request = PendingRequest != null && PendingRequest.UserID == userId ? PendingRequest : null;
                    if (request != null)
                    {
                        PendingRequest = null;
                    }
                }
                Controller.RaiseMasterShipOtherClient(request == null
                    ? new Controller.MastershipPrivilegesArgs(false, userId, string.Empty, string.Empty, string.Empty)
                    : new Controller.MastershipPrivilegesArgs(false, userId, request.UserAlias, request.Location, request.Appl));
            };
            Commands["energy"] = rest =>
            {
                SystemEnergyState energy = Parse<SystemEnergyState>(rest);
                Energy = energy;
                Controller.RaiseEnergyStateChange(energy);
            };
            Commands["safety"] = rest =>
            {
                Safety = Parse<SafetyModeStatus>(rest);
                Controller.RaiseSafetyModeChange();
            };
            Commands["softsafety"] = rest => SoftSafety = OnOff(rest);
            Commands["reject"] = rest => NextAcknowledge(rest, ErrRejected);
            Commands["fail"] = rest => NextAcknowledge(rest, ErrFailed);
            Commands["fplog"] = rest =>
            {
                string[] parts = Parts(rest);
                FPLog.Add(parts[0], parts.Length > 1 ? parts[1] : null);
            };
            Commands["reflect"] = rest =>
            {
                string[] words = Words(rest, 2, 2);
                TafReflector.SendTafReflectorMessage(new TafReflectionMessage(words[0], words[1]));
            };
            // The pendant's stored setting, as its settings application writes it (not the controller's state).
            Commands["setting"] = rest =>
            {
                string[] words = Words(rest, 3, 3);
                TpsFPSystemSettings settings = new TpsFPSystemSettings(string.Empty);
                settings.SetProperty(words[0], words[1], words[2]);
                settings.StoreSettings();
            };
            Commands["expr"] = rest =>
            {
                string[] words = Words(rest, 2, 2);
                lock (Sync)
                {
                    Expressions[words[0]] = words[1];
                }
            };
            ResetCore();
        }

        /// <summary>`unit NAME TYPE TASK [activated] [coordinated]`: adds a unit, or updates it and tells its views.</summary>
        private static void UnitLine(string rest)
        {
            string[] words = Words(rest, 3, int.MaxValue);
            MechanicalUnitType type = Parse<MechanicalUnitType>(words[1]);
            bool activated = false;
            bool coordinated = false;
            for (int i = 3; i < words.Length; i++)
            {
                switch (words[i].ToLowerInvariant())
                {
                    case "activated":
                        activated = true;
                        break;
                    case "coordinated":
                        coordinated = true;
                        break;
                    default:
                        throw new FormatException("unknown unit flag " + words[i]);
                }
            }
            bool updated;
            bool activationChanged;
            lock (Sync)
            {
                UnitData unit = FindUnit(words[0]);
                updated = unit != null;
                if (unit == null)
                {
                    unit = new UnitData { Name = words[0] };
                    Units.Add(unit);
                }
                activationChanged = updated && unit.Activated != activated;
                unit.Type = type;
                unit.Task = words[2];
                unit.Activated = activated;
                unit.Coordinated = coordinated;
            }
            if (updated)
            {
                if (activationChanged)
                {
                    Motion.Motion.RaiseModeChange();
                }
                Motion.MechUnit.RaiseMechUnitDataChanged(words[0]);
                Jogging.JogDataChanged.Raise();
            }
        }

        /// <summary>`event DOMAIN TYPE ID TITLE | DESCRIPTION [| CONSEQUENCES [| CAUSES [| ACTIONS [| ARG1;ARG2...]]]]`.</summary>
        private static void EventLine(string rest)
        {
            string[] words = Words(rest, 4, 4);
            int domain = DomainNumber(words[0]);
            EventType type = Parse<EventType>(words[1]);
            string[] parts = Parts(words[3]);
            EventMessage message;
            lock (Sync)
            {
                message = new EventMessage(type, (EventLog.DomainType)domain, NextSequenceNumber++, DateTime.Now);
                message.Id = words[2];
                message.Title = parts[0];
                message.Description = parts.Length > 1 ? parts[1] : string.Empty;
                message.Consequences = parts.Length > 2 ? parts[2] : null;
                message.Causes = parts.Length > 3 ? parts[3] : null;
                message.Actions = parts.Length > 4 ? parts[4] : null;
                if (parts.Length > 5)
                {
                    message.Arguments = Array.ConvertAll(parts[5].Split(';'), argument => argument.Trim());
                }
                Events.Add(message);
            }
            EventLog.RaiseNewMsg(message);
        }

        /// <summary>`mode M [CONDITION=Enabled|Disabled ...] [cycle=Once|Forever]`.</summary>
        private static void ModeLine(string rest)
        {
            string[] words = Words(rest, 1, int.MaxValue);
            OperatingModeType mode = Parse<OperatingModeType>(words[0]);
            List<AutoCondition> conditions = new List<AutoCondition>();
            ExecutionCycle cycle = ExecutionCycle.Unknown;
            for (int i = 1; i < words.Length; i++)
            {
                string[] pair = words[i].Split('=');
                if (pair.Length != 2)
                {
                    throw new FormatException("expected NAME=VALUE: " + words[i]);
                }
                if (pair[0].Equals("cycle", StringComparison.OrdinalIgnoreCase))
                {
                    cycle = Parse<ExecutionCycle>(pair[1]);
                }
                else
                {
                    conditions.Add(new AutoCondition(Parse<AutoConditionType>(pair[0]), Parse<AutoConditionConfiguration>(pair[1])));
                }
            }
            Controller.ChangeMode(mode, conditions.ToArray(), cycle);
        }

        /// <summary>`mastership RESOURCE STATUS [ALIAS LOCATION APPLICATION]`: a remote client's mastership changes.</summary>
        private static void MastershipLine(string rest)
        {
            string[] words = Words(rest, 2, 5);
            if (words.Length != 2 && words.Length != 5)
            {
                throw new FormatException("expected RESOURCE STATUS [ALIAS LOCATION APPLICATION]");
            }
            MastershipResource resource = Parse<MastershipResource>(words[0]);
            MastershipStatus status = Parse<MastershipStatus>(words[1]);
            lock (Sync)
            {
                MasterData master = new MasterData();
                master.Status = status;
                if (words.Length == 5)
                {
                    master.Alias = words[2];
                    master.Location = words[3];
                    master.Application = words[4];
                }
                Masters[resource] = master;
            }
            Controller.RaiseMastershipChange(resource, status);
        }

        private static void NextAcknowledge(string rest, int error)
        {
            if (!rest.Trim().Equals("next", StringComparison.OrdinalIgnoreCase))
            {
                throw new FormatException("expected 'next'");
            }
            NextAcknowledgeError = error;
        }

        #endregion

        #region Parsing

        /// <summary>
        /// Splits a line into at least <paramref name="min"/> and at most <paramref name="max"/> words; the last word
        /// takes the rest of the line.
        /// </summary>
        private static string[] Words(string rest, int min, int max)
        {
            string[] words = rest.Split(new[] { ' ', '\t' }, max, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < min)
            {
                throw new FormatException("expected " + min + " words");
            }
            words[words.Length - 1] = words[words.Length - 1].Trim();
            return words;
        }

        /// <summary>Text parts separated by '|', trimmed; the first one must not be empty.</summary>
        private static string[] Parts(string text)
        {
            string[] parts = Array.ConvertAll(text.Split('|'), part => part.Trim());
            if (parts[0].Length == 0)
            {
                throw new FormatException("expected a title");
            }
            return parts;
        }

        /// <summary>An enum value by its name (any case); ArgumentException for an unknown name.</summary>
        private static T Parse<T>(string word)
        {
            return (T)Enum.Parse(typeof(T), word.Trim(), true);
        }

        private static StateType ParseState(string word)
        {
            switch (word.Trim().ToLowerInvariant())
            {
                case "motorson":
                    return StateType.MotOn;
                case "motorsoff":
                    return StateType.MotOff;
            }
            StateType state = Parse<StateType>(word);
            if (state == StateType.Active)
            {
                throw new ArgumentException("the controller never reports Active");
            }
            return state;
        }

        private static int DomainNumber(string word)
        {
            int number = int.Parse(word, CultureInfo.InvariantCulture);
            if (number < 0)
            {
                throw new ArgumentException("a domain number is 0 or more");
            }
            return number;
        }

        private static bool OnOff(string word)
        {
            switch (word.Trim().ToLowerInvariant())
            {
                case "on":
                    return true;
                case "off":
                    return false;
                default:
                    throw new FormatException("expected on or off");
            }
        }

        private static void Locked(Action change)
        {
            lock (Sync)
            {
                change();
            }
        }

        #endregion
    }
}
