// A plain stand-in for the Unity player and editor, the host's part that no script calls: the build
// settings, a scene file's field assignment, the frame loop and a console in place of the player's
// window and the editor.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> destroys = new List<Object>();
        private static readonly ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
        internal static (string name, Action build)[] buildSettings;
        internal static int activeScene;
        internal static int? sceneToLoad;
        internal static bool quitRequested;
        internal static int frameCount;
        private static float fixedTime;

        /// <summary>True from Begin until the player has quit.</summary>
        public static bool isRunning { get; private set; }

        /// <summary>Takes the build settings, the scenes in order, and loads the first.</summary>
        public static void Begin(params (string name, Action build)[] scenes)
        {
            objects.Clear();
            coroutines.Clear();
            destroys.Clear();
            while (commands.TryDequeue(out _))
            {
            }
            Physics.Reset();
            RenderTexture.active = null;
            Time.time = 0f;
            Time.deltaTime = 0f;
            fixedTime = 0f;
            frameCount = 0;
            quitRequested = false;
            sceneToLoad = null;
            buildSettings = scenes;
            activeScene = 0;
            scenes[0].build();
            isRunning = true;
        }

        /// <summary>
        /// Runs frames in real time, about 60 a second, with console commands from standard input,
        /// until Application.Quit; then the program ends.
        /// </summary>
        public static void Run(params (string name, Action build)[] scenes)
        {
            Begin(scenes);
            var console = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    Command(line);
                }
            });
            console.IsBackground = true;
            console.Start();

            var clock = Stopwatch.StartNew();
            double last = 0;
            while (isRunning)
            {
                Thread.Sleep(Math.Max(0, (int)((last + 1.0 / 60 - clock.Elapsed.TotalSeconds) * 1000)));
                double now = clock.Elapsed.TotalSeconds;
                Frame((float)(now - last));
                last = now;
            }
            Environment.Exit(0);
        }

        /// <summary>What a scene file does: assigns a field by name, private [SerializeField] ones included.</summary>
        public static void SetField(object target, string field, object value)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, Members);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            throw new ArgumentException($"{target.GetType().Name} has no field {field}");
        }

        /// <summary>The object of that name in the scene, as the console names it.</summary>
        public static GameObject Find(string name)
        {
            return objects.FirstOrDefault(o => o.name == name);
        }

        /// <summary>A console command, carried out at the start of the next frame.</summary>
        public static void Command(string line)
        {
            commands.Enqueue(line);
        }

        /// <summary>One frame of deltaTime seconds, in Unity's order.</summary>
        public static void Frame(float deltaTime)
        {
            frameCount++;
            Time.time += deltaTime;
            Time.deltaTime = deltaTime;
            while (commands.TryDequeue(out string line))
            {
                Execute(line);
            }

            foreach (MonoBehaviour behaviour in Behaviours().Where(b => !b.started && b.enabled))
            {
                behaviour.started = true;
                Invoke(behaviour, "Start");
            }

            float frameTime = Time.time;
            while (fixedTime + Time.fixedDeltaTime <= frameTime)
            {
                fixedTime += Time.fixedDeltaTime;
                Time.time = fixedTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.started && b.enabled))
                {
                    Invoke(behaviour, "FixedUpdate");
                }
                Physics.Contacts();
            }
            Time.time = frameTime;
            Time.deltaTime = deltaTime;

            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.started && b.enabled))
            {
                Invoke(behaviour, "Update");
            }

            foreach (Coroutine coroutine in coroutines.ToList())
            {
                bool due = !(coroutine.wait is WaitForSeconds) || Time.time >= coroutine.resumeTime;
                if (Live(coroutine) && !(coroutine.wait is WaitForEndOfFrame) && coroutine.yieldFrame < frameCount && due)
                {
                    coroutine.Step();
                }
            }

            foreach (Camera camera in objects.ToList().Select(o => o.GetComponent<Camera>()))
            {
                if (camera != null && camera.enabled && camera.targetTexture != null)
                {
                    // Cameras draw nothing of the scene here, because the target texture is only
                    // filled with the background colour, whereas Unity renders the camera's view
                    // into it.
                    camera.targetTexture.Fill(camera.backgroundColor);
                }
            }

            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (Live(coroutine) && coroutine.wait is WaitForEndOfFrame)
                {
                    coroutine.Step();
                }
            }
            coroutines.RemoveAll(c => !Live(c));

            foreach (Object obj in destroys.ToList())
            {
                Remove(obj);
            }
            destroys.Clear();

            if (sceneToLoad is int index)
            {
                sceneToLoad = null;
                foreach (GameObject obj in objects.ToList())
                {
                    Remove(obj);
                }
                coroutines.Clear();
                Physics.Reset();
                activeScene = index;
                buildSettings[index].build();
            }

            if (quitRequested)
            {
                List<MonoBehaviour> all = Behaviours();
                all.ForEach(b => Invoke(b, "OnApplicationQuit"));
                // Quitting sends no OnDisable here, which Unity sends to enabled scripts between
                // OnApplicationQuit and OnDestroy.
                all.ForEach(b => Invoke(b, "OnDestroy"));
                isRunning = false;
            }
        }

        internal static void Destroy(Object obj)
        {
            destroys.Add(obj);
        }

        /// <summary>Sends a message to every MonoBehaviour of the object.</summary>
        internal static void Send(GameObject obj, string message, params object[] args)
        {
            foreach (MonoBehaviour behaviour in obj.components.OfType<MonoBehaviour>().ToList())
            {
                Invoke(behaviour, message, args);
            }
        }

        private static bool Live(Coroutine coroutine)
        {
            return !coroutine.done && !coroutine.owner.destroyed;
        }

        private static List<MonoBehaviour> Behaviours()
        {
            return objects.ToList().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        /// <summary>A component leaves its object; a GameObject leaves the scene with its children.</summary>
        private static void Remove(Object obj)
        {
            if (obj is GameObject gameObject && objects.Remove(gameObject))
            {
                gameObject.transform.parent?.children.Remove(gameObject.transform);
                foreach (Transform child in gameObject.transform.children.ToList())
                {
                    Remove(child.gameObject);
                }
                gameObject.components.ToList().ForEach(Remove);
            }
            else if (obj is Component component && component.gameObject.components.Remove(component) && component is MonoBehaviour behaviour)
            {
                behaviour.destroyed = true;
                // A destroyed script gets OnDestroy but no OnDisable here, unlike Unity, which
                // first calls OnDisable on an enabled script.
                Invoke(behaviour, "OnDestroy");
            }
        }

        /// <summary>Finds a message by name at any access level; an exception from it is logged.</summary>
        private static void Invoke(MonoBehaviour behaviour, string message, params object[] args)
        {
            for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, Members);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : args);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogError(e.InnerException);
                    }
                    return;
                }
            }
        }

        /// <summary>click, pick, select, menu and show; each prints its result.</summary>
        private static void Execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            if (words[0] == "show")
            {
                objects.ForEach(o => Console.WriteLine(Describe(o)));
                return;
            }
            GameObject target = words.Length > 1 ? Find(words[1]) : null;
            if (target == null)
            {
                Console.WriteLine($"Usage: click NAME | pick NAME N | select NAME | menu NAME ITEM | show (no object '{(words.Length > 1 ? words[1] : "")}')");
                return;
            }
            List<string> before = objects.Select(Describe).ToList();
            try
            {
                switch (words[0])
                {
                    case "click":
                        target.GetComponent<Button>().onClick.Invoke();
                        break;
                    case "pick":
                        target.GetComponent<TMP_Dropdown>().value = int.Parse(words[2]);
                        break;
                    case "select":
                        // Unity's editor calls OnDrawGizmosSelected on each scene-view repaint
                        // while the object stays selected, but here it runs once per select
                        // command.
                        Send(target, "OnDrawGizmosSelected");
                        break;
                    case "menu":
                        foreach (MonoBehaviour behaviour in target.components.OfType<MonoBehaviour>().ToList())
                        {
                            MethodInfo item = behaviour.GetType().GetMethods(Members)
                                .FirstOrDefault(m => m.GetCustomAttribute<ContextMenu>()?.menuItem == words[2]);
                            if (item != null)
                            {
                                item.Invoke(behaviour, null);
                                Invoke(behaviour, "OnValidate");
                                Console.WriteLine($"{target.name}: {behaviour.GetType().Name}.{item.Name} ran, then OnValidate");
                            }
                        }
                        break;
                    default:
                        Console.WriteLine($"Unknown command: {words[0]}");
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e is TargetInvocationException ? e.InnerException : e);
            }
            // The result: each object whose state the command changed.
            objects.Select(Describe).Except(before).ToList().ForEach(Console.WriteLine);
        }

        private static string Describe(GameObject obj)
        {
            Transform transform = obj.transform;
            var parts = new List<string>
            {
                $"{obj.name} position {transform.position} eulerAngles {transform.eulerAngles} parent {transform.parent?.name ?? "-"}"
            };
            foreach (Component component in obj.components)
            {
                switch (component)
                {
                    case Light light:
                        parts.Add($"light {light.color} {(light.enabled ? "on" : "off")}");
                        break;
                    case Camera camera:
                        parts.Add($"camera {(camera.enabled ? "on" : "off")}");
                        break;
                    case HingeJoint joint:
                        parts.Add($"motor targetVelocity {joint.motor.targetVelocity}");
                        break;
                    case Rigidbody body:
                        parts.Add($"kinematic {body.isKinematic}");
                        break;
                    case TextMeshProUGUI text:
                        parts.Add($"text \"{text.text.Replace("\n", "\\n")}\"");
                        break;
                    case TMP_Dropdown dropdown:
                        parts.Add($"dropdown value {dropdown.value}");
                        break;
                }
            }
            string[] scripts = obj.components.OfType<MonoBehaviour>().Select(b => b.GetType().Name).ToArray();
            parts.Add("scripts " + (scripts.Length == 0 ? "-" : string.Join(", ", scripts)));
            return string.Join(" | ", parts);
        }
    }
}
