using Xunit;

namespace Tests
{
    public class StatusStripTests
    {
        internal static readonly string[] Cell =
        {
            "system CellA CTRL-01 127.0.0.1", "task T_ROB1 motion", "task T_PLC",
            "unit ROB_1 Robot T_ROB1 activated", "unit TRACK_1 ExternalSingle T_ROB1 activated", "activeunit ROB_1",
            "state MotorsOn", "mode Manual",
        };

        [Fact]
        public void StripReadsStateModeExecutionAndIdentityAndFollowsChanges()
        {
            Pendant.Run(p =>
            {
                Assert.Equal("Motors on", p.Strip.ControllerState);
                Assert.Equal("Manual", p.Strip.OperationalMode);
                Assert.Equal("Stopped (2 of 2)", p.Strip.ExecutionMode);
                Assert.Equal("CellA (CTRL-01)", Pendant.Field<string>(p.Strip, "_strRCIdentity"));
                Assert.Equal(2, Pendant.Field<System.Collections.Hashtable>(p.Bar, "_mechUnitsStatusTable").Count);

                p.Do("state MotorsOff", "mode Auto");
                Assert.Equal("Motors off", p.Strip.ControllerState);
                Assert.Equal("Auto", p.Strip.OperationalMode);
            }, Cell);
        }
    }
}
