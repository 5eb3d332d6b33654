// Stand-in for the Unity engine's physics, camera, rendering, sound, UI, events and TextMeshPro parts
// (not Unity's code): box colliders with point and overlap tests, an orthographic camera over a
// fixed screen, and plain state holders for what a renderer would draw; sounds print a line.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
    }

    /// <summary>A box the size of its transform's scale, centred on its position.</summary>
    public class Collider2D : Behaviour
    {
        private Vector2 HalfSize => new Vector2(Mathf.Abs(transform.localScale.x), Mathf.Abs(transform.localScale.y)) * 0.5f;

        public Vector2 ClosestPoint(Vector2 point)
        {
            Vector2 centre = transform.position, half = HalfSize;
            return new Vector2(Mathf.Clamp(point.x, centre.x - half.x, centre.x + half.x),
                               Mathf.Clamp(point.y, centre.y - half.y, centre.y + half.y));
        }

        internal bool Overlaps(Collider2D other)
        {
            Vector2 distance = transform.position - other.transform.position, reach = HalfSize + other.HalfSize;
            return Mathf.Abs(distance.x) < reach.x && Mathf.Abs(distance.y) < reach.y;
        }
    }

    public class BoxCollider2D : Collider2D { }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        internal static IEnumerable<Collider2D> Live => Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled);

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask) =>
            Live.Where(c => (layerMask & 1 << c.gameObject.layer) != 0 && c.ClosestPoint(point) == point).ToArray();

        /// <summary>Only the zero direction the scripts use: a point test.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            new RaycastHit2D { collider = OverlapPointAll(origin, layerMask).FirstOrDefault() };
    }

    /// <summary>Orthographic, centred on its position, over a screen of pixelWidth by pixelHeight.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        /// <summary>
        /// These are plain fields here; in Unity pixelWidth and pixelHeight are read-only and
        /// follow the screen.
        /// </summary>
        public int pixelWidth = 800, pixelHeight = 480;

        /// <summary>
        /// Any camera tagged MainCamera on an active object counts here, enabled or not; Unity's
        /// Camera.main takes only an enabled one.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        private float UnitsPerPixel => 2f * orthographicSize / pixelHeight;

        public Vector3 ScreenToWorldPoint(Vector3 point)
        {
            Vector3 centre = transform.position;
            return new Vector3(centre.x + (point.x - pixelWidth / 2f) * UnitsPerPixel,
                               centre.y + (point.y - pixelHeight / 2f) * UnitsPerPixel, centre.z + point.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 point)
        {
            Vector3 centre = transform.position;
            return new Vector3((point.x - centre.x) / UnitsPerPixel + pixelWidth / 2f,
                               (point.y - centre.y) / UnitsPerPixel + pixelHeight / 2f, point.z - centre.z);
        }
    }

    public class Material
    {
        public Material() { }
        /// <summary>
        /// This copy constructor copies nothing; Unity's copies the source material's shader and
        /// properties.
        /// </summary>
        public Material(Material source) { }
    }

    public class Sprite : Object { }

    public enum SpriteMaskInteraction { None, VisibleInsideMask }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
        public Material material = new Material();
        public SpriteMaskInteraction maskInteraction;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) => Console.WriteLine($"[sound] {clip.name}");
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
        public float fillAmount = 1f;
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void Invoke() => listeners.ForEach(call => call());
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
        public UnityEngine.Color color = UnityEngine.Color.white;
    }
}
