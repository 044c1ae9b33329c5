/*
 * Checks the arena's lights from outside. An HTTP server on TCP port 12000 takes a colour path for
 * the seven HttpLight lights. UDP port 12000 sets a palette colour for the eight PaletteLight
 * lights, and UDP port 12005 sets modes for the four Lamp lights and BarrelLight. Timed effects
 * such as glitches, flicker and blinking are checked with Watch, which runs 0.02 s frames and
 * records only the moments when the watched state string changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class LightTests : ArenaTest
{
    /// <summary>
    /// Returns the status and body for error answers too, by taking the response from the
    /// WebException that GetResponse throws for them. A POST is sent with ContentLength 0, that is,
    /// with an empty body.
    /// </summary>
    private static (int status, string body) Http(string method, string path)
    {
        var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:12000" + path);
        request.Method = method;
        request.Timeout = 5000;
        if (method == "POST")
        {
            request.ContentLength = 0;
        }
        HttpWebResponse response;
        try
        {
            response = (HttpWebResponse)request.GetResponse();
        }
        catch (WebException e) when (e.Response != null)
        {
            response = (HttpWebResponse)e.Response;
        }
        using (response)
        using (var reader = new StreamReader(response.GetResponseStream()))
        {
            return ((int)response.StatusCode, reader.ReadToEnd());
        }
    }

    private static IEnumerable<Light> Lights(string prefix, int count)
    {
        return Enumerable.Range(0, count).Select(i => Part<Light>(prefix + i));
    }

    /// <summary>Runs frames for the seconds given and notes each change of the state.</summary>
    private static List<(float time, string state)> Watch(Func<string> state, float seconds)
    {
        var changes = new List<(float, string)>();
        // The loop runs on Time.time, the frame clock, so 8 seconds means 400 frames of 0.02 s,
        // however long they take in real time.
        for (float end = Time.time + seconds; Time.time < end;)
        {
            Frames(1);
            // The first entry holds the state after the first frame, and each later entry differs
            // from the one before it.
            if (changes.Count == 0 || changes[changes.Count - 1].Item2 != state())
            {
                changes.Add((Time.time, state()));
            }
        }
        return changes;
    }

    [Fact]
    public void HttpGetRecoloursAllSevenLights()
    {
        Assert.All(Lights("HttpLight", 7), l => Assert.True(l.color.Equals(Color.blue) && l.enabled));

        Assert.Equal((200, "{\"status\": \"OK\"}"), Http("GET", "/red"));
        Assert.True(Until(() => Lights("HttpLight", 7).All(l => l.color.Equals(Color.red))));

        Http("GET", "/white");
        Assert.True(Until(() => Lights("HttpLight", 7).All(l => l.color.Equals(Color.white))));
        Http("GET", "/anything");
        Assert.True(Until(() => Lights("HttpLight", 7).All(l => l.color.Equals(Color.green))));
    }

    [Fact]
    public void HttpServerOutlivesAClientThatHangsUpBeforeItsAnswer()
    {
        using (var client = new TcpClient("127.0.0.1", 12000))
        {
            // The server stops at its first log line, the request read, until the log is free.
            lock (logWriter)
            {
                byte[] request = Encoding.ASCII.GetBytes("GET /red HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                client.GetStream().Write(request, 0, request.Length);
                // The 200 ms pause lets the server read the request and block on the held log
                // before the connection is reset.
                Thread.Sleep(200);
                // Closing with no linger resets the connection.
                client.LingerState = new LingerOption(true, 0);
                client.Close();
                Thread.Sleep(100);
            }
        }
        Assert.Equal((200, "{\"status\": \"OK\"}"), Http("GET", "/white"));
    }

    [Fact]
    public void HttpOtherMethodsGetNotFound()
    {
        Assert.Equal((404, "{\"status\": \"ERROR\", \"message\": \"Endpoint not found\"}"), Http("POST", "/red"));
        // Five frames give a 404 request the chance to show any effect, and HttpLight0 must still
        // be blue.
        Frames(5);
        Assert.True(Part<Light>("HttpLight0").color.Equals(Color.blue));
    }

    [Fact]
    public void PaletteCommandColoursEveryLight()
    {
        Assert.True(Until(() => Lights("PaletteLight", 8).All(l => l.color.Equals(Color.red)), 12000, "{\"c\": 1}"));

        // Out of the palette: the lights keep their colour.
        Send(12000, "{\"c\": 6}");
        Assert.True(Until(() => Log.Contains("c=6")));
        Assert.All(Lights("PaletteLight", 8), l => Assert.True(l.color.Equals(Color.red)));
    }

    [Fact]
    public void PaletteGlitchAlternatesWithVioletAtRandomIntervals()
    {
        Light light = Part<Light>("PaletteLight0");
        Assert.True(Until(() => light.color.Equals(Color.green), 12000, "{\"c\": 2, \"glitch\": true}"));

        List<(float time, string state)> changes = Watch(() => light.color + " " + light.enabled, 8f);
        Assert.True(changes.Count >= 3);
        for (int i = 0; i < changes.Count; i++)
        {
            Assert.Equal((i % 2 == 0 ? Color.green : Color.violet) + " True", changes[i].state);
            if (i > 0)
            {
                // Each switch between green and violet must come 0.3 to 3.05 s after the previous
                // one; the first entry has nothing before it to compare with.
                Assert.InRange(changes[i].time - changes[i - 1].time, 0.3f, 3.05f);
            }
        }
    }

    [Fact]
    public void LampModesGiveColoursAndFlicker()
    {
        Light[] lamps = Lights("Lamp", 4).ToArray();
        Assert.True(Until(() => lamps[0].color.Equals(Color.red) && lamps[3].color.Equals(Color.blue), 12005,
            "{\"m0\": 1, \"m1\": 2, \"m2\": 3, \"m3\": 4}"));
        Assert.True(lamps[1].color.Equals(Color.green) && lamps[2].color.Equals(Color.yellow));

        // 12: steady green (12 / 20 is 0); 23: yellow flickering with violet; -3: skipped.
        Assert.True(Until(() => lamps[0].color.Equals(Color.green), 12005, "{\"m0\": 12, \"m1\": 23, \"m2\": -3}"));
        List<(float time, string state)> changes = Watch(() => $"{lamps[0].color} {lamps[1].color} {lamps[2].color} {lamps[3].color}", 8f);
        Assert.True(changes.Count >= 3);
        for (int i = 0; i < changes.Count; i++)
        {
            // Lamp1 may show yellow or violet in any entry. Lamp2 keeps yellow because its -3 was
            // skipped, and Lamp3, not named in the second packet, must read white.
            Color flicker = changes[i].state.Contains(Color.violet.ToString()) ? Color.violet : Color.yellow;
            Assert.Equal($"{Color.green} {flicker} {Color.yellow} {Color.white}", changes[i].state);
        }
    }

    [Fact]
    public void AnUnassignedLampSlotLeavesTheOthersWorking()
    {
        // With slot 0 of pointLights set to null, the controller must still reach Lamp1.
        Part<UDPLightControllerMod>("Lamps").pointLights[0] = null;
        Assert.True(Until(() => Part<Light>("Lamp1").color.Equals(Color.red), 12005, "{\"m1\": 1}"));
    }

    [Fact]
    public void BarrelLightBlinksWhileGlitchingElseStaysOn()
    {
        Light barrel = Part<Light>("BarrelLight");
        Assert.True(Until(() => !barrel.enabled, 12005, "{\"barrel_glitch\": true}"));

        List<(float time, string state)> changes = Watch(() => barrel.enabled.ToString(), 2f);
        Assert.True(changes.Count >= 4);
        // The loop starts at 2 because the first gap depends on where the blink stood when
        // watching began. Each later toggle must come 0.49 to 0.53 s after the last, about 25
        // frames.
        for (int i = 2; i < changes.Count; i++)
        {
            Assert.InRange(changes[i].time - changes[i - 1].time, 0.49f, 0.53f);
        }

        Assert.True(Until(() => barrel.enabled, 12005, "{\"barrel_glitch\": false}"));
        // After the glitch ends, a whole second of frames must show one state only.
        Assert.Single(Watch(() => barrel.enabled.ToString(), 1f));
    }
}
