// Stand-in for the robot controller's communication layer (Dcl): jogging, with its data-changed notice and jog
// errors (console lines `unit`, `activeunit` and `jogerror`).
using System;
using System.Collections.Generic;
using VC = DRAVEVIO.Robotics.Dcl.VirtualController;

namespace DRAVEVIO.Robotics.Dcl
{
    public class Jogging : IDisposable
    {
        internal static readonly List<Jogging> Views = new List<Jogging>();
        internal static readonly VC.HandlerList JogDataChanged = new VC.HandlerList();

        private Jogging()
        {
        }

        /// <summary>A jogging object for the active mechanical unit; GeneralException 0xC004A804 when there is none.</summary>
        public static Jogging CreateDclJogging()
        {
            lock (VC.Sync)
            {
                if (VC.ActiveUnit == null)
                {
                    throw new GeneralException("There is no active mechanical unit.", VC.ErrInvalidMechUnit);
                }
                Jogging jogging = new Jogging();
                Views.Add(jogging);
                return jogging;
            }
        }

        /// <summary>Raised with e = a JogErrorArgs.</summary>
        public event EventHandler JogError;

        public static void AddJogDataChangedEventHandler(object owner, EventHandler handler)
        {
            JogDataChanged.Add(owner, handler);
        }

        public static void RemoveJogDataChangedEventHandler(object owner, EventHandler handler)
        {
            JogDataChanged.Remove(owner, handler);
        }

        public void Dispose()
        {
            lock (VC.Sync)
            {
                Views.Remove(this);
            }
        }

        internal static void RaiseJogError(JogErrorState state)
        {
            VC.Broadcast(Views, view => VC.Raise(view.JogError, view, new JogErrorArgs(state)));
        }
    }

    /// <summary>A jog error; as an EventMessage it is an Error of the pendant domain, shown at once.</summary>
    public class JogErrorArgs : EventMessage
    {
        internal JogErrorArgs(JogErrorState state)
            : base(EventType.Error, EventLog.DomainType.Base, 0, DateTime.Now)
        {
            State = state;
            Id = string.Empty;
            Title = string.Empty;
            Description = string.Empty;
        }

        public JogErrorState State { get; }
    }

    public enum JogErrorState
    {
        NoError,
        InvalidData,
        InvalidToolMass,
        UnCalibrated,
        RobotHold,
        NotActive,
        InvalidOrientationAxis,
        InvalidWorkObjMec
    }
}
