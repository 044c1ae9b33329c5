/*
 * Reloads the active scene when the UDP message {"restart": 1} arrives. A background thread
 * receives and parses datagrams and raises a flag. The next physics step on the main thread clears
 * that flag and reloads, since Unity's scene loading runs on the main thread.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Text;

public class UdpRestartListener : MonoBehaviour
{
    [System.Serializable]
    public class RestartCommand
    {
        public int restart;
    }
    public int port = 13000;

    UdpClient udpClient;
    Thread receiveThread;

    private bool restartRequested = false;
    private bool isRunning = false;

    void Start()
    {
        InitializeUDPListener();
    }

    void FixedUpdate()
    {
        if (restartRequested)
        {
            restartRequested = false; // сбрасываем флаг
            RestartScene();
        }
    }

    void InitializeUDPListener()
    {
        isRunning = true;
        receiveThread = new Thread(new ThreadStart(ReceiveData));
        receiveThread.IsBackground = true;
        receiveThread.Start();
    }

    void ReceiveData()
    {
        udpClient = new UdpClient(port);

        while (isRunning)
        {
            // The try sits inside the loop, so a bad datagram is logged and listening continues;
            // after Close, Receive throws and the cleared isRunning ends the loop without a log.
            try
            {
                IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                byte[] data = udpClient.Receive(ref remoteEndPoint);
                string jsonString = Encoding.UTF8.GetString(data);

                RestartCommand command = JsonUtility.FromJson<RestartCommand>(jsonString);
                if (command != null && command.restart == 1)
                {
                    restartRequested = true;
                }
            }
            catch (System.Exception e)
            {
                if (isRunning)
                {
                    Debug.LogError("Error receiving UDP data: " + e.Message);
                }
            }
        }
    }

    void RestartScene()
    {
        // Reloading destroys this component, and its OnDestroy closes the socket and joins the
        // thread.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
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
