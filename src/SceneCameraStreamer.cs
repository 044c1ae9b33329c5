/*
 * Streams a camera's view over UDP as JPEG frames. Start points the camera at an off-screen render
 * texture and opens the sender. After each rendered frame, a coroutine copies that texture into a
 * CPU-side texture, encodes it to JPEG and sends it to one address as a single datagram prefixed
 * with its length. StartStreaming and StopStreaming control the coroutine through enableStreaming,
 * and OnDestroy frees the socket and texture.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Net;

public class SceneCameraStreamer : MonoBehaviour
{
    [Header("Camera Settings")]
    public Camera streamCamera;
    public int streamWidth = 640;
    public int streamHeight = 480;
    public int frameRate = 30;
    [Range(1, 100)] public int jpegQuality = 75;

    [Header("Network Settings")]
    public string remoteIP = "127.0.0.1";
    public int remotePort = 5066;
    public bool enableStreaming = true;

    private RenderTexture renderTexture;
    private Texture2D compressedTexture;
    private UdpClient udpClient;
    private IPEndPoint remoteEndPoint;
    private Coroutine streamingCoroutine;

    void Start()
    {
        renderTexture = new RenderTexture(streamWidth, streamHeight, 24);
        if (streamCamera == null) streamCamera = Camera.main;
        // From here on the camera renders into the texture instead of the screen.
        streamCamera.targetTexture = renderTexture;

        compressedTexture = new Texture2D(streamWidth, streamHeight, TextureFormat.RGB24, false);
        udpClient = new UdpClient();
        // IPAddress.Parse throws on text that is not an IP address, which ends Start before
        // streaming begins.
        remoteEndPoint = new IPEndPoint(IPAddress.Parse(remoteIP), remotePort);

        if (enableStreaming)
        {
            StartStreaming();
        }
    }

    public void StartStreaming()
    {
        // Stopping any running coroutine first keeps a single sender loop at a time.
        if (streamingCoroutine != null)
            StopCoroutine(streamingCoroutine);

        enableStreaming = true;
        streamingCoroutine = StartCoroutine(StreamVideo());
    }

    public void StopStreaming()
    {
        if (streamingCoroutine != null)
            StopCoroutine(streamingCoroutine);

        enableStreaming = false;
    }

    private System.Collections.IEnumerator StreamVideo()
    {
        while (enableStreaming)
        {
            // Waiting for the end of the frame lets the camera finish rendering into the texture
            // before it is read.
            yield return new WaitForEndOfFrame();

            // Захват изображения
            RenderTexture.active = renderTexture;
            compressedTexture.ReadPixels(new Rect(0, 0, streamWidth, streamHeight), 0, 0);
            compressedTexture.Apply();
            RenderTexture.active = null;

            // Сжатие в JPEG
            byte[] jpegData = compressedTexture.EncodeToJPG(jpegQuality);

            if (jpegData != null && jpegData.Length > 0)
            {
                try
                {
                    // Добавляем длину данных в начало пакета
                    byte[] lengthBytes = System.BitConverter.GetBytes(jpegData.Length);
                    // The four length bytes come from BitConverter in the machine's byte order, so
                    // a 20000-byte JPEG becomes a 20004-byte datagram.
                    byte[] sendData = new byte[lengthBytes.Length + jpegData.Length];

                    System.Buffer.BlockCopy(lengthBytes, 0, sendData, 0, lengthBytes.Length);
                    System.Buffer.BlockCopy(jpegData, 0, sendData, lengthBytes.Length, jpegData.Length);

                    udpClient.Send(sendData, sendData.Length, remoteEndPoint);
                }
                catch (System.Exception e)
                {
                    Debug.LogError("UDP Send Error: " + e.Message);
                }

                // The pause follows each sent frame, so the gap between frames is the frame time
                // plus 1/frameRate, about 33 ms extra at 30.
                yield return new WaitForSeconds(1f / frameRate);
            }
        }
    }

    void OnDestroy()
    {
        StopStreaming();
        if (udpClient != null)
        {
            udpClient.Close();
        }
        if (renderTexture != null)
        {
            renderTexture.Release();
        }
    }
}
