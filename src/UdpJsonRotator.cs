/*
 * Receives JSON with a float speed field on a background thread and spins the object around
 * rotationAxis at that many degrees per second. The thread only writes rotationSpeed, and Update
 * reads it every frame. While the speed is nonzero, Update switches on painting in the
 * RobotTexturePainter attached to the painter object, and it switches painting off at zero. Start
 * opens the socket; OnDestroy and OnApplicationQuit clear threadRunning and close it so the loop
 * can end.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

public class UdpJsonRotator : MonoBehaviour
{
    [Header("UDP Settings")]
    public int port = 11500;
    private UdpClient udpClient;
    private Thread receiveThread;
    private bool threadRunning;

    [Header("Rotation Settings")]
    public Vector3 rotationAxis = Vector3.up; // Local axis to rotate around
    private float rotationSpeed; // Degrees per second

    [System.Serializable]
    private class RotationData
    {
        public float speed;
    }

    public GameObject painter;

    void Start()
    {
        InitializeUDP();
    }

    void InitializeUDP()
    {
        try
        {
            udpClient = new UdpClient(port);
            threadRunning = true;
            receiveThread = new Thread(new ThreadStart(ReceiveData));
            receiveThread.IsBackground = true;
            receiveThread.Start();
        }
        catch (Exception e)
        {
            Debug.LogError("Error initializing UDP: " + e.Message);
        }
    }

    private void ReceiveData()
    {
        IPEndPoint anyIP = new IPEndPoint(IPAddress.Any, port);

        while (threadRunning)
        {
            try
            {
                byte[] data = udpClient.Receive(ref anyIP);
                string message = Encoding.UTF8.GetString(data);
                // A message without a speed field gives 0, which stops both the rotation and the
                // painting.
                RotationData rotation = JsonUtility.FromJson<RotationData>(message);

                if (rotation != null)
                {
                    // Example: a speed of 45 turns 45 degrees per second, one full turn every 8
                    // seconds.
                    rotationSpeed = rotation.speed;
                }
            }
            catch (SocketException se)
            {
                if (threadRunning)
                {
                    Debug.LogWarning("UDP receive error: " + se.Message);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Error: " + e.Message);
            }
        }
    }


    void Update()
    {
        // Rotate the pendulum around the specified axis
        transform.Rotate(rotationAxis, rotationSpeed * Time.deltaTime);
        if (rotationSpeed != 0)
        {
            // The reference is typed as RobotTexturePainter, so this sets that class's own enabled
            // field, which gates painting.
            painter.GetComponent<RobotTexturePainter>().enabled = true;
        }
        else
        {
            painter.GetComponent<RobotTexturePainter>().enabled = false;
        }
    }

    void OnDestroy()
    {
        // Clearing the flag before Close lets the loop end and keeps the error from the closed
        // socket out of the log.
        threadRunning = false;
        if (receiveThread != null)
        {
            if (receiveThread.IsAlive)
            {
                receiveThread.Abort();
            }
            receiveThread = null;
        }
        udpClient?.Close();
    }

    void OnApplicationQuit()
    {
        threadRunning = false;
        udpClient?.Close();
    }
}
