using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Starts the arena as the program does and runs it on the stand-in's frame loop, 0.02 s a frame;
/// quits the player at the end so that the arena's ports are released.
/// </summary>
public abstract class ArenaTest : IDisposable
{
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter log = new StringWriter();
    /// <summary>Held by a test, it stops every thread at its next log line.</summary>
    protected readonly TextWriter logWriter;

    protected ArenaTest()
    {
        logWriter = TextWriter.Synchronized(log);
        Console.SetOut(logWriter);
        Player.Begin(("Arena", Arena.Build));
        Player.Frame(0.02f);
    }

    protected static T Part<T>(string name) where T : Component
    {
        return Player.Find(name).GetComponent<T>();
    }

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

    /// <summary>Waits, with no frames run, for a script's thread, for five seconds at most.</summary>
    protected static bool Wait(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < 5)
        {
            Thread.Sleep(2);
        }
        return condition();
    }

    /// <summary>What the scripts and the console have printed so far in this test.</summary>
    protected string Log
    {
        get
        {
            lock (logWriter)
            {
                return log.ToString();
            }
        }
    }

    public void Dispose()
    {
        if (Player.isRunning)
        {
            Application.Quit();
            Player.Frame(0.02f);
        }
        Console.SetOut(console);
    }
}
