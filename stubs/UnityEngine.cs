// Stand-in for the Unity engine's object model and player loop (not Unity's code): game objects,
// components, the life cycle the scripts rely on, coroutines, time and input, and Host, which
// plays the engine's part for a program that runs the scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    /// <summary>
    /// Object does not override == here, so a destroyed object still compares unequal to null; in
    /// Unity it compares equal to null once destroyed.
    /// </summary>
    public class Object
    {
        public string name;

        /// <summary>Clones the object's whole hierarchy; references inside it point to the copies.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
            GameObject copy = Clone(source, copies);
            copy.name = source.name + "(Clone)";
            foreach (var pair in copies)
                if (pair.Key is Component from && !(from is Transform))
                    for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
                        foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            object value = field.GetValue(from);
                            // Every instance field is copied, serialized or not, and arrays and
                            // lists are shared with the original; Unity's Instantiate copies only
                            // serialized fields and gives the clone its own arrays and lists.
                            field.SetValue(pair.Value, value != null && copies.TryGetValue(value, out object mapped) ? mapped : value);
                        }
            copy.transform.parent = parent;
            copy.transform.position = position;
            // The clone is always made active, even when cloned from an inactive prefab; in Unity
            // the clone keeps the original's active state.
            copy.SetActive(true);
            return (T)copies[original];
        }

        private static GameObject Clone(GameObject source, Dictionary<object, object> copies)
        {
            var copy = new GameObject(source.name, source.transform.GetType()) { tag = source.tag, layer = source.layer };
            copy.activeSelf = false;
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components)
                if (!(component is Transform))
                    copies[component] = copy.AddComponent(component.GetType());
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = Clone(child.gameObject, copies);
                childCopy.transform.parent = copy.transform;
                childCopy.transform.localPosition = child.localPosition;
            }
            copy.activeSelf = source.activeSelf;
            return copy;
        }

        /// <summary>Takes the object and its children out of play at the end of the frame, or after the delay.</summary>
        public static void Destroy(GameObject obj, float t = 0f) => Host.destroys.Add((obj, Time.time + t));

        public static T[] FindObjectsOfType<T>() =>
            Host.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public Transform transform;
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;

        /// <summary>RectTransform among the component types makes a UI object, whose transform is a RectTransform.</summary>
        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            activeSelf = true;
            Host.objects.Add(this);
        }

        public bool activeSelf { get; internal set; }
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Activating wakes every component below that has not been woken yet.</summary>
        public void SetActive(bool value)
        {
            // Only Awake is sent; Unity also sends OnEnable and OnDisable when activation changes.
            activeSelf = value;
            if (activeInHierarchy)
                Wake(this);
        }

        private static void Wake(GameObject obj)
        {
            foreach (Component component in obj.components.ToArray())
                Wake(component);
            foreach (Transform child in obj.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    Wake(child.gameObject);
        }

        private static void Wake(Component component)
        {
            if (component.awoken) return;
            component.awoken = true;
            Host.Call(component, "Awake");
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy)
                Wake(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public bool CompareTag(string tag) => this.tag == tag;
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool awoken, started;

        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        /// <summary>Reparenting keeps the world position.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
            }
        }

        public Vector3 position
        {
            // Only the parent's position is added; Unity also applies the parent's scale and
            // rotation.
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public void Translate(Vector3 translation) => position += translation;
    }

    public class RectTransform : Transform { }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs to the first yield now; the rest follows the player loop.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            var running = new Host.Routine { owner = this, steps = routine };
            Host.routines.Add(running);
            Host.Step(running);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForEndOfFrame { }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode { A }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
        internal static bool mouseDown;
        internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>Editor-only drawing; draws nothing in play.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>The engine's side: runs frames, feeds input and clears the scene.</summary>
    public static class Host
    {
        public const float step = 1f / 60f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(GameObject obj, float at)> destroys = new List<(GameObject, float)>();
        internal static readonly List<Routine> routines = new List<Routine>();
        private static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        private static int frame;

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public object wait;
            public int frame;
            public float until;
        }

        public static void MoveMouse(float x, float y) => Input.mousePosition = new Vector3(x, y);
        public static void PressMouseButton() => Input.mouseDown = true;
        public static void ReleaseKey(KeyCode key) => Input.keysUp.Add(key);

        public static void Clear()
        {
            objects.Clear();
            destroys.Clear();
            routines.Clear();
            touching.Clear();
            LeanTween.tweens.Clear();
            frame = 0;
            Time.time = 0;
            Input.mousePosition = Vector3.zero;
        }

        /// <summary>One frame: time, triggers, Start and Update, coroutines, tweens, end of frame, destroys.</summary>
        public static void Frame()
        {
            frame++;
            // Every frame here is exactly one step long, unlike Unity's deltaTime, which follows
            // real frame time.
            Time.deltaTime = step;
            Time.time = frame * step;
            Triggers();
            MonoBehaviour[] live = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in live)
                if (behaviour.enabled && !behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            foreach (MonoBehaviour behaviour in live)
                if (behaviour.enabled)
                    Call(behaviour, "Update");
            Resume(false);
            LeanTween.Advance();
            Resume(true);
            foreach (var due in destroys.Where(d => d.at <= Time.time).ToList())
            {
                destroys.Remove(due);
                DestroyNow(due.obj);
            }
            Input.mouseDown = false;
            Input.keysUp.Clear();
        }

        internal static void Call(Component target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, args);

        internal static void Step(Routine routine)
        {
            if (!routine.steps.MoveNext())
            {
                routines.Remove(routine);
                return;
            }
            routine.wait = routine.steps.Current;
            routine.frame = frame;
            // Only WaitForSeconds and WaitForEndOfFrame are handled apart; a yielded IEnumerator
            // waits one frame like null, whereas Unity runs it as a nested coroutine to its end
            // first.
            routine.until = routine.wait is WaitForSeconds seconds ? Time.time + seconds.seconds : 0f;
        }

        private static void Resume(bool endOfFrame)
        {
            foreach (Routine routine in routines.ToArray())
            {
                // Only destruction ends a coroutine here; Unity also stops every coroutine of a
                // behaviour whose object is deactivated.
                if (routine.owner.gameObject.destroyed)
                    routines.Remove(routine);
                else if (endOfFrame ? routine.wait is WaitForEndOfFrame
                         : !(routine.wait is WaitForEndOfFrame) && routine.frame < frame && Time.time >= routine.until)
                    Step(routine);
            }
        }

        /// <summary>
        /// Every pair of overlapping enabled colliders gets OnTriggerEnter2D once, on the frame
        /// they first overlap; Unity needs a trigger collider and a Rigidbody2D for that, and also
        /// sends stay and exit messages.
        /// </summary>
        private static void Triggers()
        {
            Collider2D[] live = Physics2D.Live.ToArray();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Length; i++)
                for (int j = i + 1; j < live.Length; j++)
                    if (live[i].Overlaps(live[j]))
                    {
                        now.Add((live[i], live[j]));
                        if (touching.Contains((live[i], live[j]))) continue;
                        SendTrigger(live[i], live[j]);
                        SendTrigger(live[j], live[i]);
                    }
            touching = now;
        }

        private static void SendTrigger(Collider2D to, Collider2D other)
        {
            foreach (MonoBehaviour behaviour in to.gameObject.components.OfType<MonoBehaviour>().ToArray())
                Call(behaviour, "OnTriggerEnter2D", other);
        }

        private static void DestroyNow(GameObject obj)
        {
            if (obj.destroyed) return;
            foreach (Transform child in obj.transform.children.ToArray())
                DestroyNow(child.gameObject);
            obj.destroyed = true;
            foreach (Component component in obj.components)
                if (component.awoken)
                    Call(component, "OnDestroy");
            obj.transform.parent?.children.Remove(obj.transform);
            objects.Remove(obj);
        }
    }
}
