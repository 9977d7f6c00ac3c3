// Stand-in for the Unity engine's player loop (UnityEngine, UnityEngine.SceneManagement): scenes, frames, time, input
// and the message calls to scripts. Engine is this stand-in's own entry point, called by the example and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame lasts exactly 0.02 seconds of real time here, so Run(0.5) plays 25 frames;
        /// in Unity, frame length depends on the device.
        /// </summary>
        public const float FrameTime = 0.02f;

        // The scene list: each entry builds its scene's objects with new GameObject.
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        public static readonly List<Func<bool>> updaters = new List<Func<bool>>();
        internal static List<GameObject> roots = new List<GameObject>(), kept = new List<GameObject>();
        internal static List<Coroutine> routines = new List<Coroutine>();
        internal static string sceneName;
        internal static double time, realTime, fixedTime;
        internal static int frame;
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static List<(GameObject target, double at)> destroys = new List<(GameObject, double)>();
        static AsyncOperation loading;
        static bool building;
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // Loads a scene at once, as the player does with the first scene.
        public static void Load(string name)
        {
            foreach (GameObject g in roots.ToList()) Kill(g);
            sceneName = name;
            Console.WriteLine("scene " + name);
            building = true;
            scenes[name]();
            building = false;
            foreach (GameObject g in roots.ToList()) Awaken(g);
            Flush();
        }

        // Clears every object, kept ones too, restores the time scales and restarts the random seed.
        public static void Reset(int seed = 1)
        {
            foreach (GameObject g in roots.Concat(kept).ToList()) Kill(g);
            routines.Clear(); destroys.Clear(); updaters.Clear(); keysDown.Clear();
            loading = null;
            Physics2D.Reset();
            Time.timeScale = 1; Time.fixedDeltaTime = 0.02f;
            Random.generator = new System.Random(seed);
        }

        // Makes an object a prefab: in no scene, not found, not updated.
        public static GameObject Prefab(GameObject g)
        {
            roots.Remove(g);
            return g;
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / FrameTime); i++) Frame();
        }

        // Presses a key during one frame.
        public static void Press(KeyCode key)
        {
            keysDown.Add(key);
            Frame();
        }

        // Presses Mouse0 for one frame and clicks the active object at the path.
        public static void Click(string path)
        {
            GameObject target = GameObject.Find(path);
            keysDown.Add(KeyCode.Mouse0);
            Frame(target);
        }

        public static void ApplicationPause(bool paused)
        {
            foreach (MonoBehaviour b in Behaviours()) Send(b, "OnApplicationPause", paused);
        }

        public static void Frame(GameObject clicked = null)
        {
            frame++;
            realTime += FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            time += Time.deltaTime;
            foreach (MonoBehaviour b in Behaviours().Where(b => b.enabled && !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            // Fixed steps, each FixedUpdate then the physics step, as often as they fit the scaled frame time.
            while (Time.timeScale > 0 && fixedTime + Time.fixedDeltaTime <= time + 1e-6)
            {
                fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (MonoBehaviour b in Behaviours().Where(b => b.enabled)) Send(b, "FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
            }
            Time.deltaTime = FrameTime * Time.timeScale;
            if (clicked) Click(clicked);
            foreach (MonoBehaviour b in Behaviours().Where(b => b.enabled)) Send(b, "Update");
            foreach (Func<bool> u in updaters.ToList()) if (!u()) updaters.Remove(u);
            foreach (Coroutine c in routines.ToList())
                if (!c.done && !c.endOfFrame && c.frame < frame && time >= c.until - 1e-6) c.Step();
            foreach (MonoBehaviour b in Behaviours().Where(b => b.enabled)) Send(b, "LateUpdate");
            foreach (Coroutine c in routines.Where(c => c.endOfFrame && !c.done).ToList())
            {
                c.endOfFrame = false;
                c.Step();
            }
            routines.RemoveAll(c => c.done);
            if (loading != null && loading.Advance()) { Load(loading.scene); loading = null; }
            Flush();
            keysDown.Clear();
        }

        static void Click(GameObject target)
        {
            // Here the named object is clicked directly, with no pointer position or raycast as in
            // Unity's event system; a Button takes precedence over an EventTrigger, which takes
            // precedence over OnMouseDown on an enabled collider.
            if (target.GetComponent<UI.Button>() is UI.Button button) button.onClick.Invoke();
            else if (target.GetComponent<EventSystems.EventTrigger>() is EventSystems.EventTrigger trigger)
                foreach (var entry in trigger.triggers) entry.callback.Invoke(new EventSystems.BaseEventData());
            else if (target.components.OfType<Collider2D>().Any(c => c.enabled))
                Send(target, "OnMouseDown");
        }

        internal static AsyncOperation StartLoad(string scene, int frames)
        {
            return loading = new AsyncOperation(scene, frames);
        }

        internal static void Destroy(GameObject target, float t) => destroys.Add((target, time + t));

        static void Flush()
        {
            foreach (var d in destroys.Where(d => time >= d.at - 1e-6).ToList())
            {
                destroys.Remove(d);
                Kill(d.target);
            }
        }

        static void Kill(GameObject g)
        {
            if (!g) return;
            StopCoroutines(g);
            foreach (GameObject o in Objects(g, true)) o.destroyed = true;
            if (g.transform.parent) g.transform.parent.children.Remove(g.transform);
            roots.Remove(g);
            kept.Remove(g);
        }

        internal static void StopCoroutines(GameObject g)
        {
            var owners = Objects(g, true).SelectMany(o => o.components).ToHashSet();
            foreach (Coroutine c in routines) if (owners.Contains(c.owner)) c.done = true;
        }

        // Awake for the scripts of an object, and its children, that are active and not yet awake.
        internal static void Awaken(GameObject g)
        {
            if (building) return;
            foreach (MonoBehaviour b in Objects(g).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList())
                if (!b.awake)
                {
                    b.awake = true;
                    Send(b, "Awake");
                }
        }

        internal static bool InScene(GameObject g) => roots.Contains(g.transform.root.gameObject) || kept.Contains(g.transform.root.gameObject);

        // The object and its children, depth first; active ones only unless all is set.
        internal static IEnumerable<GameObject> Objects(GameObject g, bool all = false)
        {
            if (!all && !g.activeSelf) yield break;
            yield return g;
            foreach (Transform child in g.transform.children.ToList())
                foreach (GameObject o in Objects(child.gameObject, all)) yield return o;
        }

        internal static IEnumerable<GameObject> Objects() => roots.Concat(kept).ToList().SelectMany(r => Objects(r));

        static List<MonoBehaviour> Behaviours() => Objects().SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();

        // Calls a script method by name, private or not; one returning IEnumerator runs as a coroutine.
        internal static void Send(MonoBehaviour b, string message, params object[] args)
        {
            if (!methods.TryGetValue((b.GetType(), message), out MethodInfo m))
                methods[(b.GetType(), message)] = m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null || !b.gameObject) return;
            object result;
            try { result = m.Invoke(b, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
            if (result is IEnumerator routine) b.StartCoroutine(routine);
        }

        // The message to every script on the object.
        internal static void Send(GameObject g, string message, params object[] args)
        {
            foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList()) Send(b, message, args);
        }
    }

    public static class Time
    {
        public static float timeScale = 1, fixedDeltaTime = 0.02f;
        public static float deltaTime { get; internal set; }
        public static float time => (float)Engine.time;
    }

    public enum KeyCode { Escape, Mouse0, UpArrow, RightShift }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
    }

    public static class Application
    {
        /// <summary>
        /// This is the program's base folder here; Unity gives a per-platform user data folder.
        /// </summary>
        public static string persistentDataPath => AppContext.BaseDirectory;
        public static void LoadLevel(string name) => Engine.StartLoad(name, 0);
    }

    public class AsyncOperation
    {
        internal readonly string scene;
        int frames;
        public float progress { get; private set; }
        public bool isDone { get; private set; }

        internal AsyncOperation(string scene, int frames) { this.scene = scene; this.frames = frames; }

        // Progress grows to 0.9 over the frames, then the scene loads.
        internal bool Advance()
        {
            if (frames-- > 0) { progress = Math.Min(0.9f, progress + 0.1f); return false; }
            progress = 1;
            return isDone = true;
        }
    }

    public static class LayerMask
    {
        /// <summary>
        /// Only two names are known here, Players as layer 8 and Default as 0, and any other name
        /// gives -1; Unity reads layer names from the project's settings.
        /// </summary>
        public static int NameToLayer(string name) => name == "Players" ? 8 : name == "Default" ? 0 : -1;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.sceneName };
        /// <summary>
        /// With 9 frames, the first nine Advance calls raise progress by 0.1 each to 0.9, and the
        /// tenth loads the scene; counting the frame of the call, the load happens at the end of
        /// the tenth frame. In Unity, the time depends on the scene.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string name) => Engine.StartLoad(name, 9);
    }
}
