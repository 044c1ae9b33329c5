/*
 * Runs a local HTTP listener on a worker thread that picks a light color from the request path,
 * and applies that color to seven lights on the main thread. ProcessRequest writes lightColor and
 * clears lightUpdate. FixedUpdate sees the cleared flag, copies the color to every light, enables
 * them and sets the flag again, so the lights are changed only from the main thread. Because
 * lightUpdate starts false, the first physics step applies the initial blue. StartServer must run
 * from Start before requests arrive, and OnDestroy stops the listener to end the blocking loop.
 */
using UnityEngine;
using System.Net;
using System.Threading;
using System.Text;

public class LightHttpController : MonoBehaviour
{
    [SerializeField] private int port = 12000;
    [SerializeField] private Light targetLight0;
    [SerializeField] private Light targetLight1;
    [SerializeField] private Light targetLight2;
    [SerializeField] private Light targetLight3;
    [SerializeField] private Light targetLight4;
    [SerializeField] private Light targetLight5;
    [SerializeField] private Light targetLight6;

    private Color lightColor = Color.blue;
    private HttpListener listener;
    private Thread listenerThread;
    private bool lightUpdate = false;

    void Start()
    {
        // Only light 0 falls back to a Light on this object; the other six must be assigned in the
        // inspector.
        if (targetLight0 == null)
        {
            targetLight0 = GetComponent<Light>();
        }

        StartServer();
    }

    void FixedUpdate()
    {
        if (lightUpdate == false)
        {
            targetLight0.color = lightColor;
            targetLight1.color = lightColor;
            targetLight2.color = lightColor;
            targetLight3.color = lightColor;
            targetLight4.color = lightColor;
            targetLight5.color = lightColor;
            targetLight6.color = lightColor;

            targetLight0.enabled = true;
            targetLight1.enabled = true;
            targetLight2.enabled = true;
            targetLight3.enabled = true;
            targetLight4.enabled = true;
            targetLight5.enabled = true;
            targetLight6.enabled = true;

            lightUpdate = true;
        }

    }

    void StartServer()
    {
        listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.AuthenticationSchemes = AuthenticationSchemes.Anonymous;
        // A client that hangs up before its answer is written must not end HandleRequests.
        listener.IgnoreWriteExceptions = true;
        listener.Start();

        listenerThread = new Thread(HandleRequests);
        listenerThread.Start();

        Debug.Log($"Server started on http://127.0.0.1:{port}/");
    }

    void HandleRequests()
    {
        while (listener.IsListening)
        {
            try
            {
                // GetContext blocks until a request arrives, so requests are handled one at a time
                // on this thread.
                var context = listener.GetContext();
                ProcessRequest(context);
            }
            catch (HttpListenerException)
            {
                // Stopping the listener makes GetContext throw this exception, which ends the
                // loop.
                break;
            }
        }
    }

    void ProcessRequest(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;

        response.AddHeader("Access-Control-Allow-Origin", "*");
        response.AddHeader("Access-Control-Allow-Methods", "GET");

        if (request.HttpMethod == "GET")
        {
            Debug.Log(request.Url.AbsolutePath);
            // Example: GET /red sets red, GET /white sets white, and any other path, including /,
            // sets green.
            switch (request.Url.AbsolutePath)
            {
                case "/red":
                    lightColor = Color.red;
                    break;
                case "/white":
                    lightColor = Color.white;
                    break;
                default:
                    lightColor = Color.green;
                    Debug.Log(lightColor);
                    break;
            }
            // Clearing the flag asks the next FixedUpdate to push lightColor to the lights.
            lightUpdate = false;

            var json = $"{{\"status\": \"OK\"}}";
            SendJsonResponse(response, json);
        }
        else
        {
            // Only non-GET methods reach this branch, so every GET path answers 200 with status
            // OK.
            SendErrorResponse(response, "Endpoint not found", 404);
        }
    }

    void SendJsonResponse(HttpListenerResponse response, string json, int statusCode = 200)
    {
        var buffer = Encoding.UTF8.GetBytes(json);
        response.ContentType = "application/json";
        response.ContentLength64 = buffer.Length;
        response.StatusCode = statusCode;
        // Disposing the output stream finishes the response, and ContentLength64 must match the
        // byte count written.
        using (var output = response.OutputStream)
        {
            output.Write(buffer, 0, buffer.Length);
        }
    }

    void SendErrorResponse(HttpListenerResponse response, string message, int statusCode = 400)
    {
        // Wraps the message in a JSON error object and sends it with the given status, which is
        // 400 unless the caller passes another.
        var json = $"{{\"status\": \"ERROR\", \"message\": \"{message}\"}}";
        SendJsonResponse(response, json, statusCode);
    }

    void OnDestroy()
    {
        if (listener != null && listener.IsListening)
        {
            listener.Stop();
        }
        if (listenerThread != null && listenerThread.IsAlive)
        {
            listenerThread.Abort();
        }
    }
}
