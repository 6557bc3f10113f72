// Stand-in for the robot controller's communication layer (Dcl): the controller object. Every instance is a view on
// the one virtual controller; its events are raised for every live instance.
using System;
using System.Collections.Generic;
using System.IO;
using ExecutionCycle = DRAVEVIO.Robotics.Dcl.Rapid.ExecutionCycle;
using VC = DRAVEVIO.Robotics.Dcl.VirtualController;

namespace DRAVEVIO.Robotics.Dcl
{
    public class Controller : IDisposable
    {
        internal static readonly List<Controller> Views = new List<Controller>();

        public Controller()
        {
            lock (VC.Sync)
            {
                Views.Add(this);
            }
        }

        public void Dispose()
        {
            lock (VC.Sync)
            {
                Views.Remove(this);
            }
        }

        #region Nested types

        public enum StateType
        {
            Init = 0,
            MotOn = 1,
            MotOff = 2,
            MOTORSOFF = MotOff,
            GuardStop = 3,
            EmergencyStop = 4,
            Emergency = EmergencyStop,
            EmergencyReset = 5,
            SysFail = 6,
            Loading = 7,
            /// <summary>Never reported by the controller.</summary>
            Active = 8
        }

        public enum OperatingModeType
        {
            Init = 0,
            AutoChange = 1,
            MANR = AutoChange,
            ManFullChange = 2,
            ManualFullSpeedChange = ManFullChange,
            MANF = ManFullChange,
            Auto = 3,
            Automatic = Auto,
            ManReduced = 4,
            ManualReduced = ManReduced,
            Manual = ManReduced,
            ManFull = 5,
            ManualFullSpeed = ManFull,
            Undefined = 6,
            Loading = 7,
            Other = 8
        }

        /// <summary>A user grant; null stands for a missing grant.</summary>
        public class Grant
        {
            internal Grant()
            {
            }
        }

        public delegate void StateChangeHandler(object sender, StateTypeArgs e);
        public delegate void OperatingModeChangeHandler(object sender, OperatingModeTypeArgs e);
        public delegate void SpeedChangeHandler(object sender, SpeedTypeArgs e);
        public delegate void MastershipChangeHandler(object sender, MastershipArgs e);
        public delegate void SafetyModeChangeHandler(object sender, SafetyModeTypeArgs e);
        public delegate void EnergyStateChangeHandler(object sender, EnergyStateArgs e);
        public delegate void MastershipPrivilegesHandler(object sender, MastershipPrivilegesArgs e);

        public class StateTypeArgs : EventArgs
        {
            internal StateTypeArgs(StateType state)
            {
                State = state;
            }

            public StateType State { get; }
        }

        public class OperatingModeTypeArgs : EventArgs
        {
            /// <summary>The time of the change is not kept: nothing reads it.</summary>
            public OperatingModeTypeArgs(OperatingModeType mode, AutoCondition[] conditions, ExecutionCycle cycle, DateTime time)
            {
                OperatingMode = mode;
                AutoConditions = conditions;
                ExecutionCycle = cycle;
            }

            public OperatingModeType OperatingMode { get; }

            public AutoCondition[] AutoConditions { get; }

            public ExecutionCycle ExecutionCycle { get; }
        }

        public class SpeedTypeArgs : EventArgs
        {
            internal SpeedTypeArgs(int speedRatio)
            {
                SpeedRatio = speedRatio;
            }

            /// <summary>Speed ratio in percent.</summary>
            public int SpeedRatio { get; }
        }

        /// <summary>Receivers re-read the mode with GetSafetyModeStatus.</summary>
        public class SafetyModeTypeArgs : EventArgs
        {
            internal SafetyModeTypeArgs()
            {
            }
        }

        public class EnergyStateArgs : EventArgs
        {
            /// <summary>The time of the change is not kept: nothing reads it.</summary>
            public EnergyStateArgs(SystemEnergyState state, DateTime time)
            {
                State = state;
            }

            public SystemEnergyState State { get; }
        }

        public class MastershipArgs : EventArgs
        {
            internal MastershipArgs(MastershipResource resource, MastershipStatus status)
            {
                Resource = resource;
                MasterStatus = status;
            }

            public MastershipResource Resource { get; }

            public MastershipStatus MasterStatus { get; }
        }

        /// <summary>A remote client's request for write access (RequestType true) or its reclaim notice (false).</summary>
        public class MastershipPrivilegesArgs : EventArgs
        {
            internal MastershipPrivilegesArgs(bool requestType, int userId, string alias, string location, string appl)
            {
                RequestType = requestType;
                UserID = userId;
                UserAlias = alias;
                Location = location;
                Appl = appl;
            }

            public bool RequestType { get; }

            public int UserID { get; }

            public string UserAlias { get; }

            public string Location { get; }

            public string Appl { get; }

            /// <summary>The privileges asked for; the console's request line carries none, so this is 0.</summary>
            public int Privileges { get; }
        }

        #endregion

        #region Events

        public event StateChangeHandler StateChange;
        public event OperatingModeChangeHandler OperatingModeChange;
        public event SpeedChangeHandler SpeedRatioChange;
        public event MastershipChangeHandler MastershipChange;
        public event SafetyModeChangeHandler SafetyModeChange;
        public event MastershipPrivilegesHandler MasterShipOtherClient;
        public event EnergyStateChangeHandler EnergyStateChange;

        private static void RaiseAll(Func<Controller, Delegate> handlers, EventArgs args)
        {
            VC.Broadcast(Views, view => VC.Raise(handlers(view), view, args));
        }

        internal static void RaiseStateChange(StateType state)
        {
            RaiseAll(view => view.StateChange, new StateTypeArgs(state));
        }

        internal static void RaiseSpeedRatioChange(int speed)
        {
            RaiseAll(view => view.SpeedRatioChange, new SpeedTypeArgs(speed));
        }

        internal static void RaiseMastershipChange(MastershipResource resource, MastershipStatus status)
        {
            RaiseAll(view => view.MastershipChange, new MastershipArgs(resource, status));
        }

        internal static void RaiseSafetyModeChange()
        {
            RaiseAll(view => view.SafetyModeChange, new SafetyModeTypeArgs());
        }

        internal static void RaiseMasterShipOtherClient(MastershipPrivilegesArgs args)
        {
            RaiseAll(view => view.MasterShipOtherClient, args);
        }

        internal static void RaiseEnergyStateChange(SystemEnergyState state)
        {
            RaiseAll(view => view.EnergyStateChange, new EnergyStateArgs(state, DateTime.Now));
        }

        /// <summary>Sets the operating mode (with its auto conditions) and raises OperatingModeChange.</summary>
        internal static void ChangeMode(OperatingModeType mode, AutoCondition[] conditions, ExecutionCycle cycle)
        {
            lock (VC.Sync)
            {
                VC.Mode = mode;
                VC.Conditions = conditions;
                VC.Cycle = cycle;
            }
            RaiseAll(view => view.OperatingModeChange, new OperatingModeTypeArgs(mode, conditions, cycle, DateTime.Now));
        }

        #endregion

        #region Static members

        public static bool IsSoftSafety
        {
            get { return VC.SoftSafety; }
        }

        /// <summary>Answers an attribute request: 0 and the XML stored by `expr PATH XML`, or -1 and null.</summary>
        public static int CallCmdServer(string path, string attribute, object arg, out string value)
        {
            lock (VC.Sync)
            {
                if (attribute == "Value" && path != null && VC.Expressions.TryGetValue(path, out value))
                {
                    return 0;
                }
            }
            value = null;
            return -1;
        }

        #endregion

        #region Properties

        public StateType State
        {
            get { return VC.State; }
        }

        public OperatingModeType OperatingMode
        {
            get { return VC.Mode; }
        }

        public SystemEnergyState EnergyState
        {
            get { return VC.Energy; }
        }

        public string SystemName
        {
            get { return VC.SystemName; }
        }

        public string Name
        {
            get { return VC.ControllerName; }
        }

        public string Id
        {
            get { return VC.ControllerId; }
        }

        public DateTime Time
        {
            get { return DateTime.Now; }
        }

        public string VersionName
        {
            get { return VC.VersionName; }
        }

        #endregion

        #region Queries

        public bool IsOptionPresent(string option)
        {
            lock (VC.Sync)
            {
                return VC.Options.Contains(option);
            }
        }

        public void GetCurrentUser(out string user)
        {
            user = VC.User;
        }

        public bool GetUserGrant(string name, out Grant grant)
        {
            grant = CheckUASRights(name);
            return grant != null;
        }

        public Grant CheckUASRights(string name)
        {
            lock (VC.Sync)
            {
                return VC.Grants.Contains(name) ? new Grant() : null;
            }
        }

        /// <summary>Gives the controller's IP address; the MAC address and subnet mask are not known and stay as they are.</summary>
        public void GetIPSettings(ref string ip, ref string mac, ref string subnetMask)
        {
            ip = VC.IPAddress;
        }

        /// <summary>"INTERNAL" gives a folder for temporary files on this machine; other names leave the value as it is.</summary>
        public void GetEnvVariable(string name, ref string value)
        {
            if (name == "INTERNAL")
            {
                value = Path.Combine(Path.GetTempPath(), "ctrl-internal");
                Directory.CreateDirectory(value);
            }
        }

        public void GetRobotWareVersion(out string name, out string number, out string date, out string path)
        {
            name = VC.VersionName;
            number = VC.VersionName;
            date = string.Empty;
            path = VC.FileRoot;
        }

        /// <summary>Returns 1 (valid) and the safety mode.</summary>
        public int GetSafetyModeStatus(ref SafetyModeStatus mode)
        {
            mode = VC.Safety;
            return 1;
        }

        public void GetCurrentMaster(MastershipResource resource, ref MastershipStatus status, ref string alias,
            ref string location, ref string application, ref bool isMe)
        {
            lock (VC.Sync)
            {
                VC.MasterData master = VC.Master(resource);
                status = master.Status;
                alias = master.Alias;
                location = master.Location;
                application = master.Application;
                isMe = master.IsMe;
            }
        }

        public void GetOperatingMode(ref OperatingModeType mode, ref AutoCondition[] conditions, ref ExecutionCycle cycle)
        {
            lock (VC.Sync)
            {
                mode = VC.Mode;
                conditions = VC.Conditions;
                cycle = VC.Cycle;
            }
        }

        /// <summary>The pending remote request, or an args object with RequestType false when there is none.</summary>
        public MastershipPrivilegesArgs GetPendingRMMPRequest()
        {
            return VC.PendingRequest ?? new MastershipPrivilegesArgs(false, 0, string.Empty, string.Empty, string.Empty);
        }

        #endregion

        #region Requests

        public void AcknowledgeCollisionDetect()
        {
            VC.Report("AcknowledgeCollisionDetect");
        }

        /// <summary>Completes AutoChange to Auto; throws GeneralException 0xC0048407 when rejected.</summary>
        public void AcknowledgeAutoChange()
        {
            Acknowledge("AcknowledgeAutoChange", OperatingModeType.AutoChange, OperatingModeType.Auto);
        }

        /// <summary>Completes ManualFullSpeedChange to ManualFullSpeed; throws GeneralException 0xC0048407 when rejected.</summary>
        public void AcknowledgeManualFullSpeedChange()
        {
            Acknowledge("AcknowledgeManualFullSpeedChange", OperatingModeType.ManualFullSpeedChange, OperatingModeType.ManualFullSpeed);
        }

        private static void Acknowledge(string request, OperatingModeType change, OperatingModeType target)
        {
            VC.Report(request);
            int error;
            lock (VC.Sync)
            {
                error = VC.NextAcknowledgeError;
                VC.NextAcknowledgeError = 0;
                if (error == 0 && VC.Mode != change)
                {
                    throw new GeneralException("There is no operating mode change to acknowledge.", VC.ErrFailed);
                }
            }
            if (error == VC.ErrRejected)
            {
                throw new GeneralException("The operating mode change was rejected.", error);
            }
            if (error != 0)
            {
                throw new GeneralException("The operating mode change failed.", error);
            }
            ChangeMode(target, new AutoCondition[0], ExecutionCycle.Unknown);
        }

        public void SetOperationMode(OperatingModeType mode)
        {
            VC.Report("SetOperationMode " + ModeName(mode));
            ChangeMode(mode, new AutoCondition[0], ExecutionCycle.Unknown);
        }

        /// <summary>The pendant takes mastership of the resource.</summary>
        public void RequestMaster(MastershipResource resource)
        {
            VC.Report("RequestMaster " + resource);
            lock (VC.Sync)
            {
                VC.MasterData master = VC.Master(resource);
                master.Status = MastershipStatus.Granted;
                master.Alias = VC.User;
                master.Location = string.Empty;
                master.Application = string.Empty;
                master.IsMe = true;
            }
        }

        /// <summary>The pendant gives up mastership of the resource (if it holds it).</summary>
        public void ReleaseMaster(MastershipResource resource, bool forced)
        {
            VC.Report("ReleaseMaster " + resource + " " + forced);
            lock (VC.Sync)
            {
                if (VC.Master(resource).IsMe)
                {
                    VC.Masters[resource] = new VC.MasterData();
                }
            }
        }

        public void GrantManualModePrivileges(int userId, int privileges)
        {
            VC.Report("GrantManualModePrivileges " + userId + " " + privileges);
            EndRequest(userId);
        }

        public void DenyManualModePrivileges(int userId)
        {
            VC.Report("DenyManualModePrivileges " + userId);
            EndRequest(userId);
        }

        private static void EndRequest(int userId)
        {
            lock (VC.Sync)
            {
                if (VC.PendingRequest != null && VC.PendingRequest.UserID == userId)
                {
                    VC.PendingRequest = null;
                }
            }
        }

        /// <summary>One name per mode value (the enum's aliases make ToString ambiguous).</summary>
        private static string ModeName(OperatingModeType mode)
        {
            switch (mode)
            {
                case OperatingModeType.AutoChange:
                    return "AutoChange";
                case OperatingModeType.ManualFullSpeedChange:
                    return "ManualFullSpeedChange";
                case OperatingModeType.Auto:
                    return "Auto";
                case OperatingModeType.ManualReduced:
                    return "ManualReduced";
                case OperatingModeType.ManualFullSpeed:
                    return "ManualFullSpeed";
                default:
                    return mode.ToString();
            }
        }

        #endregion
    }
}
