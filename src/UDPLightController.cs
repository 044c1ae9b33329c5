/*
 * Sets every assigned light to one of six colours chosen by UDP messages such as {"c": 2,
 * "glitch": true}. A background thread stores the latest datagram under a lock, and each frame the
 * main thread parses it into a colour index and a glitch flag. Without glitch the lights hold the
 * chosen colour every frame. With glitch they flip between violet and the chosen colour at random
 * intervals of 0.3 to 3 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Threading;


// JSON формат: {"c": 2}
public class UDPLightController : MonoBehaviour
{
    [Header("Network Settings")]
    public int port = 12000;

    [Header("Light References")]
    public Light[] pointLights;

    [Header("Visual Settings")]
    public float transitionSpeed = 2f;

    private Color targetColor = Color.white;
    private UdpClient udpClient;
    private Thread receiveThread;
    private bool isRunning = false;
    private string receivedJson = "";
    private readonly object lockObject = new object();

    [System.Serializable]
    public class ColorCommand
    {
        public int c; 
        public bool glitch;
    }
    bool is_glitch = false;
    int currentColor = 0;
    float timer = 0.0f;
    bool violetNext = false;
    /// <summary>
    /// Seconds until the next glitch flip; it starts at 1 and is re-drawn after each flip.
    /// </summary>
    float delta = 1.0f;
    /// <summary>
    /// Index order used by the c field: 0 white, 1 red, 2 green, 3 yellow, 4 blue, 5 violet.
    /// </summary>
    List<Color> colors = new List<Color>((new Color[]{ Color.white, Color.red, Color.green, Color.yellow, Color.blue, Color.violet }));
    void Start()
    {
        // With no light array the listener is never started, so no commands arrive.
        if (pointLights == null)
        {
            Debug.LogError("Please assign exactly 8 point lights to the controller!");
            return;
        }

        InitializeUDP();
    }

    void InitializeUDP()
    {
        isRunning = true;
        receiveThread = new Thread(new ThreadStart(ReceiveData));
        receiveThread.IsBackground = true;
        receiveThread.Start();
        Debug.Log($"UDP listener started on port {port}");
    }

    void ReceiveData()
    {
        try
        {
            udpClient = new UdpClient(port);

            while (isRunning)
            {
                IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                byte[] data = udpClient.Receive(ref remoteEndPoint);
                // Only the newest payload is kept; one that arrives before Update reads the
                // previous one replaces it.
                string json = Encoding.UTF8.GetString(data);
                lock (lockObject)
                {
                    receivedJson = json;
                    newDataAvailable = true;
                }
            }
        }
        catch (System.Exception e)
        {
            if (isRunning)
            {
                Debug.LogError("Receive error: " + e.Message);
            }
        }
    }

    private bool newDataAvailable = false;

    void Update()
    {
        string jsonToProcess = "";
        lock (lockObject)
        {
            if (newDataAvailable)
            {
                jsonToProcess = receivedJson;
                newDataAvailable = false;
            }
        }

        if (!string.IsNullOrEmpty(jsonToProcess))
        {
            ParseJsonCommand(jsonToProcess);
        }

        // Between flips the lights keep the colour the last flip gave them.
        if (is_glitch == true)
        {
            timer += Time.deltaTime;
            if (timer > delta)
            {
                // Ticks alternate through violetNext. One tick shows violet (index 5) and the next
                // shows the commanded colour.
                int colorIndex = 5;

                if (violetNext == false)
                    colorIndex = currentColor;
                violetNext = !violetNext;
                for (int i = 0; i < pointLights.Length; i++)
                {
                    // An index outside 0 to 5 leaves the lights unchanged on that flip, but
                    // violetNext still toggles.
                    if (pointLights[i] != null && colorIndex >= 0 && colorIndex < colors.Count)
                    {
                        pointLights[i].color = colors[colorIndex];
                    }
                }
                // Each flip draws a new wait from 0.3 to 3 seconds and restarts the timer, so the
                // flicker is irregular.
                delta = UnityEngine.Random.Range(0.3f, 3f);
                timer = 0f;
                return;

            }
        }
        else if (currentColor >= 0 && currentColor < colors.Count)
        {
            // Steady mode repaints every frame, so a colour set elsewhere is overwritten on the
            // next frame.
            for (int i = 0; i < pointLights.Length; i++)
            {
                if (pointLights[i] != null)
                {
                    pointLights[i].color = colors[currentColor];
                }
            }
        }

    }
    private IEnumerator SomeCoroutine(float t)
    {
        yield return new WaitForSeconds(t);
    }


    void ParseJsonCommand(string json)
    {
        try
        {
            // Missing fields fall back to defaults, so a message with only c turns glitch off, and
            // one without c selects white (0).
            ColorCommand command = JsonUtility.FromJson<ColorCommand>(json);
            currentColor = command.c;
            is_glitch = command.glitch;
            Debug.Log($"Color changed to: c={currentColor}");

        }
        catch (Exception e)
        {
            Debug.LogWarning($"Failed to parse JSON: {json}. Error: {e.Message}");
        }
    }



    void OnApplicationQuit()
    {
        // Clearing isRunning before Close lets the receive loop exit quietly when its blocked
        // Receive throws.
        isRunning = false;
        if (udpClient != null)
        {
            udpClient.Close();
        }
        if (receiveThread != null && receiveThread.IsAlive)
        {
            receiveThread.Join();
        }
    }

    void OnDestroy()
    {
        OnApplicationQuit();
    }
}
