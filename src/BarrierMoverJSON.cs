/*
 * Listens on a background thread for UDP datagrams holding JSON with an integer barrier field, and
 * turns the last value received into a hinge motor direction. The receive thread only writes the
 * shared command field. FixedUpdate reads that field each physics step and sets the motor's target
 * velocity to plus or minus rotationSpeed. Start must call InitializeUDP to open the socket before
 * the thread can receive. OnDestroy and OnApplicationQuit clear threadRunning and close the socket
 * so the receive loop can stop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

public class BarrierMoverJSON : MonoBehaviour
{
    [Header("UDP Settings")]
    public int port = 15000;
    private UdpClient udpClient;
    private Thread receiveThread;
    private bool threadRunning;


    private float rotationSpeed = 90f; // Degrees per second
    private int command;
    private HingeJoint joint;
    private JointMotor motor;

    [System.Serializable]
    private class RotationData
    {
        public int barrier;
    }

    void Start()
    {
        InitializeUDP();
        joint = GetComponent<HingeJoint>();
        // JointMotor is a struct, so this is a copy; FixedUpdate edits it and must assign it back
        // to joint.motor for the change to take effect.
        motor = joint.motor;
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
                RotationData rotation = JsonUtility.FromJson<RotationData>(message);

                if (rotation != null)
                {
                    // A message without a barrier field gives 0, and any nonzero value counts as
                    // the other direction in FixedUpdate.
                    command = rotation.barrier;
                }
            }
            catch (SocketException se)
            {
                // Once shutdown has cleared threadRunning, the error raised by closing the socket
                // is expected and not logged.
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

    void FixedUpdate()
    {
        // Example: barrier 0 gives -90 degrees per second; barrier 1 or 5 gives +90.
        if(command == 0)
        {
            motor.targetVelocity = -rotationSpeed;
        }
        else
        {
            motor.targetVelocity = rotationSpeed;
        }
        joint.motor = motor;
    }


    void OnDestroy()
    {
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
