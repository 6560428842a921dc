// Stand-in of the Unity engine: the player loop (Player, not a Unity class, driven by the host and tests),
// Time, coroutines and Invoke timers, scene loading (SceneManager, AsyncOperation), 2D physics and Input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Player
    {
        // An Invoke timer (method, at, rate) or a coroutine (it, wait, at, frame).
        internal sealed class Job
        {
            internal MonoBehaviour owner;
            internal string method;
            internal IEnumerator it;
            internal object wait;
            internal float at, rate;
            internal int frame;
            internal bool done;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Job> invokes = new List<Job>();
        internal static readonly List<Job> routines = new List<Job>();
        internal static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
        internal static bool building;
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame = -1, fixedTime;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        // Start, fixed steps with physics, Update, Invoke timers, coroutines, then end-of-frame destroys.
        public static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            float dt = lastFrame < 0 ? 1f / 60 : (float)Math.Clamp(now - lastFrame, 0.0001, 0.1);
            lastFrame = now;
            Time.deltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            Input.BeginFrame();
            Loads();
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.isOn && !mb.started && !mb.destroyed)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            for (fixedTime += dt; fixedTime >= Time.fixedDeltaTime; fixedTime -= Time.fixedDeltaTime)
            {
                Time.deltaTime = Time.fixedDeltaTime;
                Each("FixedUpdate");
                PhysicsStep();
            }
            Time.deltaTime = dt;
            Each("Update");
            foreach (Job t in invokes.Where(t => !t.done && t.at <= Time.time).ToArray())
            {
                t.done = t.owner.destroyed || t.rate <= 0;
                t.at += t.rate;
                if (t.owner.destroyed)
                    continue;
                if (Method(t.owner.GetType(), t.method) == null)
                    Debug.LogError($"Trying to Invoke method: {t.owner.GetType().Name}.{t.method} couldn't be called.");
                Send(t.owner, t.method);
            }
            foreach (Job r in routines.ToArray())
            {
                // Only a destroyed owner ends a coroutine here, so deactivating its game object or
                // scene leaves it running, whereas Unity stops a behaviour's coroutines when its
                // game object is deactivated.
                r.done |= r.owner.destroyed;
                // Any yielded value other than WaitForSeconds or AsyncOperation resumes next
                // frame; StartRoutine hands back an unlinked Coroutine, so yielding one does not
                // wait for that coroutine to finish as it does in Unity.
                if (!r.done && Time.frameCount > r.frame && (r.wait is WaitForSeconds ? Time.time >= r.at : r.wait is not AsyncOperation op || op.isDone))
                    Step(r);
            }
            invokes.RemoveAll(t => t.done);
            routines.RemoveAll(r => r.done);
            while (destroyQueue.Count > 0)
            {
                Object o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
            Input.EndFrame();
        }

        // Frames paced to real time (about 60 a second) until the condition holds or the time is up.
        public static bool RunUntil(Func<bool> condition, float seconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.Elapsed.TotalSeconds >= seconds)
                    return false;
                double start = sw.Elapsed.TotalSeconds;
                Frame();
                double rest = 1.0 / 60 - (sw.Elapsed.TotalSeconds - start);
                if (rest > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
            return true;
        }

        public static void Run(float seconds) => RunUntil(() => false, seconds);

        public static GameObject Find(string path)
        {
            string[] parts = path.Split('/', 2);
            return objects.Where(g => g.transform.parent == null && g.name == parts[0])
                .Select(g => parts.Length == 1 ? g.transform : g.transform.Find(parts[1])).FirstOrDefault(t => t != null)?.gameObject;
        }

        public static void Click(GameObject go, bool right = false)
        {
            var data = new PointerEventData { button = right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left, position = Input.mousePosition };
            Dispatch<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            Dispatch<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            Dispatch<IPointerClickHandler>(go, h => h.OnPointerClick(data));
        }

        public static void Drag(GameObject go)
        {
            var data = new PointerEventData { position = Input.mousePosition };
            Dispatch<IBeginDragHandler>(go, h => h.OnBeginDrag(data));
            Dispatch<IDragHandler>(go, h => h.OnDrag(data));
            Dispatch<IEndDragHandler>(go, h => h.OnEndDrag(data));
        }

        // Makes go and its children a prefab-like asset, out of the scene.
        public static void Asset(GameObject go)
        {
            go.transform.parent?.children.Remove(go.transform);
            go.transform.parentValue = null;
            foreach (GameObject g in Tree(go))
            {
                g.isAsset = true;
                objects.Remove(g);
                behaviours.RemoveAll(b => b.gameObject == g);
            }
        }

        static void Dispatch<H>(GameObject go, Action<H> call)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is not H h || !go.activeInHierarchy || c.destroyed || (c is Behaviour b && !b.enabled))
                    continue;
                try
                {
                    call(h);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        static List<GameObject> Tree(GameObject g) => g.transform.children.SelectMany(t => Tree(t.gameObject)).Prepend(g).ToList();

        internal static IEnumerable<T> FindAll<T>() where T : Object =>
            objects.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.components.Cast<Object>().Prepend(g)).OfType<T>();

        internal static void RefreshTree(GameObject g)
        {
            if (building)
                return;
            foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray())
                mb.Refresh();
            foreach (Transform t in g.transform.children.ToArray())
                RefreshTree(t.gameObject);
        }

        // A message by name, whatever its access, on the class or its bases.
        static MethodInfo Method(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                methods[(type, name)] = m;
            }
            return m;
        }

        internal static void Send(MonoBehaviour mb, string message, object arg = null)
        {
            MethodInfo m = Method(mb.GetType(), message);
            try
            {
                m?.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static void Each(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.isOn && mb.started)
                    Send(mb, message);
            }
        }

        internal static Coroutine StartRoutine(MonoBehaviour mb, IEnumerator it)
        {
            if (!mb.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{mb.name}' is inactive!");
                return null;
            }
            var r = new Job { owner = mb, it = it };
            routines.Add(r);
            Step(r);
            return new Coroutine();
        }

        // Runs a coroutine to its next yield: null (next frame), WaitForSeconds or AsyncOperation.
        static void Step(Job r)
        {
            try
            {
                r.done = !r.it.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                r.done = true;
            }
            r.frame = Time.frameCount;
            r.wait = r.done ? null : r.it.Current;
            r.at = Time.time + ((r.wait as WaitForSeconds)?.seconds ?? 0);
        }

        // Scene loads rise to 0.9 over three frames; the first one activates once allowed.
        static void Loads()
        {
            loads.ForEach(op => op.progress = Math.Min(0.9f, op.progress + 0.3f));
            while (loads.Count > 0 && loads[0].progress >= 0.9f && loads[0].allowSceneActivation)
            {
                AsyncOperation op = loads[0];
                loads.RemoveAt(0);
                LoadScene(op.scene);
                op.Complete();
            }
        }

        // Destroys the objects not kept by DontDestroyOnLoad, builds the scene, then wakes it.
        internal static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been registered.");
                return;
            }
            foreach (GameObject g in objects.Where(g => g.transform.parent == null && !g.keep).ToArray())
                DestroyNow(g);
            building = true;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            behaviours.ToArray().ToList().ForEach(mb => mb.Refresh());
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed || o is Transform)
                return;
            List<GameObject> tree = o is GameObject g ? Tree(g) : new List<GameObject>();
            List<MonoBehaviour> mbs = o is MonoBehaviour one ? new List<MonoBehaviour> { one } : tree.SelectMany(x => x.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour mb in mbs.Where(mb => mb.isOn))
            {
                mb.isOn = false;
                Send(mb, "OnDisable");
            }
            foreach (MonoBehaviour mb in mbs.Where(mb => mb.awoken))
                Send(mb, "OnDestroy");
            o.destroyed = true;
            if (o is Component c)
                c.gameObject.components.Remove(c);
            tree.FirstOrDefault()?.transform.parent?.children.Remove(tree[0].transform);
            foreach (GameObject x in tree)
            {
                x.destroyed = true;
                objects.Remove(x);
                x.components.ForEach(xc => xc.destroyed = true);
            }
            behaviours.RemoveAll(b => b.destroyed);
        }

        // Bodies move by velocity (or to their MovePosition); triggers report starting and stopping to
        // overlap when one side is a trigger and one side has a body.
        static void PhysicsStep()
        {
            var cols = new List<Collider2D>();
            foreach (GameObject g in objects.Where(g => g.activeInHierarchy).ToArray())
            {
                foreach (Rigidbody2D rb in g.components.OfType<Rigidbody2D>())
                {
                    g.transform.position = rb.move ?? (Vector2)g.transform.position + rb.velocity * Time.fixedDeltaTime;
                    rb.move = null;
                }
                cols.AddRange(g.components.OfType<Collider2D>().Where(c => c.enabled));
            }
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
            {
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    Rigidbody2D ra = Body(a), rb = Body(b);
                    if ((a.isTrigger || b.isTrigger) && (ra != null || rb != null) && ra != rb
                        && Vector2.Distance(a.transform.position, b.transform.position) < a.radius + b.radius)
                        now.Add((a, b));
                }
            }
            foreach ((Collider2D a, Collider2D b) in touching.Where(p => !now.Contains(p)).ToList())
                Trigger(a, b, "OnTriggerExit2D");
            foreach ((Collider2D a, Collider2D b) in now.Where(p => !touching.Contains(p)).ToList())
                Trigger(a, b, "OnTriggerEnter2D");
            touching = now;
        }

        static Rigidbody2D Body(Component c)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
            {
                if (t.GetComponent<Rigidbody2D>() is Rigidbody2D rb)
                    return rb;
            }
            return null;
        }

        static void Trigger(Collider2D a, Collider2D b, string message)
        {
            foreach ((Collider2D self, Collider2D other) in new[] { (a, b), (b, a) })
            {
                foreach (MonoBehaviour mb in self.gameObject.components.OfType<MonoBehaviour>().Where(mb => mb.awoken && !mb.destroyed).ToArray())
                    Send(mb, message, other);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string scene;

        public float progress { get; internal set; }
        public bool isDone { get; private set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            progress = 1;
            isDone = true;
            try
            {
                completed?.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, RightControl
    }

    // The device: set by the host's device lines or by tests; presses show in the next frame only.
    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly bool[] buttons = new bool[3];
        static HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysNext = new HashSet<KeyCode>();
        static HashSet<int> downs = new HashSet<int>(), downsNext = new HashSet<int>(), ups = new HashSet<int>(), upsNext = new HashSet<int>();

        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// An axis never set reads 0 here, whereas Unity throws for an axis name that is not set up
        /// in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0;
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static bool GetMouseButton(int button) => buttons[button];
        public static bool GetMouseButtonDown(int button) => downs.Contains(button);
        public static bool GetMouseButtonUp(int button) => ups.Contains(button);
        public static void SetAxis(string name, float value) => axes[name] = value;
        public static void PressKey(KeyCode key) => keysNext.Add(key);
        public static void SetMouse(float x, float y) => mousePosition = new Vector3(x, y, 0);

        public static void SetMouseButton(int button, bool down)
        {
            if (buttons[button] != down)
                (down ? downsNext : upsNext).Add(button);
            buttons[button] = down;
        }

        internal static void BeginFrame()
        {
            (keys, keysNext) = (keysNext, keys);
            (downs, downsNext) = (downsNext, downs);
            (ups, upsNext) = (upsNext, ups);
        }

        internal static void EndFrame()
        {
            keys.Clear();
            downs.Clear();
            ups.Clear();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            // An unregistered name is still queued; LoadScene later logs the error and the
            // operation completes anyway, whereas Unity logs at once and returns null.
            var op = new AsyncOperation { scene = sceneName };
            Player.loads.Add(op);
            return op;
        }

        // At once, unlike Unity's next frame.
        public static void LoadScene(string sceneName) => Player.LoadScene(sceneName);
    }
}
