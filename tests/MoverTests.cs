/*
 * Tests drive the PointMover on the "Shuttle" part around a three-point path, checking where each
 * movement mode goes after the last point, how point and end delays hold it, pause against stop, a
 * too-short path, the editor menu commands and the path gizmos. The constructor gives every test
 * the same stopped mover on that path with no end delay. At and Between compare the mover's
 * transform with the path points, and the tests wait on them with Until and Frames.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MoverTests : ArenaTest
{
    /// <summary>
    /// Both legs are 1 unit long and the closing diagonal from point 2 back to point 0 is about
    /// 1.414; ToList hands the mover its own copy, so menu edits leave this array intact.
    /// </summary>
    private static readonly Vector3[] Triangle = { new Vector3(0f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(1f, 0f, 1f) };
    private readonly PointMover mover;

    public MoverTests()
    {
        mover = Part<PointMover>("Shuttle");
        // Each test then starts the mover itself with StartMovement or ResumeMovement.
        mover.StopMovement();
        mover.points = Triangle.ToList();
        // With no end delay the mover leaves point 0 and point 2 at once unless a test sets a
        // delay.
        mover.endDelay = 0f;
    }

    private bool At(int point)
    {
        return Vector3.Distance(mover.transform.position, Triangle[point]) < 1e-5f;
    }

    /// <summary>Whether the mover stands on the segment between two points.</summary>
    private bool Between(int from, int to)
    {
        Vector3 position = mover.transform.position;
        // The two partial distances add up to the segment length only for points on the segment;
        // (1,0,0.5) gives 0.5 + 0.5 - 1 = 0 for segment 1→2. Between(2, 2) reduces to standing
        // within 5e-5 of point 2.
        return System.Math.Abs(Vector3.Distance(Triangle[from], position) + Vector3.Distance(position, Triangle[to])
            - Vector3.Distance(Triangle[from], Triangle[to])) < 1e-4f;
    }

    /// <summary>
    /// The next point after point 2 is 2 for Once (it stays put), 1 for PingPong (it turns back)
    /// and 0 for Loop (it takes the closing diagonal).
    /// </summary>
    [Theory]
    [InlineData(MovementMode.Once, 2)]
    [InlineData(MovementMode.PingPong, 1)]
    [InlineData(MovementMode.Loop, 0)]
    public void AtTheLastPointTheModeSaysWhereToGo(MovementMode mode, int next)
    {
        mover.movementMode = mode;
        mover.StartMovement();
        // Leaving point 0 along the first leg shows the run began moving forward.
        Assert.True(Until(() => Between(0, 1) && !At(0)));
        Assert.True(Until(() => At(1)));
        Assert.True(Until(() => At(2)));

        Frames(10);
        Assert.True(Between(2, next));
        Assert.Equal(mode == MovementMode.Once, At(2));
        if (mode == MovementMode.Once)
        {
            // Once a Once run has finished, resuming keeps it on the last point and logs no
            // OutOfRange text.
            mover.ResumeMovement();
            Frames(10);
            Assert.True(At(2));
            Assert.DoesNotContain("OutOfRange", Log);
        }
        if (mode == MovementMode.PingPong)
        {
            // PingPong walks back through point 1 to point 0 and then heads forward again.
            Assert.True(Until(() => At(1)));
            Assert.True(Until(() => At(0)));
            Assert.True(Until(() => Between(0, 1) && !At(0)));
        }
    }

    /// <summary>How long the mover stands at the point once it has reached it.</summary>
    private float Stay(int point)
    {
        // The stay is timed from the first frame seen at the point to the first frame seen off it,
        // so it overshoots by up to a frame; the callers allow 0.1 s of slack.
        Assert.True(Until(() => At(point)));
        float arrived = Time.time;
        Assert.True(Until(() => !At(point)));
        return Time.time - arrived;
    }

    [Fact]
    public void PointAndEndDelaysHoldTheMover()
    {
        mover.movementMode = MovementMode.PingPong;
        mover.pointDelays = new List<float> { 0f, 0.5f, 0f };
        // Points 0 and 2 have a point delay of 0 yet hold for the 1 s end delay, and point 1 holds
        // 0.5 s in both directions.
        mover.endDelay = 1f;
        mover.StartMovement();
        Assert.InRange(Stay(1), 0.5f, 0.6f);
        Assert.InRange(Stay(2), 1f, 1.1f);
        Assert.InRange(Stay(1), 0.5f, 0.6f);
        Assert.InRange(Stay(0), 1f, 1.1f);
    }

    [Fact]
    public void PauseKeepsTheSpeedAndStopClearsIt()
    {
        mover.StartMovement();
        Frames(20);
        mover.PauseMovement();
        Vector3 paused = mover.transform.position;
        Frames(5);
        Assert.Equal(paused, mover.transform.position);

        mover.ResumeMovement();
        Frames(1);
        float resumed = Vector3.Distance(paused, mover.transform.position);

        mover.StopMovement();
        Vector3 stopped = mover.transform.position;
        mover.ResumeMovement();
        Frames(1);
        float restarted = Vector3.Distance(stopped, mover.transform.position);
        // A paused mover resumes at its old speed, while a stopped one restarts slowly: its first
        // frame covers less than a tenth of the distance, yet still more than zero.
        Assert.True(resumed > 10 * restarted);
        Assert.True(restarted > 0f);
    }

    [Fact]
    public void FewerThanTwoPointsOnlyWarns()
    {
        mover.points = new List<Vector3> { Triangle[1] };
        Vector3 before = mover.transform.position;
        mover.StartMovement();
        Frames(5);
        Assert.Contains("Warning: Need at least 2 points to move", Log);
        Assert.Equal(before, mover.transform.position);
    }

    [Fact]
    public void EditorMenuAddsAndInsertsPointsAndOnValidateTrimsDelays()
    {
        mover.StartMovement();
        Frames(10);
        // Five delays for three points let the menu command show that the delay list is trimmed to
        // the new point count of four.
        mover.pointDelays = new List<float> { 0f, 0f, 0f, 0f, 0f };
        Vector3 here = mover.transform.position;
        Player.Command("menu Shuttle Add Point At Current Position");
        Frames(1);
        Assert.Equal(here, mover.points[3]);
        Assert.Equal(4, mover.pointDelays.Count);

        mover.StopMovement();
        here = mover.transform.position;
        Player.Command("menu Shuttle Insert Point At Current Position");
        Frames(1);
        // The inserted point goes in at index 1, shifting the later points up, so the point added
        // before moves to index 4.
        Assert.Equal(new[] { Triangle[0], here, Triangle[1], Triangle[2], mover.points[4] }, mover.points);
        Assert.Equal(5, mover.pointDelays.Count);
    }

    [Fact]
    public void SelectingDrawsThePathGizmos()
    {
        // Loop mode adds the closing line, which makes three path lines.
        mover.movementMode = MovementMode.Loop;
        Player.Command("select Shuttle");
        Frames(1);
        string[] gizmos = Log.Split('\n').Where(l => l.StartsWith("Gizmos.")).ToArray();
        // One cyan sphere for each of the three points.
        Assert.Equal(3, gizmos.Count(l => l.StartsWith("Gizmos.DrawSphere") && l.Contains(Color.cyan.ToString())));
        // Two lines along the path and the one that closes the loop.
        Assert.Equal(3, gizmos.Count(l => l.StartsWith("Gizmos.DrawLine") && l.Contains(Color.yellow.ToString())));
        // The red wire sphere, with radius 1, is drawn at point 2, (1, 0, 1).
        Assert.Contains("Gizmos.DrawWireSphere (1.00, 0.00, 1.00) 1 " + Color.red, gizmos.Select(l => l.Trim()));
    }
}
