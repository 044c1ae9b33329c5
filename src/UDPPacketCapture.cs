/*
 * Listens on a UDP port for JSON such as {"speed_x": 1, "speed_y": 0, "speed_r": 0.5} and exposes
 * the last values through SpeedX, SpeedY and SpeedR for other components to read. Receiving is
 * asynchronous: Start arms one BeginReceive, and each callback decodes its datagram, updates the
 * properties and arms the next receive. As a result, the values change on a thread-pool thread
 * while readers poll them.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public class UDPPacketCapture : MonoBehaviour
{
    [SerializeField] private int port = 8000;

    // Свойства для доступа к скоростям из других скриптов
    public float SpeedX { get; private set; }
    public float SpeedY { get; private set; }
    public float SpeedR { get; private set; }

    // Структура для парсинга JSON
    private class SpeedData
    {
        public float speed_x;
        public float speed_y;
        public float speed_r;
    }

    private UdpClient udpClient;
    private IPEndPoint remoteEndPoint;

    private void Start()
    {
        udpClient = new UdpClient(port);
        // The endpoint is passed by reference to EndReceive, which overwrites it with each
        // sender's address.
        remoteEndPoint = new IPEndPoint(IPAddress.Any, port);
        Debug.Log($"Listening for UDP packets on port {port}");

        udpClient.BeginReceive(ReceiveCallback, null);
    }

    private void ReceiveCallback(IAsyncResult ar)
    {
        try
        {
            byte[] receivedBytes = udpClient.EndReceive(ar, ref remoteEndPoint);
            string jsonString = Encoding.UTF8.GetString(receivedBytes);
            ProcessPacket(jsonString);
        }
        catch (Exception e)
        {
            Debug.LogError($"Error receiving UDP packet: {e.Message}");
        }
        finally
        {
            // Receiving is re-armed even after an error, so one bad datagram does not end
            // listening; once the client is closed it is not.
            if (udpClient.Client != null)
                udpClient.BeginReceive(ReceiveCallback, null);
        }
    }

    private void ProcessPacket(string jsonString)
    {
        try
        {
            // Fields absent from the JSON become 0, and the previous speeds stay in place when
            // parsing throws.
            SpeedData data = JsonUtility.FromJson<SpeedData>(jsonString);

            if (data == null)
            {
                Debug.LogError("Invalid JSON string received");
                return;
            }

            // Обновляем свойства скоростей
            SpeedX = data.speed_x;
            SpeedY = data.speed_y;
            SpeedR = data.speed_r;
        }
        catch (Exception e)
        {
            Debug.LogError($"Error processing packet: {e.Message}");
        }
    }

    private void OnApplicationQuit()
    {
        udpClient.Close();
    }

    private void OnDestroy()
    {
        OnApplicationQuit();
    }
}
