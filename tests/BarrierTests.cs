/*
 * Sends barrier commands over UDP and checks that {"barrier":1} sets a hinge motor's target
 * velocity to 90 and {"barrier":0} sets it to -90. Port 15001 moves only Barrier2, and Barrier
 * stays at -90.
 */
using UnityEngine;
using Xunit;

public class BarrierTests : ArenaTest
{
    [Fact]
    public void BarrierCommandSetsTheMotorDirection()
    {
        var joint = Part<HingeJoint>("Barrier");

        Assert.True(Until(() => joint.motor.targetVelocity == 90f, 15000, "{\"barrier\":1}"));
        Assert.True(Until(() => joint.motor.targetVelocity == -90f, 15000, "{\"barrier\":0}"));
    }

    [Fact]
    public void SecondBarrierListensOnItsOwnPortAndJoint()
    {
        Assert.True(Until(() => Part<HingeJoint>("Barrier2").motor.targetVelocity == 90f, 15001, "{\"barrier\":1}"));
        Assert.Equal(-90f, Part<HingeJoint>("Barrier").motor.targetVelocity);
    }
}
