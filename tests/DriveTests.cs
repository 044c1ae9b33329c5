/*
 * Exercises the robot's UDP link: speed commands sent to port 8000 move and turn the Robot
 * transform, and its pose goes out as JSON to ports 9000 and 9001. Each test gets the arena as the
 * base class builds it and advances it in 0.02 s frames, so distances are checked per frame.
 * Positions can be read straight after Frames returns. The last two tests set the robot onto
 * Target by hand to see what DestroyOnCollision removes.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class DriveTests : ArenaTest
{
    private readonly Transform robot;

    public DriveTests()
    {
        robot = Part<Transform>("Robot");
    }

    [Fact]
    public void RobotDrivesAndTurnsFromSpeedCommands()
    {
        // With speed_x 0.5 the robot leaves its start at x 1.6 and passes 1.7, while speed_r 0.5
        // turns its yaw past 180; Until resends the packet every 25 frames.
        Assert.True(Until(() => robot.position.x > 1.7f && robot.eulerAngles.y > 180f, 8000,
            "{\"speed_x\": 0.5, \"speed_y\": 0, \"speed_r\": 0.5}"));
        // The turn must leave the x Euler angle reading 270, to two decimals.
        Assert.Equal(270f, robot.eulerAngles.x, 2);
    }

    [Fact]
    public void EachAxisIsEasedTowardItsCommand()
    {
        var capture = Part<UDPPacketCapture>("Robot");
        Send(8000, "{\"speed_x\": 0.5}");
        // Wait runs no frames, so the robot has not yet moved when the receive thread has stored
        // the speed.
        Assert.True(Wait(() => capture.SpeedX == 0.5f));

        // The first 0.02 s step: Kp * 0.5 * dt + Kd * 0.5 gives 0.224 of the 0.5 commanded.
        float x = robot.position.x;
        Frames(1);
        Assert.Equal(0.224f * 0.02f, robot.position.x - x, 4);

        // After 250 more frames (5 s) the easing has settled, so one frame moves exactly 0.5 *
        // 0.02 = 0.01, and z stays at its start of 1.6 because no speed_y was sent.
        Frames(250);
        x = robot.position.x;
        Frames(1);
        Assert.Equal(0.5f * 0.02f, robot.position.x - x, 4);
        Assert.Equal(1.6f, robot.position.z, 3);
    }

    [Fact]
    public void MalformedJsonIsLoggedAndTheSpeedsKeepTheirValues()
    {
        var capture = Part<UDPPacketCapture>("Robot");
        Send(8000, "{\"speed_x\": 0.5}");
        Assert.True(Wait(() => capture.SpeedX == 0.5f));

        Send(8000, "speed_x = 0");
        Assert.True(Wait(() => Log.Contains("Error: Error processing packet")));
        Assert.Equal(0.5f, capture.SpeedX);
    }

    [Fact]
    public void PoseIsReportedToBothPortsEveryOtherPhysicsStep()
    {
        using (var report = new UdpClient(new IPEndPoint(IPAddress.Loopback, 9000)))
        using (var copy = new UdpClient(new IPEndPoint(IPAddress.Loopback, 9001)))
        {
            report.Client.ReceiveTimeout = 1000;
            copy.Client.ReceiveTimeout = 1000;
            robot.rotation = Quaternion.Euler(270f, 180f, 0f);
            Frames(50);
            var sender = new IPEndPoint(IPAddress.Any, 0);
            int count = 0;
            while (report.Available > 0)
            {
                JObject pose = JObject.Parse(Encoding.UTF8.GetString(report.Receive(ref sender)));
                Assert.Equal(1.8f, (float)pose["position_x"], 4);
                Assert.Equal(1.8f, (float)pose["position_y"], 4);
                // -180 - 90 wraps to 90.
                Assert.Equal(90f, (float)pose["rotation"], 3);
                Assert.Equal(1f, (float)pose["position_quality"]);
                Assert.Equal(pose.ToString(), JObject.Parse(Encoding.UTF8.GetString(copy.Receive(ref sender))).ToString());
                count++;
            }
            // Fifty frames with a report every other physics step give 25 packets on each port.
            Assert.Equal(25, count);
        }
    }

    [Fact]
    public void ContactDestroysTheNamedComponentThenOnlyWarns()
    {
        Transform target = Part<Transform>("Target");
        robot.position = target.position;
        Frames(1);
        Assert.Null(target.GetComponent<MeshRenderer>());
        Assert.NotNull(Player.Find("Target"));
        Assert.Contains("Destroyed MeshRenderer component", Log);

        // Moving back to the start pose ends the contact, so the next move onto Target counts as a
        // new one.
        robot.position = new Vector3(1.6f, 0.05f, 1.6f);
        Frames(1);
        robot.position = target.position;
        Frames(1);
        Assert.Contains("Warning: Component MeshRenderer not found on Target", Log);
    }

    [Fact]
    public void TriggerContactDestroysTheWholeObject()
    {
        Part<DestroyOnCollision>("Target").destroyWholeObject = true;
        Part<SphereCollider>("Target").isTrigger = true;
        robot.position = Part<Transform>("Target").position;
        Frames(1);
        Assert.Null(Player.Find("Target"));
    }
}
