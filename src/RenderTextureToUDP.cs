/*
 * Periodically reads a render texture back to the CPU, reduces it to one bit per pixel by an alpha
 * threshold, and sends the packed bits as one UDP datagram. Start creates the readback texture and
 * the client, then starts SendPeriodically. Each pass waits sendInterval, captures through
 * CaptureAndConvertToBitmask and hands the bytes to SendUDPPacket. SendNow does the same once on
 * demand. Capture and send errors are logged and that pass is skipped, so the loop keeps running.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Net;
using System.Collections;

public class RenderTextureToUDP : MonoBehaviour
{
    [Header("Render Texture Settings")]
    public RenderTexture sourceRenderTexture; // Assign your render texture in inspector

    [Header("UDP Settings")]
    public string remoteIP = "127.0.0.1"; // Change to target IP
    public int remotePort = 12345; // Change to target port
    public float sendInterval = 0.1f; // Seconds between sends

    [Header("Alpha Threshold")]
    [Range(0f, 1f)]
    public float alphaThreshold = 0.1f; // Alpha values above this will be considered 1

    private UdpClient udpClient;
    private IPEndPoint remoteEndPoint;
    private Texture2D captureTexture;
    private Coroutine sendCoroutine;

    void Start()
    {
        if (sourceRenderTexture == null)
        {
            Debug.LogError("Source RenderTexture is not assigned!");
            return;
        }

        // A 720x720 texture has 518400 pixels, packed into 64800 bytes, which is under the
        // 65507-byte limit of one IPv4 UDP datagram; larger textures can exceed it.
        if (sourceRenderTexture.width != 720 || sourceRenderTexture.height != 720)
        {
            Debug.LogWarning("RenderTexture is not 720x720. Bitmask size will be " +
                           sourceRenderTexture.width + "x" + sourceRenderTexture.height);
        }

        // It has the source's size, RGBA32 format and no mipmaps, so ReadPixels can copy the whole
        // frame into it.
        captureTexture = new Texture2D(sourceRenderTexture.width, sourceRenderTexture.height,
                                    TextureFormat.RGBA32, false);

        try
        {
            udpClient = new UdpClient();
            // remoteIP must be a numeric address for IPAddress.Parse, and a parse error is logged
            // below.
            remoteEndPoint = new IPEndPoint(IPAddress.Parse(remoteIP), remotePort);
            Debug.Log("UDP client initialized, sending to " + remoteIP + ":" + remotePort);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Failed to initialize UDP client: " + e.Message);
        }

        // The coroutine starts even if setup failed, because it checks udpClient before each send.
        sendCoroutine = StartCoroutine(SendPeriodically());
    }

    IEnumerator SendPeriodically()
    {
        while (true)
        {
            yield return new WaitForSeconds(sendInterval);

            if (udpClient != null)
            {
                byte[] bitmaskData = CaptureAndConvertToBitmask();
                if (bitmaskData != null)
                {
                    SendUDPPacket(bitmaskData);
                }
            }
        }
    }

    byte[] CaptureAndConvertToBitmask()
    {
        try
        {
            // ReadPixels copies from the active render texture, so the source is made active just
            // for the copy and reset afterward.
            RenderTexture.active = sourceRenderTexture;
            captureTexture.ReadPixels(new Rect(0, 0, sourceRenderTexture.width, sourceRenderTexture.height), 0, 0);
            captureTexture.Apply();
            RenderTexture.active = null;

            int width = captureTexture.width;
            int height = captureTexture.height;
            // Rounds up to whole bytes: 10 pixels need (10 + 7) / 8 = 2 bytes.
            byte[] bitmask = new byte[(width * height + 7) / 8];

            // GetPixels lists pixels row by row from the bottom, left to right, and bit i follows
            // that order.
            Color[] pixels = captureTexture.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                // An alpha exactly at the threshold leaves the bit at 0; only greater values set
                // it.
                if (pixels[i].a > alphaThreshold)
                {
                    int byteIndex = i / 8;
                    // Bits fill from the most significant end: pixel 0 sets 0x80 of byte 0, and
                    // pixel 9 sets 0x40 of byte 1.
                    int bitPosition = 7 - (i % 8);
                    bitmask[byteIndex] |= (byte)(1 << bitPosition);
                }
            }
            return bitmask;
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error capturing or converting texture: " + e.Message);
            return null;
        }
    }

    void SendUDPPacket(byte[] data)
    {
        try
        {
            // pass the byte[] data, array length, remote IP, and remote port
            udpClient.Send(data, data.Length, remoteEndPoint);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error sending UDP packet: " + e.Message);
        }
    }

    void OnDestroy()
    {
        if (sendCoroutine != null)
        {
            StopCoroutine(sendCoroutine);
        }

        if (udpClient != null)
        {
            udpClient.Close();
        }

        if (captureTexture != null)
        {
            // captureTexture was created in code, so it is destroyed here to free it with the
            // component.
            Destroy(captureTexture);
        }
    }

    public void SendNow()
    {
        if (udpClient != null)
        {
            byte[] bitmaskData = CaptureAndConvertToBitmask();
            if (bitmaskData != null)
            {
                SendUDPPacket(bitmaskData);
            }
        }
    }
}
