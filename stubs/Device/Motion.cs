// Stand-in for the robot controller's communication layer (Dcl.Motion): the mechanical units and the active unit
// (console lines `unit`, `activeunit` and `nonmotion`).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using VC = DRAVEVIO.Robotics.Dcl.VirtualController;

namespace DRAVEVIO.Robotics.Dcl.Motion
{
    public class Motion : IDisposable
    {
        internal static readonly List<Motion> Views = new List<Motion>();
        internal static readonly VC.HandlerList ActiveMechUnitChanged = new VC.HandlerList();

        public Motion()
        {
            lock (VC.Sync)
            {
                Views.Add(this);
            }
        }

        /// <summary>The name of the active unit; GeneralException 0xC004A804 when there is none.</summary>
        public string ActiveMechUnitName
        {
            get
            {
                string name = VC.ActiveUnit;
                if (name == null)
                {
                    throw new GeneralException("There is no active mechanical unit.", VC.ErrInvalidMechUnit);
                }
                return name;
            }
        }

        public MechUnitInfoCollection MechUnits
        {
            get
            {
                List<MechUnitInfo> units = new List<MechUnitInfo>();
                lock (VC.Sync)
                {
                    foreach (VC.UnitData unit in VC.Units)
                    {
                        units.Add(new MechUnitInfo(unit.Name, unit.Type));
                    }
                }
                return new MechUnitInfoCollection(units);
            }
        }

        public RobNonMotionExecutionMode RobNonMotionExecutionMode
        {
            get { return VC.NonMotion ? RobNonMotionExecutionMode.On : RobNonMotionExecutionMode.Off; }
        }

        /// <summary>Raised when a unit is activated or deactivated.</summary>
        public event ModeChangeHandler ModeChange;

        public static void AddActiveMechUnitChangedEventHandler(object owner, EventHandler handler)
        {
            ActiveMechUnitChanged.Add(owner, handler);
        }

        public static void RemoveActiveMechUnitChangedEventHandler(object owner, EventHandler handler)
        {
            ActiveMechUnitChanged.Remove(owner, handler);
        }

        public void Dispose()
        {
            lock (VC.Sync)
            {
                Views.Remove(this);
            }
        }

        internal static void RaiseModeChange()
        {
            VC.Broadcast(Views, view => VC.Raise(view.ModeChange, new MechUnitModeArgs()));
        }
    }

    /// <summary>A view on one mechanical unit; it reads the unit's current data.</summary>
    public class MechUnit : IDisposable
    {
        internal static readonly List<MechUnit> Views = new List<MechUnit>();

        public MechUnit(MechUnitInfo info)
        {
            MechUnitInfo = info;
            lock (VC.Sync)
            {
                Views.Add(this);
            }
        }

        public MechUnitInfo MechUnitInfo { get; }

        /// <summary>The RAPID task that controls the unit.</summary>
        public string Task
        {
            get { return Data().Task; }
        }

        public bool Activated
        {
            get { return Data().Activated; }
        }

        public bool IsCoordinated
        {
            get { return Data().Coordinated; }
        }

        public event MechUnitDataEventHandler MechUnitDataChanged;

        public void Dispose()
        {
            lock (VC.Sync)
            {
                Views.Remove(this);
            }
        }

        private VC.UnitData Data()
        {
            lock (VC.Sync)
            {
                VC.UnitData unit = VC.FindUnit(MechUnitInfo.Name);
                if (unit == null)
                {
                    throw new GeneralException("No mechanical unit " + MechUnitInfo.Name + ".", VC.ErrInvalidMechUnit);
                }
                return unit;
            }
        }

        internal static void RaiseMechUnitDataChanged(string name)
        {
            VC.Broadcast(Views, view =>
            {
                if (view.MechUnitInfo.Name == name)
                {
                    VC.Raise(view.MechUnitDataChanged, view, new MechUnitDataEventArgs());
                }
            });
        }
    }

    public class MechUnitInfo
    {
        internal MechUnitInfo(string name, MechanicalUnitType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        public MechanicalUnitType Type { get; }
    }

    public class MechUnitInfoCollection : ReadOnlyCollection<MechUnitInfo>
    {
        internal MechUnitInfoCollection(IList<MechUnitInfo> units)
            : base(units)
        {
        }
    }

    public delegate void MechUnitDataEventHandler(MechUnit sender, MechUnitDataEventArgs data);

    public class MechUnitDataEventArgs : EventArgs
    {
        internal MechUnitDataEventArgs()
        {
        }
    }

    public delegate void ModeChangeHandler(MechUnitModeArgs args);

    public class MechUnitModeArgs : EventArgs
    {
        internal MechUnitModeArgs()
        {
        }
    }

    public enum RobNonMotionExecutionMode
    {
        Off,
        On
    }
}
