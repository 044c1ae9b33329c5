/*
 * Main gives Player.Run a build list with one scene whose build step is Build, so Build runs at
 * start and again each time that scene is loaded, once the earlier objects are gone. Build makes
 * the objects, places some at fixed points through Place, adds their scripts and colliders, and
 * wires the scripts together: the robot goes to the painter, one RenderTexture goes to both the
 * painter and the mask sender, and six cameras go to the switcher. Any field set through
 * Player.SetField must exist under exactly that name, or SetField throws and the build stops
 * partway.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: Unity's part and no more. Builds the arena scene in code, as the scene file would,
/// registers it as build index 0 "Arena" and runs the player loop with its console.
/// </summary>
public static class Arena
{
    public static void Main()
    {
        Player.Run(("Arena", Build));
    }

    public static void Build()
    {
        // The floor is 3.6 units square, from -0.2 to 3.4 on x and z.
        GameObject robot = Place("Robot", 1.6f, 0.05f, 1.6f);
        // Euler(270, 0, 0) is a single turn about x; traced through Quaternion * Vector3, it maps
        // local forward (0, 0, 1) onto world up (0, 1, 0).
        robot.transform.rotation = Quaternion.Euler(270f, 0f, 0f);
        robot.AddComponent<UDPPacketCapture>();
        robot.AddComponent<MoveWithUDP>();
        robot.AddComponent<UDPPacketSender>();
        robot.AddComponent<StickySphereController>().sphereRadius = 0.3f;
        // Contact needs centres within the sum of the radii. Each cube sits 0.25 from the robot,
        // beyond 0.15 + 0.05 = 0.2, so nothing touches at start, though both cubes lie inside the
        // 0.3 sphereRadius.
        robot.AddComponent<SphereCollider>().radius = 0.15f;
        robot.AddComponent<Rigidbody>().isKinematic = true;

        foreach (GameObject cube in new[] { Place("CubeA", 1.35f, 0.05f, 1.6f), Place("CubeB", 1.6f, 0.05f, 1.35f) })
        {
            cube.tag = "Sticky";
            cube.AddComponent<SphereCollider>().radius = 0.05f;
            cube.AddComponent<Rigidbody>();
        }

        // On the robot's way when it drives along +x.
        GameObject target = Place("Target", 2.2f, 0.05f, 1.6f);
        // Target is 0.6 from the robot along x and contact needs 0.15 + 0.1 = 0.25, so the robot
        // reaches it after moving 0.35 in +x.
        target.AddComponent<SphereCollider>().radius = 0.1f;
        target.AddComponent<MeshRenderer>();
        target.AddComponent<DestroyOnCollision>().componentType = "MeshRenderer";

        PointMover mover = Place("Shuttle", 0f, 0.5f, 3.2f).AddComponent<PointMover>();
        // The first point equals the Shuttle's placed position, and the points are 1.6 apart along
        // x, at height 0.5 and z 3.2.
        mover.points.AddRange(new[] { new Vector3(0f, 0.5f, 3.2f), new Vector3(1.6f, 0.5f, 3.2f), new Vector3(3.2f, 0.5f, 3.2f) });
        mover.movementMode = MovementMode.PingPong;

        GameObject barrier = Place("Barrier", 3.3f, 0f, 1f);
        barrier.AddComponent<HingeJoint>();
        barrier.AddComponent<BarrierMoverJSON>();
        GameObject barrier2 = Place("Barrier2", 3.3f, 0f, 2.2f);
        barrier2.AddComponent<HingeJoint>();
        // BarrierMoverJSON holds 15000.
        barrier2.AddComponent<UdpBarrierListener>().port = 15001;

        LightHttpController httpLights = new GameObject("HttpLights").AddComponent<LightHttpController>();
        for (int i = 0; i < 7; i++)
        {
            // The names run from targetLight0 to targetLight6, seven fields that
            // LightHttpController must declare under exactly these names.
            Player.SetField(httpLights, "targetLight" + i, Lamp("HttpLight" + i));
        }

        UDPLightController palette = new GameObject("PaletteLights").AddComponent<UDPLightController>();
        palette.pointLights = new Light[8];
        for (int i = 0; i < palette.pointLights.Length; i++)
        {
            palette.pointLights[i] = Lamp("PaletteLight" + i);
        }

        UDPLightControllerMod lamps = new GameObject("Lamps").AddComponent<UDPLightControllerMod>();
        lamps.pointLights = new[] { Lamp("Lamp0"), Lamp("Lamp1"), Lamp("Lamp2"), Lamp("Lamp3") };
        lamps.barrelLight = Lamp("BarrelLight");

        // The same 720 by 720 texture, with a depth of 0, goes to the painter as targetTexture and
        // to MaskSender as sourceRenderTexture, so both hold this one object.
        var mask = new RenderTexture(720, 720, 0);
        RobotTexturePainter painter = new GameObject("Painter").AddComponent<RobotTexturePainter>();
        painter.robot = robot;
        painter.targetTexture = mask;
        new GameObject("MaskSender").AddComponent<RenderTextureToUDP>().sourceRenderTexture = mask;
        Place("Pendulum", 1.6f, 1f, 3.4f).AddComponent<UdpJsonRotator>().painter = painter.gameObject;

        GameObject streamCamera = new GameObject("StreamCamera");
        streamCamera.AddComponent<SceneCameraStreamer>().streamCamera = streamCamera.AddComponent<Camera>();

        var cameras = new Camera[6];
        for (int i = 0; i < cameras.Length; i++)
        {
            cameras[i] = new GameObject("Cam" + (i + 1)).AddComponent<Camera>();
            // Only Cam1, at index 0, starts enabled, and Cam2 to Cam6 start off; StreamCamera is
            // not in this array and stays enabled.
            cameras[i].enabled = i == 0;
        }
        cameras[0].gameObject.tag = "MainCamera";

        GameObject switchCamera = new GameObject("SwitchCamera");
        // The console's click command looks up this Button, so click SwitchCamera, click Exit or
        // click Restart invokes that object's onClick.
        switchCamera.AddComponent<Button>();
        cameraswitch switcher = switchCamera.AddComponent<cameraswitch>();
        switcher.cam1 = cameras[0];
        switcher.cam2 = cameras[1];
        switcher.cam3 = cameras[2];
        switcher.cam4 = cameras[3];
        switcher.cam5 = cameras[4];
        switcher.cam6 = cameras[5];

        GameObject exit = new GameObject("Exit");
        exit.AddComponent<Button>();
        exit.AddComponent<exitSwitch>();
        GameObject restart = new GameObject("Restart");
        restart.AddComponent<Button>();
        restart.AddComponent<restartSwitch>();

        DropdownSample sample = new GameObject("DropdownSample").AddComponent<DropdownSample>();
        Player.SetField(sample, "text", new GameObject("Text").AddComponent<TextMeshProUGUI>());
        Player.SetField(sample, "dropdownWithoutPlaceholder", new GameObject("Dropdown").AddComponent<TMP_Dropdown>());
        TMP_Dropdown withPlaceholder = new GameObject("PlaceholderDropdown").AddComponent<TMP_Dropdown>();
        withPlaceholder.value = -1;
        Player.SetField(sample, "dropdownWithPlaceholder", withPlaceholder);
        GameObject submit = new GameObject("Submit");
        submit.AddComponent<Button>().onClick.AddListener(sample.OnButtonClick);

        new GameObject("RestartListener").AddComponent<UdpRestartListener>();
    }

    private static GameObject Place(string name, float x, float y, float z)
    {
        var obj = new GameObject(name);
        obj.transform.position = new Vector3(x, y, z);
        return obj;
    }

    private static Light Lamp(string name)
    {
        return new GameObject(name).AddComponent<Light>();
    }
}
