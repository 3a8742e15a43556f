// Engine stand-in: the frame loop, scene loading and the engine's static services (SceneManager,
// Application, PlayerPrefs, Input, Resources, Debug). The host registers the scenes' builders with
// Engine.start and drives frames with Engine.step: real elapsed time in the host, virtual time in tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Invoke { public MonoBehaviour owner; public string method; public float due, rate; }

        internal static List<GameObject> roots = new List<GameObject>();
        public static bool running;
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Invoke> invokes = new List<Invoke>();
        internal static string[] sceneNames;
        internal static Action[] builders;
        internal static int activeScene, pendingScene = -1, frame;
        internal static float fixedTime;
        internal static Vector3? tapAt;
        internal static KeyCode? keyReleased;

        // forgets every object and clock, then loads scene 0
        public static void start(string[] names, Action[] sceneBuilders)
        {
            roots.Clear(); coroutines.Clear(); invokes.Clear();
            sceneNames = names; builders = sceneBuilders;
            Time.timeScale = 1; Time.time = 0; Time.realtimeSinceStartup = 0; fixedTime = 0; frame = 0;
            running = true;
            load(0);
        }

        public static GameObject prefab(string name) { return new GameObject(name, false); }

        // a mouse press or a released key for the next frame
        public static void tap(Vector3 position) { tapAt = position; }
        public static void keyUp(KeyCode key) { keyReleased = key; }

        public static IEnumerable<GameObject> all()
        {
            List<GameObject> list = new List<GameObject>();
            Stack<GameObject> todo = new Stack<GameObject>();
            for (int i = roots.Count - 1; i >= 0; i--) todo.Push(roots[i]);
            while (todo.Count > 0)
            {
                GameObject go = todo.Pop();
                list.Add(go);
                for (int i = go.transform.children.Count - 1; i >= 0; i--) todo.Push(go.transform.children[i].gameObject);
            }
            return list;
        }

        public static List<MonoBehaviour> behaviours(bool activeOnly)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in all())
                if (!activeOnly || go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
            return list;
        }

        // calls a method by name, private ones too, on every behaviour that has it
        public static void send(string method, params object[] args)
        {
            foreach (MonoBehaviour b in behaviours(false)) call(b, method, args);
        }

        internal static void call(MonoBehaviour b, string method, params object[] args)
        {
            if (b.destroyed) return;
            MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null) m.Invoke(b, args);
        }

        internal static void awake(MonoBehaviour b)
        {
            if (b.awoken) return;
            b.awoken = true;
            call(b, "Awake");
        }

        internal static void destroy(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                // Every behaviour gets OnDestroy here, even on objects that were never active,
                // unlike Unity, which calls it only for objects that were once active.
                if (c is MonoBehaviour) call((MonoBehaviour)c, "OnDestroy");
                c.destroyed = true;
            }
            foreach (Transform child in go.transform.children.ToArray()) destroy(child.gameObject);
        }

        // one frame: Start, FixedUpdate steps, Update, coroutines, invokes, OnGUI, then a pending scene load
        public static void step(float dt)
        {
            frame++;
            Time.realtimeSinceStartup += dt;
            Time.time += dt * Time.timeScale;
            foreach (MonoBehaviour b in behaviours(true))
                if (!b.started && !b.destroyed) { b.started = true; call(b, "Start"); }
            while (fixedTime + 0.02f <= Time.time)
            {
                fixedTime += 0.02f;
                foreach (MonoBehaviour b in behaviours(true)) call(b, "FixedUpdate");
            }
            foreach (MonoBehaviour b in behaviours(true)) if (b.started) call(b, "Update");
            foreach (Coroutine c in coroutines.ToArray())
                if (coroutines.Contains(c) && c.frame < frame && c.wakeAt <= Time.time) resume(c);
            foreach (Invoke i in invokes.ToArray())
            {
                while (invokes.Contains(i) && i.due <= Time.time && !i.owner.destroyed)
                {
                    i.due += i.rate;
                    call(i.owner, i.method);
                }
            }
            invokes.RemoveAll(i => i.owner.destroyed);
            // OnGUI runs once a frame here, while Unity calls it at least twice a frame, for
            // layout and repaint, and again for each input event.
            foreach (MonoBehaviour b in behaviours(true)) call(b, "OnGUI");
            tapAt = null; keyReleased = null;
            if (pendingScene >= 0 && running)
            {
                int index = pendingScene;
                pendingScene = -1;
                load(index);
            }
        }

        internal static void resume(Coroutine c)
        {
            if (c.owner.destroyed || !c.routine.MoveNext())
            {
                coroutines.Remove(c);
                return;
            }
            WaitForSeconds wait = c.routine.Current as WaitForSeconds;
            c.wakeAt = Time.time + (wait == null ? 0 : wait.seconds);
            c.frame = frame;
        }

        static void load(int index)
        {
            foreach (GameObject go in roots.ToArray())
                if (!go.keep) { roots.Remove(go); destroy(go); }
            coroutines.RemoveAll(c => c.owner.destroyed);
            invokes.RemoveAll(i => i.owner.destroyed);
            activeScene = index;
            builders[index]();
            // Awake reaches behaviours on inactive objects too, unlike Unity, which holds it back
            // until the object first becomes active.
            foreach (MonoBehaviour b in behaviours(false)) awake(b);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        // takes effect at the end of the frame
        public static void LoadScene(string sceneName) { Engine.pendingScene = Array.IndexOf(Engine.sceneNames, sceneName); }
        public static void LoadScene(int sceneBuildIndex) { Engine.pendingScene = sceneBuildIndex; }
        public static Scene GetActiveScene() { return new Scene { buildIndex = Engine.activeScene }; }
    }
}

namespace UnityEngine
{
    public enum RuntimePlatform { Android = 11 }
    public enum KeyCode { Escape = 27 }

    public static class Application
    {
        // the platform the game ships for, so Back works
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        // GOBANG_DATA, so that two instances on one machine keep apart
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GOBANG_DATA");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Gobang");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // OnApplicationQuit to every behaviour, then every object goes and the loop ends
        public static void Quit()
        {
            if (!Engine.running) return;
            Engine.running = false;
            Engine.send("OnApplicationQuit");
            foreach (GameObject go in Engine.roots.ToArray()) Engine.destroy(go);
            Engine.roots.Clear();
        }
    }

    // persisted as JSON in Application.persistentDataPath
    public static class PlayerPrefs
    {
        static string loadedFrom;
        static Dictionary<string, string> values;

        static Dictionary<string, string> prefs()
        {
            string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            if (loadedFrom != file)
            {
                loadedFrom = file;
                values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
            }
            return values;
        }

        static void set(string key, string value)
        {
            prefs()[key] = value;
            // Every set rewrites the file at once, unlike Unity, which keeps changes in memory
            // until Save or quitting.
            File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values));
        }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            string v;
            return prefs().TryGetValue(key, out v) ? v : defaultValue;
        }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            int v;
            // Values are stored as text, so GetInt parses a SetString value and GetString returns
            // a SetInt one. Unity keeps the types apart and gives the default.
            return int.TryParse(GetString(key, null), out v) ? v : defaultValue;
        }
        public static void SetString(string key, string value) { set(key, value); }
        public static void SetInt(string key, int value) { set(key, value.ToString()); }
    }

    public static class Input
    {
        /// <summary>
        /// Between taps this gives the zero vector, unlike Unity, which reports the pointer
        /// position every frame.
        /// </summary>
        public static Vector3 mousePosition { get { return Engine.tapAt ?? new Vector3(); } }
        public static bool GetMouseButtonDown(int button) { return button == 0 && Engine.tapAt != null; }
        public static bool GetKeyUp(KeyCode key) { return Engine.keyReleased == key; }
    }

    public static class Resources
    {
        // a Texture2D for Resources/path.png beside the build, null where there is none
        public static Object Load(string path)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
            return File.Exists(file) ? new Texture2D { name = path } : null;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }
}
