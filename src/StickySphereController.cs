/*
 * Parents and freezes objects that enter a sphere around this object while a flag is on, and
 * releases them when it is off. A background thread listens on a UDP port and stores the latest
 * JSON message under a lock. In each physics step, the main thread takes that message and reads
 * its enable field into isEnabled. It then either sticks new overlapping colliders or restores
 * every stuck object to its former parent, keeping originalParents and stuckObjects in step.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System;

public class StickySphereController : MonoBehaviour
{
    [Header("Sticky Sphere Settings")]
    public Vector3 sphereCenterOffset = Vector3.zero;
    public bool isEnabled = false;
    public float sphereRadius = 5f;
    public string filterTag = "Sticky";


    [Header("UDP Settings")]
    public int udpPort = 8080;

    [System.Serializable]
    public class EnableCommand
    {
        public bool enable;
    }

    private Dictionary<Transform, Transform> originalParents = new Dictionary<Transform, Transform>();
    private List<Transform> stuckObjects = new List<Transform>();

    private UdpClient udpClient;
    private Thread receiveThread;
    private bool isRunning = false;
    /// <summary>
    /// Holds only the newest message; datagrams that arrive between physics steps overwrite each
    /// other, and only the last is applied.
    /// </summary>
    private string receivedJson = "";
    private readonly object lockObject = new object();
    private bool newDataAvailable = false;

    void Start()
    {
        InitializeUDP();
    }

    void FixedUpdate()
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

        // Проверка объектов в сфере
        if (isEnabled)
        {
            Collider[] hitColliders = Physics.OverlapSphere(transform.position + sphereCenterOffset, sphereRadius);

            foreach (Collider collider in hitColliders)
            {
                // The Contains check keeps a transform from being stuck twice, which matters
                // because originalParents.Add throws on a duplicate key.
                if (!stuckObjects.Contains(collider.transform) &&
                    collider.transform != transform)
                {
                    // Фильтрация по тегу (если указан)
                    if (string.IsNullOrEmpty(filterTag) || collider.CompareTag(filterTag))
                    {
                        StickObject(collider.transform);
                    }
                }
            }
        }
        else
        {
            // Runs on every step while disabled; with nothing stuck it only clears two empty
            // collections.
            ReleaseAllObjects();
        }
    }

    void ParseJsonCommand(string json)
    {
        try
        {
            // JsonUtility leaves a missing enable field at false, so a message without it, such as
            // {}, turns the sphere off.
            EnableCommand command = JsonUtility.FromJson<EnableCommand>(json);
            isEnabled = command.enable;
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Failed to parse JSON: {json}. Error: {e.Message}");
        }
    }

    void InitializeUDP()
    {
        isRunning = true;
        receiveThread = new Thread(new ThreadStart(ReceiveData));
        receiveThread.IsBackground = true;
        receiveThread.Start();
        Debug.Log($"UDP listener started on port {udpPort}");
    }

    void ReceiveData()
    {
        try
        {
            // The socket is opened on this thread, and Receive blocks until a datagram arrives or
            // the socket is closed.
            udpClient = new UdpClient(udpPort);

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
            // Closing the socket during shutdown makes the blocked Receive throw; isRunning is
            // false by then, so that expected exception is not logged.
            if (isRunning)
            {
                Debug.LogError("Receive error: " + e.Message);
            }
        }
    }

    /// <summary>
    /// Parenting to this transform makes the object follow the sphere, and a kinematic Rigidbody
    /// stops physics from pulling it away; ReleaseAllObjects undoes both.
    /// </summary>
    void StickObject(Transform obj)
    {
        // Сохраняем оригинального родителя
        originalParents.Add(obj, obj.parent);

        // Добавляем в список прилипших объектов
        stuckObjects.Add(obj);

        // Устанавливаем новый родитель
        obj.SetParent(transform);

        // Отключаем физику
        Rigidbody body = obj.GetComponent<Rigidbody>();
        if (body != null)
            body.isKinematic = true;
    }

    void ReleaseAllObjects()
    {
        foreach (Transform obj in stuckObjects)
        {
            if (obj != null)
            {
                // The recorded parent may be null for objects that were at the scene root, and
                // SetParent(null) puts them back there.
                if (originalParents.TryGetValue(obj, out Transform originalParent))
                {
                    obj.SetParent(originalParent);
                    Rigidbody body = obj.GetComponent<Rigidbody>();
                    if (body != null)
                        body.isKinematic = false;
                }
                else
                {
                    obj.SetParent(null);
                    obj.GetComponent<Rigidbody>().isKinematic = false;
                }
            }
        }

        stuckObjects.Clear();
        originalParents.Clear();
    }

    // Метод для обработки UDP команд
    public void ProcessUDPCommand(string command)
    {
        // Matches literal text rather than parsing JSON: the key must be followed by exactly one
        // space, so {"enable":1} changes nothing, while "enable": 10 counts as enabling.
        try
        {
            if (command.Contains("\"enable\": 1"))
            {
                isEnabled = true;
                Debug.Log("Sticky sphere enabled via UDP");
            }
            else if (command.Contains("\"enable\": 0"))
            {
                isEnabled = false;
                // Disabling here releases objects at once instead of waiting for the next physics
                // step.
                ReleaseAllObjects();
                Debug.Log("Sticky sphere disabled via UDP");
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error processing UDP command: " + e.Message);
        }
    }

    // Визуализация сферы в редакторе
    void OnDrawGizmosSelected()
    {
        Gizmos.color = isEnabled ? Color.green : Color.red;
        Gizmos.DrawWireSphere(transform.position + sphereCenterOffset, sphereRadius);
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
            // Join waits for the receive loop to end, which the Close above makes possible by
            // unblocking Receive.
            receiveThread.Join();
        }
    }

    void OnDestroy()
    {
        OnApplicationQuit();
    }
}
