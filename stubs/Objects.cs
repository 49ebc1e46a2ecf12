// A plain stand-in for Unity's objects, components and engine statics, written from what src/ and
// the start call; not Unity's code. It draws nothing: SceneHost runs the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        // Marked by Destroy, removed at the end of the frame.
        internal bool marked;

        public virtual string name { get; set; }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null)
            where T : Object => SceneHost.Instantiate(original, position, rotation, parent);

        public static void Destroy(Object obj) => SceneHost.Destroy(obj);

        public static void DestroyImmediate(Object obj) => SceneHost.DestroyImmediate(obj);

        // A destroyed object compares equal to null, as in Unity.
        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b) =>
            IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class Sprite : Object
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        // A prefab is kept out of the scene and its components get no messages.
        internal bool prefab;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy =>
            activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Adds what [RequireComponent] asks for first.
        /// </summary>
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(required.type) is null)
                    AddComponent(required.type);
            Component component = Attach(type);
            SceneHost.Added(component);
            return component;
        }

        internal Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

        public T[] GetComponents<T>() where T : Component => components.OfType<T>().ToArray();

        internal Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            List<GameObject> before = SelfAndBelow().Where(g => g.activeInHierarchy).ToList();
            activeSelf = value;
            if (value)
                SceneHost.Wake(SelfAndBelow().Where(g => g.activeInHierarchy).SelectMany(g => g.components));
            else
                SceneHost.Disable(before.SelectMany(g => g.components));
        }

        internal IEnumerable<GameObject> SelfAndBelow() =>
            new[] { this }.Concat(transform.children.SelectMany(t => t.gameObject.SelfAndBelow()));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Quaternion rotation;

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        Vector3 lossyScale => parent is null ? localScale : Scale(parent.lossyScale, localScale);

        /// <summary>
        /// The parent's position and scale apply to localPosition.
        /// </summary>
        public Vector3 position
        {
            // The parent's rotation is ignored here: only its position and scale move the child.
            // In Unity the parent's rotation also turns the offset.
            get => parent is null ? localPosition : parent.position + Scale(parent.lossyScale, localPosition);
            set
            {
                if (parent is null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 offset = value - parent.position, scale = parent.lossyScale;
                localPosition = new Vector3(offset.x / scale.x, offset.y / scale.y, offset.z / scale.z);
            }
        }

        /// <summary>
        /// Setting up turns the object about z until its up points that way.
        /// </summary>
        public Vector3 up
        {
            get
            {
                double radians = rotation.zDegrees * Math.PI / 180;
                return new Vector3((float)-Math.Sin(radians), (float)Math.Cos(radians), 0);
            }
            set => rotation = Quaternion.Euler(0, 0, (float)(Math.Atan2(-value.x, value.y) * 180 / Math.PI));
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            // Only the position is kept. Unity also keeps the world rotation and scale when
            // worldPositionStays is true.
            if (worldPositionStays) position = world;
        }

        static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        /// <summary>
        /// Sends OnEnable or OnDisable while playing.
        /// </summary>
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                if (!value) SceneHost.Disable(new[] { this });
                _enabled = value;
                if (value) SceneHost.Wake(new[] { this });
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public void StartCoroutine(IEnumerator routine) => SceneHost.StartCoroutine(this, routine);
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// Moved by SceneHost each frame by linearVelocity × Time.fixedDeltaTime; no other physics.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;
    }

    public class Collider2D : Component
    {
    }

    public class Renderer : Component
    {
        public int sortingLayerID;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer
    {
        public bool receiveShadows = true;
        public Rendering.ShadowCastingMode shadowCastingMode;
    }

    public enum TextAnchor { MiddleCenter }

    public enum TextAlignment { Center }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public TextAnchor anchor;
        public TextAlignment alignment;
        public int fontSize;
        public float characterSize = 1f;
        public string text;
        public Color color = Color.white;
    }

    /// <summary>
    /// An orthographic camera looking down z at a screen of pixelWidth × pixelHeight.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        /// <summary>
        /// These are plain settable fields here, fixed at 1280 × 720. Unity's are read-only and
        /// follow the screen or render target.
        /// </summary>
        public int pixelWidth = 1280;
        public int pixelHeight = 720;

        /// <summary>
        /// Returns the first camera on an active object, whatever its tag or enabled state. Unity's
        /// returns the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => SceneHost.All<Camera>().FirstOrDefault(c => c.gameObject.activeInHierarchy);

        float unitsPerPixel => 2f * orthographicSize / pixelHeight;

        /// <summary>
        /// screen.z is the distance in front of the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            // Every camera is treated as orthographic and unrotated, while Unity also handles
            // perspective and rotated cameras.
            Vector3 p = transform.position;
            return new Vector3(p.x + (screen.x - pixelWidth / 2f) * unitsPerPixel,
                p.y + (screen.y - pixelHeight / 2f) * unitsPerPixel, p.z + screen.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 p = transform.position;
            return new Vector3((world.x - p.x) / unitsPerPixel + pixelWidth / 2f,
                (world.y - p.y) / unitsPerPixel + pixelHeight / 2f, world.z - p.z);
        }
    }

    /// <summary>
    /// Here code writes mousePosition. Unity's is read-only and comes from the mouse.
    /// </summary>
    public static class Input
    {
        // Set by the host.
        public static Vector3 mousePosition { get; set; }
    }

    public static class Time
    {
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; }
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    /// <summary>
    /// Records what is drawn, with its colour, so that the host can show it. A wire sphere keeps
    /// its radius in b.x.
    /// </summary>
    public static class Gizmos
    {
        public static readonly List<(string kind, Color color, Vector3 a, Vector3 b)> drawn =
            new List<(string kind, Color color, Vector3 a, Vector3 b)>();

        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) => drawn.Add(("line", color, from, to));

        public static void DrawWireCube(Vector3 center, Vector3 size) => drawn.Add(("wire cube", color, center, size));

        public static void DrawWireSphere(Vector3 center, float radius) =>
            drawn.Add(("wire sphere", color, center, new Vector3(radius, 0, 0)));
    }

    public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    public sealed class ExecuteAlways : Attribute { }
    public sealed class DisallowMultipleComponent : Attribute { }

    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float min) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type)
        {
            this.type = type;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off }
}

namespace UnityEngine.UI
{
    // A stand-in for Unity's UI Slider: only its value.
    public class Slider : MonoBehaviour
    {
        /// <summary>
        /// A plain field: setting it neither clamps the value nor raises a change event. Unity's
        /// Slider clamps to minValue..maxValue (0 to 1 by default) and raises onValueChanged.
        /// </summary>
        public float value;
    }
}

namespace TMPro
{
    // A stand-in for TextMeshPro's UI text: only its text.
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text;
    }
}
