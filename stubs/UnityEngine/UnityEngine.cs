// Stand-in for the Unity engine: the objects, lifecycle, coroutines, web requests and JSON that src/ calls,
// and a frame loop for the host. No renderer: a VideoPlayer only says it is prepared and playing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// The host's side of the engine: runs frames over every object made so far.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// One frame: Start once before a behaviour's first frame, Update, then the coroutines that were waiting.
        public static void RunFrame()
        {
            Coroutine[] waiting = coroutines.ToArray();
            foreach (GameObject gameObject in objects.Where(o => o.activeSelf).ToArray())
            {
                foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray())
                {
                    behaviour.RunFrame();
                }
            }
            foreach (Coroutine coroutine in waiting)
            {
                coroutine.Step();
            }
            coroutines.RemoveAll(c => c.done);
        }

        /// Unloads every object and coroutine, so that the host starts afresh.
        public static void Clear()
        {
            objects.Clear();
            coroutines.Clear();
        }
    }

    public class Object
    {
        /// No scene is loaded here, so every object is kept already.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string name;
        public readonly Transform transform;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// Creates the component on this object and calls its Awake.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();

        public void SetParent(Transform parent)
        {
            parent.children.Add(this);
        }

        /// A direct child by name, or null.
        public Transform Find(string name)
        {
            return children.Find(child => child.gameObject.name == name);
        }
    }

    public class MonoBehaviour : Component
    {
        private bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            coroutine.Step();
            Engine.coroutines.Add(coroutine);
            return coroutine;
        }

        internal void RunFrame()
        {
            if (!started)
            {
                started = true;
                Call("Start");
            }
            Call("Update");
        }

        /// Calls a lifecycle method that the script declares; an exception is logged, as the engine does.
        internal void Call(string method)
        {
            try
            {
                GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }

    /// Runs up to each yield; resumes on a later frame once what it yielded (a frame, a request, a coroutine) is done.
    public class Coroutine
    {
        private readonly IEnumerator routine;
        internal bool done;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }

        internal void Step()
        {
            if (done || routine.Current is Coroutine { done: false } || routine.Current is AsyncOperation { isDone: false })
            {
                return;
            }
            try
            {
                done = !routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.Log(e);
                done = true;
            }
        }
    }

    public class AsyncOperation
    {
        private readonly Task task;

        internal AsyncOperation(Task task)
        {
            this.task = task;
        }

        public bool isDone => task.IsCompleted;
    }

    public class Canvas : Component
    {
    }

    public class Texture
    {
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        Android,
        IPhonePlayer
    }

    public static class Application
    {
        /// Set by UNITY_PLATFORM (a RuntimePlatform name); a desktop player when unset.
        public static RuntimePlatform platform =>
            Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), out RuntimePlatform value) ? value : RuntimePlatform.LinuxPlayer;

        /// Stands in for the store: prints the URL it was asked to open.
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(json, options);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class RawImage : Component
    {
        public Texture texture;
    }

    public class Text : Component
    {
        public string text;
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        Url
    }

    /// No decoder: Prepare makes it prepared with a texture to show, Play makes it playing.
    public class VideoPlayer : Component
    {
        public bool playOnAwake;
        public bool isLooping;
        public VideoSource source;
        public string url;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public Texture texture { get; private set; }

        public void Prepare()
        {
            texture ??= new Texture();
            isPrepared = true;
        }

        public void Play()
        {
            isPlaying = true;
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text;
    }

    /// A real HTTP GET. UNITY_WEB_BASE, when set, replaces the scheme, host and port of every request.
    public class UnityWebRequest
    {
        private static readonly HttpClient client = new HttpClient();
        private string url;
        public bool isNetworkError;
        public bool isHttpError;
        public string error;
        public DownloadHandler downloadHandler = new DownloadHandler();

        public static UnityWebRequest Get(string uri)
        {
            string webBase = Environment.GetEnvironmentVariable("UNITY_WEB_BASE");
            return new UnityWebRequest { url = string.IsNullOrEmpty(webBase) ? uri : webBase.TrimEnd('/') + new Uri(uri).PathAndQuery };
        }

        /// Drops the answer, as the engine releases its buffers.
        public void Dispose()
        {
            downloadHandler = null;
        }

        public AsyncOperation SendWebRequest()
        {
            return new AsyncOperation(Task.Run(Send));
        }

        private async Task Send()
        {
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                downloadHandler.text = await response.Content.ReadAsStringAsync();
                isHttpError = (int)response.StatusCode >= 400;
                error = isHttpError ? "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase : null;
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// ShowVideos only imports this namespace.
    public static class SceneManager
    {
    }
}
