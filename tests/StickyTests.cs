/*
 * Tests switch the StickySphereController on "Robot" with JSON "enable" commands, sent either over
 * UDP port 8080 or straight to ProcessUDPCommand. Held counts a cube as held when it is parented
 * to the robot and its Rigidbody is kinematic. The tests check that held cubes follow the robot,
 * that only colliders tagged "Sticky" are picked up, that each one goes back to its former parent
 * on release, and that text which is not JSON leaves the state unchanged.
 */
using UnityEngine;
using Xunit;

public class StickyTests : ArenaTest
{
    private readonly Transform robot;
    private readonly Transform cubeA;
    private readonly Transform cubeB;
    private readonly StickySphereController sticky;

    public StickyTests()
    {
        robot = Part<Transform>("Robot");
        cubeA = Part<Transform>("CubeA");
        cubeB = Part<Transform>("CubeB");
        sticky = Part<StickySphereController>("Robot");
    }

    private bool Held(Transform cube)
    {
        return cube.parent == robot && cube.GetComponent<Rigidbody>().isKinematic;
    }

    [Fact]
    public void EnableHoldsStickyCubesAndDisableReleasesThem()
    {
        // The Until overload also takes a port and a payload, here the JSON that turns holding on.
        Assert.True(Until(() => Held(cubeA) && Held(cubeB), 8080, "{\"enable\": true}"));
        // As children of the robot, the held cubes move with its translation.
        robot.Translate(new Vector3(0f, 0f, 1f));
        Assert.Equal(1.35f, cubeA.position.x, 4);
        Assert.Equal(1.05f, cubeA.position.y, 4);

        Assert.True(Until(() => cubeA.parent == null && cubeB.parent == null, 8080, "{\"enable\": false}"));
        // Release also gives the cubes back their physics, so neither stays kinematic.
        Assert.False(cubeA.GetComponent<Rigidbody>().isKinematic || cubeB.GetComponent<Rigidbody>().isKinematic);
    }

    [Fact]
    public void OnlyTaggedCollidersAreHeldAndEachReturnsToItsFormerParent()
    {
        var shelf = new GameObject("Shelf");
        // The cube now has a parent other than the scene root, so release has to bring it back
        // under Shelf.
        cubeB.SetParent(shelf.transform);
        var loose = new GameObject("Loose");
        // Near the cubes but untagged, so it must stay loose even though it has a Rigidbody.
        loose.transform.position = new Vector3(1.6f, 0.05f, 1.8f);
        loose.AddComponent<SphereCollider>().radius = 0.05f;
        loose.AddComponent<Rigidbody>();
        var tray = new GameObject("Tray");
        // Tagged "Sticky" but without a Rigidbody, so it is picked up by its tag alone.
        tray.tag = "Sticky";
        tray.transform.position = new Vector3(1.6f, 0.05f, 1.4f);
        tray.AddComponent<SphereCollider>().radius = 0.05f;

        // Numbers work as well as booleans here: 1 enables and 0 disables.
        sticky.ProcessUDPCommand("{\"enable\": 1}");
        Frames(1);
        Assert.True(Held(cubeA) && Held(cubeB));
        Assert.Null(loose.transform.parent);
        Assert.Equal(robot, tray.transform.parent);

        sticky.ProcessUDPCommand("{\"enable\": 0}");
        Frames(1);
        Assert.Equal(shelf.transform, cubeB.parent);
        Assert.Null(cubeA.parent);
        Assert.Null(tray.transform.parent);
        // Releasing the tray, which has no Rigidbody, writes no null-reference text to the log.
        Assert.DoesNotContain("Object reference", Log);
    }

    [Fact]
    public void TextThatIsNotJsonKeepsTheState()
    {
        Assert.True(Until(() => Held(cubeA), 8080, "{\"enable\": true}"));
        Send(8080, "enable");
        // The warning quotes the rejected text.
        Assert.True(Until(() => Log.Contains("Warning: Failed to parse JSON: enable")));
        Frames(2);
        Assert.True(Held(cubeA));

        Player.Command("select Robot");
        Frames(1);
        // Selecting the robot draws a green wire sphere of radius 0.3.
        Assert.Contains("Gizmos.DrawWireSphere (1.60, 0.05, 1.60) 0.3 " + Color.green, Log);
    }
}
