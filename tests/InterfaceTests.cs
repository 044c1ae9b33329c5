/*
 * Drives the arena's UI through Player.Command, which clicks a named button or picks an index on a
 * named dropdown. The test then checks the shown text, the cameras and the outcome of restart and
 * exit. The restart tests keep the first Robot transform and compare it with the one found
 * afterwards, which must differ and sit back at (1.6, 0.05, 1.6). The exit test checks from
 * outside that nothing answers on port 12000 any more.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using Xunit;

public class InterfaceTests : ArenaTest
{
    [Fact]
    public void DropdownSampleAsksForAPickThenShowsBothValues()
    {
        var text = Part<TextMeshProUGUI>("Text");
        Player.Command("click Submit");
        Frames(1);
        Assert.Equal("Error: Please make a selection", text.text);

        Player.Command("pick PlaceholderDropdown 2");
        Player.Command("pick Dropdown 1");
        Player.Command("click Submit");
        Frames(1);
        Assert.Equal("Selected values:\n1 - 2", text.text);
    }

    [Fact]
    public void CameraSwitchTurnsOnTheNextCameraAndWraps()
    {
        Camera[] cameras = Enumerable.Range(1, 6).Select(i => Part<Camera>("Cam" + i)).ToArray();
        for (int click = 1; click <= 6; click++)
        {
            Player.Command("click SwitchCamera");
            Frames(1);
            // Click n must leave only index n % 6 on: clicks 1 to 5 reach Cam2 to Cam6, and click
            // 6 wraps back to Cam1.
            int on = click % 6;
            Assert.Equal(cameras.Select((c, i) => i == on).ToArray(), cameras.Select(c => c.enabled).ToArray());
        }
    }

    [Fact]
    public void RestartCommandLoadsTheSceneAgain()
    {
        Transform robot = Part<Transform>("Robot");
        robot.position = new Vector3(3f, 0.05f, 3f);
        // Barrier2 is set to 90 first, so the -90 read after the reload shows that the new scene's
        // barrier starts afresh.
        Assert.True(Until(() => Part<HingeJoint>("Barrier2").motor.targetVelocity == 90f, 15001, "{\"barrier\":1}"));
        Component[] listeners = { Part<UDPPacketCapture>("Robot"), Part<UDPPacketSender>("Robot"), Part<StickySphereController>("Robot"),
            Part<UDPLightController>("PaletteLights"), Part<UDPLightControllerMod>("Lamps"), Part<UdpBarrierListener>("Barrier2"),
            Part<UdpRestartListener>("RestartListener") };

        Assert.True(Until(() => Player.Find("Robot").transform != robot, 13000, "{\"restart\": 1}"));
        Assert.Equal(new Vector3(1.6f, 0.05f, 1.6f), Player.Find("Robot").transform.position);
        // The old scene's sockets are closed and its receive threads have ended.
        object[] held = listeners.SelectMany(l => l.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
            .Select(f => f.GetValue(l))).Where(h => h is UdpClient || h is Thread).ToArray();
        // Thirteen is the number of UdpClient and Thread fields found on the seven old components,
        // matched by field type rather than by name.
        Assert.Equal(13, held.Length);
        // A null Client socket is taken here to mean the client was closed.
        Assert.All(held.OfType<UdpClient>(), c => Assert.Null(c.Client));
        Assert.All(held.OfType<Thread>(), t => Assert.False(t.IsAlive));
        Frames(1);
        Assert.Equal(-90f, Part<HingeJoint>("Barrier2").motor.targetVelocity);
    }

    [Fact]
    public void RestartButtonLoadsBuildIndexZero()
    {
        Transform robot = Part<Transform>("Robot");
        robot.position = new Vector3(3f, 0.05f, 3f);
        Player.Command("click Restart");
        Frames(1);
        Assert.NotEqual(robot, Player.Find("Robot").transform);
        Assert.Equal(new Vector3(1.6f, 0.05f, 1.6f), Player.Find("Robot").transform.position);
    }

    [Fact]
    public void ExitButtonQuitsThePlayerAndClosesItsServers()
    {
        Player.Command("click Exit");
        Frames(1);
        Assert.False(Player.isRunning);
        var request = WebRequest.Create("http://127.0.0.1:12000/red");
        request.Timeout = 2000;
        // With the player quit, the request must fail with a WebException because nothing answers
        // on the port.
        Assert.Throws<WebException>(() => request.GetResponse().Dispose());
    }
}
