// Stand-in for the robot controller's motion-domain types: the kinds of mechanical unit.
namespace DRAVEVIO.Robotics.Controllers.MotionDomain
{
    /// <summary>Kind of a mechanical unit (console line `unit NAME TYPE TASK`).</summary>
    public enum MechanicalUnitType
    {
        Robot,
        ExternalSingle,
        ExternalMulti
    }
}
