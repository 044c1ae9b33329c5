/*
 * Colours four lamps independently and blinks a barrel light, driven by UDP messages such as
 * {"m0": 2, "m1": 23, "m2": 0, "m3": 4, "barrel_glitch": true}. A background thread stores the
 * latest datagram under a lock. Each frame the main thread copies the four mode numbers into
 * lampModes and the flag into barrel_glitch. In each mode, the last digit picks the lamp's colour,
 * and a value of 20 or more makes that lamp flicker with violet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Threading;


public class UDPLightControllerMod : MonoBehaviour
{
    [System.Serializable]
    public class ColorCommand
    {
        public int m0;
        public int m1;
        public int m2;
        public int m3;
        public bool barrel_glitch;
    }
    [Header("Network Settings")]
    public int port = 12005;

    [Header("Light References")]
    public Light[] pointLights;
    public Light barrelLight;
    [Header("Visual Settings")]
    public float transitionSpeed = 2f;

    private Color targetColor = Color.white;
    private UdpClient udpClient;
    private Thread receiveThread;
    private bool isRunning = false;
    private Color currentColor = Color.white;
    private int currentLamp = 1;
    private int lightCounter = 0;
    private string receivedJson = "";
    private bool newDataAvailable = false;
    private readonly object lockObject = new object();

    
    /// <summary>
    /// Shared by all flickering lamps, so a flip of any lamp also changes the next choice for the
    /// others, and a lamp does not simply alternate on its own.
    /// </summary>
    bool violetNext = false;
    /// <summary>
    /// Colour indices for mode % 10: 0 white, 1 red, 2 green, 3 yellow, 4 blue, 5 violet; digits 6
    /// to 9 match no colour.
    /// </summary>
    List<Color> colors = new List<Color>((new Color[] { Color.white, Color.red, Color.green, Color.yellow, Color.blue, Color.violet }));

    /// <summary>
    /// One entry per lamp, with lamp i driving pointLights[i], so pointLights needs at least four
    /// entries.
    /// </summary>
    List<int> lampModes = new List<int>((new int[]{ 0, 0, 0, 0 }));
    /// <summary>
    /// Indices 0 to 3 belong to the lamps and index 4 to the barrel light, whose interval stays 0.5
    /// s, so it toggles twice a second.
    /// </summary>
    List<float> timers = new List<float>((new float[] { 0.0f, 0.0f, 0.0f, 0.0f, 0.0f }));
    List<float> deltas = new List<float>((new float[] { 0.0f, 0.0f, 0.0f, 0.0f, 0.5f }));
    bool barrel_glitch = false;
    void Start()
    {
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
       
        

       
        int counter = 0;
        foreach (int lightMode in lampModes)
        {
            // Integer division: modes 20 and up flicker, and 0 to 19 are steady. For example, 23
            // flickers between yellow and violet, 15 is steady violet, and a negative mode gives a
            // negative index that leaves the lamp unchanged.
            if (lightMode / 20 > 0)
            {
                timers[counter] += Time.deltaTime;
                if (timers[counter] > deltas[counter])
                {
                    int colorIndex = 5;

                    if (violetNext == false)
                        colorIndex = lightMode % 10;
                    violetNext = !violetNext;

                   
                        if (pointLights[counter] != null && colorIndex >= 0 && colorIndex < colors.Count)
                        {
                            pointLights[counter].color = colors[colorIndex];
                        }
                   
                    // Lamp intervals start at 0, so a lamp newly set to flicker changes on its
                    // first frame; after that, each wait is drawn from 0.3 to 3 seconds.
                    deltas[counter] = UnityEngine.Random.Range(0.3f, 3f);
                    timers[counter] = 0f;
                    

                }
            }
            else
            {
                int colorIndex = lightMode % 10;
                if (pointLights[counter] != null && colorIndex >= 0 && colorIndex < colors.Count)
                {
                    pointLights[counter].color = colors[colorIndex];
                }
            }
            counter += 1;

        }
        if (barrel_glitch == true)
        {
            timers[4] += Time.deltaTime;
            if (timers[4] > deltas[4])
            {
                timers[4] = 0f;
                barrelLight.enabled = !(barrelLight.enabled);
                return;
            }
        }
        else
        {
            // Turning the flag off leaves the barrel lit, whatever state the blinking left it in.
            barrelLight.enabled = true;
        }
        
    }

    void ParseJsonCommand(string json)
    {
        try
        {
            ColorCommand command = JsonUtility.FromJson<ColorCommand>(json);
           
            // Missing fields default to 0 and false, so an omitted lamp reverts to steady white.
            lampModes[0] = command.m0;
            lampModes[1] = command.m1;
            lampModes[2] = command.m2;
            lampModes[3] = command.m3;
            barrel_glitch = command.barrel_glitch;
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Failed to parse JSON: {json}. Error: {e.Message}");
        }
    }


    void OnApplicationQuit()
    {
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
