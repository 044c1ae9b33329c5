/*
 * Listens on a background thread for UDP datagrams holding JSON with an integer barrier field and
 * stores the value in condition. FixedUpdate reads condition every physics step and drives the
 * hinge motor at -90 degrees per second for 0 or +90 for any other value. Shutdown closes the
 * client and joins the thread. The loop ends once a receive fails with ObjectDisposedException.
 */
using System;
using System.Net;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class UdpBarrierListener : MonoBehaviour
{
    // port to listen on
    [SerializeField] public int port = 15000;
    // struct to marshall JSON with statuses
    [Serializable]
    public class BarrierCommand
    {
        public int barrier;
    }

    private UdpClient udpClient;
    private Thread receiveThread;
    private int condition;
    private HingeJoint joint;
    private JointMotor motor;

    void Start()
    {
        InitializeUDPListener();
        joint = GetComponent<HingeJoint>();
        // JointMotor is a struct, so FixedUpdate edits this copy and assigns it back to the joint.
        motor = joint.motor;
    }

    void FixedUpdate()
    {
        if(condition == 0)
        {
            motor.targetVelocity = -90f;
        }
        else
        {
            motor.targetVelocity = 90f;
        }
        joint.motor = motor;
    }

    void InitializeUDPListener()
    {
        receiveThread = new Thread(new ThreadStart(ReceiveData));
        receiveThread.IsBackground = true;
        receiveThread.Start();
    }

    private void ReceiveData()
    {
        // The client is created on the worker thread, so it can still be null when shutdown runs,
        // which the null check there allows for.
        udpClient = new UdpClient(port);
        while (true)
        {
            try
            {
                // Receive fills this endpoint with the sender's address.
                IPEndPoint anyIP = new IPEndPoint(IPAddress.Any, 0);
                byte[] data = udpClient.Receive(ref anyIP);
                string message = Encoding.UTF8.GetString(data);
                BarrierCommand command = JsonUtility.FromJson<BarrierCommand>(message);

                if (command != null)
                {
                    condition = command.barrier;
                }
            }
            catch (ObjectDisposedException)
            {
                break;
            }
            catch (Exception e)
            {
                Debug.LogError("Error receiving UDP data: " + e.Message);
            }
        }
    }

    void OnApplicationQuit()
    {
        if (udpClient != null)
        {
            udpClient.Close();
        }

        if (receiveThread != null && receiveThread.IsAlive)
        {
            // Join waits for the worker to leave its loop after the client has been closed.
            receiveThread.Join();
        }
    }

    void OnDestroy()
    {
        // Reuses the quit cleanup, so removing the component also closes the socket and waits for
        // the thread.
        OnApplicationQuit();
    }
}
