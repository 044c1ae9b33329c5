/*
 * Periodically sends this object's ground-plane position and heading as JSON to two UDP ports on
 * one host. The send time is checked in each physics step, and the same payload goes to both
 * endpoints.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public class UDPPacketSender : MonoBehaviour
{
    public string ipAddress = "127.0.0.1";
    public int port = 9000;
    public int port1 = 9001;

    [System.Serializable]
    private class PositionData
    {
        public float position_x;
        public float position_y;
        public float rotation;
        public float position_quality;
    }

    private UdpClient udpClient;
    private UdpClient udpClient1;
    private IPEndPoint remoteEndPoint;
    private IPEndPoint remoteEndPoint1;
    /// <summary>
    /// Minimum gap between sends in seconds; because the check runs only on physics steps, a 0.02 s
    /// fixed step gives a send every 0.04 s.
    /// </summary>
    private float sendInterval = 0.033f;
    private float nextSendTime;

    void Start()
    {
        udpClient = new UdpClient();
        udpClient1 = new UdpClient();
        remoteEndPoint = new IPEndPoint(IPAddress.Parse(ipAddress), port);
        remoteEndPoint1 = new IPEndPoint(IPAddress.Parse(ipAddress), port1);
        nextSendTime = Time.time;
    }

    void FixedUpdate()
    {
        if (Time.time >= nextSendTime)
        {
            SendPositionData();
            nextSendTime = Time.time + sendInterval;
        }

    }

    private void SendPositionData()
    {
        Vector3 pos = transform.position;
        // Heading in degrees, using the same -yaw - 90 convention as MoveWithUDP and wrapped once
        // into range: a yaw of 30 gives -120, and a yaw of 270 gives -360 and then 0.
        float rot = -transform.eulerAngles.y - 90;
            if (rot < -180)
                rot += 360;
            if (rot > 180)
                rot -= 360;
         
        PositionData data = new PositionData
        {
            position_x = pos.x + 0.2f,
            position_y = pos.z + 0.2f,
            rotation = rot,
            position_quality = 1.0f 
        };

        string json = JsonUtility.ToJson(data);
        byte[] sendBytes = Encoding.UTF8.GetBytes(json);
        udpClient.Send(sendBytes, sendBytes.Length, remoteEndPoint);
        udpClient1.Send(sendBytes, sendBytes.Length, remoteEndPoint1);
    }

    void OnApplicationQuit()
    {
        udpClient.Close();
        udpClient1.Close();
    }

    void OnDestroy()
    {
        OnApplicationQuit();
    }
}
