/*
 * Declares three int-backed enumerations: status bar states, operating mode transitions and state
 * message kinds.
 */
using DRAVEVIO.Robotics;





namespace DRAVEVIO.Robotics.Tps.Controls
{
    public enum StatusBarStates: int
    {
         StatusInfo=0,
          Message=1,
          Error=2,
          /// <summary>
          /// Unnumbered members continue from Error=2, so Warning is 3 and CommissioningModeInfo is
          /// 12.
          /// </summary>
          Warning,
          OpModeChangeManualToAuto,
          OpModeChangeManualToFullSpeed,
          OpModeChangeFullSpeedToAuto,
          OpModeChangeAutoToFullSpeed,
          CloseOpModeDialog,
          TpReadXInputRequired,
          RemoteAccessInfo,
          ServiceModeInfo,
          CommissioningModeInfo
    };

    /// <summary>
    /// Values run 0 to 3; the same four transitions sit in StatusBarStates at 4 to 7, four higher.
    /// </summary>
    public enum OpModeTransition : int
    {
        ManualToAuto,
        ManualToFullSpeed,
        FullSpeedToAuto,
        AutoToFullSpeed,
    }

    /// <summary>
    /// Implicit values run from Acknowledge=0 to SysFail=3.
    /// </summary>
    public enum TpsStateMessageTypes : int
    {
        Acknowledge,
        Error,
        StartUpFinshed,
        SysFail,
    };


}
