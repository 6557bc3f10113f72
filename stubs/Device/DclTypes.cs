// Stand-in for the robot controller's communication layer (Dcl): auto-mode conditions, mastership, safety mode and
// energy state values, and the I/O event-server message.
namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>A condition the controller applies when it changes to automatic mode.</summary>
    public class AutoCondition
    {
        internal AutoCondition(AutoConditionType type, AutoConditionConfiguration config)
        {
            Type = type;
            Config = config;
        }

        public AutoConditionType Type { get; }

        public AutoConditionConfiguration Config { get; }
    }

    public enum AutoConditionType
    {
        DisableTasks,
        BlockedSignals,
        RemoveIllegalTPPosition,
        OverrideSpeed,
        ApplyExecutionCycle,
        ApplyStartStatement,
        ApplyRapidSpyingInstr,
        ApplyProfiEnergOrder
    }

    public enum AutoConditionConfiguration
    {
        Enabled,
        Disabled
    }

    public enum MastershipStatus
    {
        None = 0,
        Granted,
        Unavailable
    }

    /// <summary>Resources a client can hold; every value indexes a five-slot array in the status bar.</summary>
    public enum MastershipResource
    {
        UAS = 0,
        Motion = 1
    }

    public enum SafetyModeStatus
    {
        None = 0,
        Service,
        Commissioning
    }

    public enum SystemEnergyState
    {
        Normal,
        Pausing,
        OnPauseMode,
        Resuming,
        ResumeTimedout
    }
}

namespace DRAVEVIO.Robotics.Dcl.Internal
{
    /// <summary>The message an I/O system subscription delivers (console line `iochange`).</summary>
    public class EventServerMsg
    {
        internal EventServerMsg()
        {
        }
    }
}
