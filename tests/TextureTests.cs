/*
 * Tests cover the robot's mask texture and the UDP streams built on it: RobotTexturePainter paints
 * into its targetTexture, RenderTextureToUDP packs that mask into a one-bit-per-pixel datagram for
 * port 12345, a speed command on port 11500 turns the pendulum and switches painting, and
 * SceneCameraStreamer sends JPEG frames to port 5066. Pixel reads a render texture back through a
 * Texture2D copy, Bit looks up one packed pixel, and Receive waits for a datagram before reading
 * it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class TextureTests : ArenaTest
{
    private readonly RobotTexturePainter painter;
    private readonly RenderTexture mask;

    public TextureTests()
    {
        painter = Part<RobotTexturePainter>("Painter");
        mask = painter.targetTexture;
    }

    private static Color Pixel(RenderTexture texture, int x, int y)
    {
        var copy = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
        // ReadPixels copies from whichever render texture is active, so the mask is made active
        // only for the copy.
        RenderTexture.active = texture;
        copy.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
        RenderTexture.active = null;
        return copy.GetPixel(x, y);
    }

    private static bool Bit(byte[] bits, int x, int y)
    {
        // Rows are 720 pixels and packed from y = 0 up, most significant bit first; pixel (9, 1)
        // is index 729, so byte 91, mask 1 << 6 = 0x40.
        int i = y * 720 + x;
        return (bits[i / 8] & (1 << (7 - i % 8))) != 0;
    }

    private static byte[] Receive(UdpClient client)
    {
        Assert.True(Until(() => client.Available > 0));
        // Any address and port 0 accept whoever sent the datagram; Receive fills in the actual
        // sender.
        var sender = new IPEndPoint(IPAddress.Any, 0);
        return client.Receive(ref sender);
    }

    [Fact]
    public void MaskIsSentOneBitAPixelBottomRowFirst()
    {
        // The receiver binds the port before the mask changes, so the datagram that follows is
        // caught.
        using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 12345)))
        {
            var pattern = new Texture2D(720, 720, TextureFormat.RGBA32, false);
            pattern.SetPixel(0, 0, new Color(0f, 0f, 0f, 1f));
            // Alpha at the 0.1 threshold reads as 0; above it, as 1.
            pattern.SetPixel(1, 0, new Color(1f, 1f, 1f, 0.1f));
            pattern.SetPixel(2, 0, new Color(0f, 0f, 0f, 0.11f));
            pattern.SetPixel(9, 1, new Color(0f, 0f, 0f, 1f));
            Graphics.Blit(pattern, mask);

            byte[] bits = Receive(receiver);
            // 720 × 720 pixels at one bit each gives 64800 bytes.
            Assert.Equal(64800, bits.Length);
            // Pixels 0, 1 and 2 give bits 1, 0, 1, which is 0xA0.
            Assert.Equal(0xA0, bits[0]);
            Assert.Equal(0x40, bits[720 / 8 + 1]);

            // RGB24 has no alpha channel, so every pixel reads fully opaque and every byte comes
            // out 0xFF.
            Graphics.Blit(new Texture2D(720, 720, TextureFormat.RGB24, false), mask);
            Part<RenderTextureToUDP>("MaskSender").SendNow();
            bits = Receive(receiver);
            Assert.All(bits, b => Assert.Equal(0xFF, b));
        }
    }

    [Fact]
    public void MaskSenderWithoutTextureLogsAnError()
    {
        new GameObject("Unassigned").AddComponent<RenderTextureToUDP>();
        Frames(1);
        Assert.Contains("Error: Source RenderTexture is not assigned!", Log);
    }

    [Fact]
    public void PainterPaintsOpaqueDiscsAtTheRobotAndClears()
    {
        Transform robot = Part<Transform>("Robot");
        painter.SetPaintColor(Color.green);
        // The floor is 3.6 units across 720 pixels, 200 per unit, so the 5-pixel radius is 0.025
        // units.
        painter.SetBrushRadius(5f);
        painter.ClearPainting();
        robot.position = new Vector3(0.7f, 0.05f, 1.6f);
        painter.PaintAtRobotPosition();

        // x 0.9 and z 1.8 of 3.6 map to pixel (180, 360).
        Assert.Equal(new Color(0f, 1f, 0f, 1f), Pixel(mask, 180, 360));
        // Pixel 185 is exactly 5 pixels from the centre and is painted, while 186 is not, so the
        // disc includes its rim.
        Assert.Equal(new Color(0f, 1f, 0f, 1f), Pixel(mask, 185, 360));
        Assert.Equal(Color.clear, Pixel(mask, 186, 360));

        // Off the floor: clamped to its edge.
        robot.position = new Vector3(5f, 0.05f, -1f);
        painter.PaintAtRobotPosition();
        // Pixels 719 down to 715 on row 0 are painted and 714 is not.
        Assert.Equal(new Color(0f, 1f, 0f, 1f), Pixel(mask, 719, 0));
        Assert.Equal(new Color(0f, 1f, 0f, 1f), Pixel(mask, 715, 0));
        Assert.Equal(Color.clear, Pixel(mask, 714, 0));

        painter.ClearPainting();
        Assert.Equal(Color.clear, Pixel(mask, 180, 360));
    }

    [Fact]
    public void RotatorTurnsAtItsSpeedAndPaintsWhileTurning()
    {
        Transform pendulum = Part<Transform>("Pendulum");
        Part<Transform>("Robot").position = new Vector3(0.7f, 0.05f, 1.6f);
        // Speed 90 sent to port 11500 both starts the turn and switches the painter on.
        Assert.True(Until(() => painter.enabled, 11500, "{\"speed\": 90}"));
        float yaw = pendulum.eulerAngles.y;
        Frames(50);
        // The test expects 50 frames at speed 90 to add 90 degrees of yaw, to two decimals.
        Assert.Equal(yaw + 90f, pendulum.eulerAngles.y, 2);
        Assert.Equal(Color.red, Pixel(mask, 180, 360));

        // Speed 0 switches painting off, so moving the robot afterwards leaves its new spot at
        // pixel (360, 180) clear.
        Assert.True(Until(() => !painter.enabled, 11500, "{\"speed\": 0}"));
        Part<Transform>("Robot").position = new Vector3(1.6f, 0.05f, 0.7f);
        Frames(5);
        Assert.Equal(Color.clear, Pixel(mask, 360, 180));
    }

    [Fact]
    public void CameraFramesAreStreamedAsLengthAndJpeg()
    {
        var streamer = Part<SceneCameraStreamer>("StreamCamera");
        using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 5066)))
        {
            byte[] frame = Receive(receiver);
            // Each frame starts with a four-byte length of the JPEG that follows, read by
            // BitConverter in machine byte order.
            Assert.Equal(frame.Length - 4, BitConverter.ToInt32(frame, 0));
            using (var jpeg = System.Drawing.Image.FromStream(new MemoryStream(frame, 4, frame.Length - 4)))
            {
                Assert.Equal(new System.Drawing.Size(640, 480), jpeg.Size);
            }

            streamer.StopStreaming();
            Frames(2);
            // Frames already sent before the stop are drained, so only frames sent after it could
            // show up below.
            while (receiver.Available > 0)
            {
                Receive(receiver);
            }
            Frames(10);
            Assert.Equal(0, receiver.Available);

            streamer.StartStreaming();
            // Restarting must deliver a fresh frame.
            Receive(receiver);
        }
    }
}
