using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs a scene on the stand-in's frame loop, 0.02 s a frame, and quits the player at the end so
/// that the scene's ports are released.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Player.Frame(0.02f);
        }
    }

    /// <summary>
    /// Runs frames until the condition holds, for five seconds at most, sending the text to the port
    /// now and then (a listener may bind its port a little after Start).
    /// </summary>
    protected static bool Until(Func<bool> condition, int port = 0, string text = null)
    {
        var clock = Stopwatch.StartNew();
        for (int i = 0; clock.Elapsed.TotalSeconds < 5; i++)
        {
            if (text != null && i % 25 == 0)
            {
                Send(port, text);
            }
            Player.Frame(0.02f);
            if (condition())
            {
                return true;
            }
            Thread.Sleep(2);
        }
        return false;
    }

    protected static void Send(int port, string text)
    {
        using (var client = new UdpClient())
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            client.Send(bytes, bytes.Length, "127.0.0.1", port);
        }
    }

    /// <summary>What the scripts logged while the action ran.</summary>
    protected static string Log(Action action)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    public void Dispose()
    {
        Application.Quit();
        Player.Frame(0.02f);
    }
}
