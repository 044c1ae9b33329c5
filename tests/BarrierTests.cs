using UnityEngine;
using Xunit;

public class BarrierTests : SceneTest
{
    [Fact]
    public void BarrierCommandSetsTheMotorDirection()
    {
        HingeJoint joint = null;
        Player.Begin(("Barrier", () =>
        {
            var barrier = new GameObject("Barrier");
            joint = barrier.AddComponent<HingeJoint>();
            barrier.AddComponent<BarrierMoverJSON>();
        }));

        Assert.True(Until(() => joint.motor.targetVelocity == 90f, 15000, "{\"barrier\":1}"));
        Assert.True(Until(() => joint.motor.targetVelocity == -90f, 15000, "{\"barrier\":0}"));
    }
}
