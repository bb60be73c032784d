// Stand-in for the Unity engine: only the members the scripts call, plus EngineHost, this stand-in's
// own host side (scene count, scene builder, frames). It draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static void DontDestroyOnLoad(Object o) => ((o as GameObject) ?? ((Component)o).gameObject).keep = true;
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform;
        internal bool keep;
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            EngineHost.Objects.Add(this);
            transform = new Transform { gameObject = this };
            components.Add(transform);
        }

        public bool activeSelf => _active;

        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            _active = value;
            EngineHost.Sync();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            EngineHost.Sync();
            return component;
        }

        /// <summary>
        /// Any tag matches here, even one never declared; Unity throws for a tag that is not
        /// defined in the project.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineHost.Objects.Where(x => x.tag == tag && x.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        /// <summary>
        /// A plain field that does not follow the parent, unlike Unity, where moving a parent moves
        /// its children's world positions.
        /// </summary>
        public Vector3 position;
        public Transform parent;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started;

        /// <summary>
        /// Returns nothing here; Unity's StartCoroutine returns a Coroutine handle.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            EngineHost.Routine item = new EngineHost.Routine { Owner = this, Body = routine };
            EngineHost.Routines.Add(item);
            EngineHost.Resume(item);
        }

        internal void Send(string message) => GetType()
            .GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public class Animation : Behaviour
    {
        /// <summary>
        /// Both overloads do nothing in this stub, so no clip or animation event runs; Unity plays
        /// the clip.
        /// </summary>
        public void Play() { }

        public void Play(string clip) { }
    }

    public class WaitForSeconds
    {
        public readonly float Seconds;

        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public static class Time
    {
        /// <summary>
        /// A settable field that EngineHost.Frame writes each frame; Unity's Time.deltaTime is
        /// read-only.
        /// </summary>
        public static float deltaTime;
        public static float timeScale = 1f;
    }

    public static class Application
    {
        /// <summary>
        /// A settable field, which the tests point at a temporary folder; Unity's
        /// persistentDataPath is read-only.
        /// </summary>
        public static string persistentDataPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LevelGame");
    }

    /// <summary>
    /// The stand-in's own host side: what the engine does between the scripts' messages.
    /// </summary>
    public static class EngineHost
    {
        public const float FrameTime = 1f / 60f;
        public static int SceneCount;
        public static Action<int> BuildScene;
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static int ActiveScene, PendingScene = -1;
        internal static readonly List<Routine> Routines = new List<Routine>();
        private static bool _building, _inFrame;

        internal class Routine
        {
            public MonoBehaviour Owner;
            public IEnumerator Body;
            public float Wait;
        }

        private static IEnumerable<MonoBehaviour> Scripts =>
            Objects.SelectMany(x => x.components).OfType<MonoBehaviour>().ToArray();

        /// <summary>Awake, OnEnable and OnDisable for every script whose object changed state.</summary>
        internal static void Sync()
        {
            if (_building)
            {
                return;
            }
            foreach (MonoBehaviour script in Scripts)
            {
                bool live = !script.destroyed && script.gameObject.activeInHierarchy;
                if (live && !script.awoken)
                {
                    script.awoken = true;
                    script.Send("Awake");
                }
                if (live == script.live)
                {
                    continue;
                }
                script.live = live;
                if (!live)
                {
                    Routines.RemoveAll(x => x.Owner == script);
                }
                script.Send(live ? "OnEnable" : "OnDisable");
            }
        }

        internal static void Resume(Routine routine)
        {
            if (!routine.Body.MoveNext())
            {
                Routines.Remove(routine);
                return;
            }
            routine.Wait = (routine.Body.Current as WaitForSeconds)?.Seconds ?? 0f;
        }

        /// <summary>One frame: Start, Update, then the coroutines; a scene load asked for meanwhile follows it.</summary>
        public static void Frame()
        {
            Time.deltaTime = FrameTime * Time.timeScale;
            Routine[] routines = Routines.ToArray();
            _inFrame = true;
            foreach (MonoBehaviour script in Scripts.Where(x => x.live && x.enabled))
            {
                if (!script.started)
                {
                    script.started = true;
                    script.Send("Start");
                }
                if (script.live && script.enabled)
                {
                    script.Send("Update");
                }
            }
            foreach (Routine routine in routines.Where(x => Routines.Contains(x)))
            {
                if ((routine.Wait -= Time.deltaTime) <= 0f)
                {
                    Resume(routine);
                }
            }
            _inFrame = false;
            if (PendingScene >= 0)
            {
                Load();
            }
        }

        internal static void Load()
        {
            GameObject[] gone = Objects.Where(x => !x.keep).ToArray();
            foreach (GameObject item in gone)
            {
                item.destroyed = true;
                item.components.ForEach(x => x.destroyed = true);
            }
            Sync();
            foreach (GameObject item in gone)
            {
                item.components.OfType<MonoBehaviour>().ToList().ForEach(x => x.Send("OnDestroy"));
                Objects.Remove(item);
            }
            ActiveScene = PendingScene;
            PendingScene = -1;
            _building = true;
            BuildScene(ActiveScene);
            _building = false;
            Sync();
        }

        internal static void RequestLoad(int index)
        {
            PendingScene = index;
            if (!_inFrame)
            {
                Load();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Button : Behaviour
    {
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
        public static int sceneCountInBuildSettings => EngineHost.SceneCount;

        public static Scene GetActiveScene() => new Scene { buildIndex = EngineHost.ActiveScene };

        /// <summary>
        /// Called outside a frame, this stub loads the scene at once; Unity completes LoadScene
        /// only in the next frame.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => EngineHost.RequestLoad(sceneBuildIndex);
    }
}
