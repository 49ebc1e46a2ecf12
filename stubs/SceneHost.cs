// A stand-in for Unity's player loop: the driver that the start and the tests use to play a scene.
// It is this stand-in's own code, not a Unity API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class SceneHost
    {
        // The scene's components in the order they were made.
        static readonly List<Component> components = new List<Component>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine, double at)> coroutines =
            new List<(MonoBehaviour owner, IEnumerator routine, double at)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static double now;

        public static IEnumerable<T> All<T>() where T : Component => components.OfType<T>().ToList();

        /// <summary>
        /// Destroys the scene that was there and stops playing.
        /// </summary>
        public static void NewScene()
        {
            foreach (Component c in components.ToList())
                if (!c.destroyed) DestroyImmediate(c.gameObject);
            doomed.Clear();
            coroutines.Clear();
            Gizmos.drawn.Clear();
            now = 0;
            Application.isPlaying = false;
        }

        /// <summary>
        /// A GameObject kept out of the scene, to be copied by Instantiate.
        /// </summary>
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            components.Remove(go.transform);
            go.prefab = true;
            return go;
        }

        /// <summary>
        /// Awake and OnEnable to every active component, in the order they were made.
        /// </summary>
        public static void Play()
        {
            Application.isPlaying = true;
            Wake(components.ToList());
        }

        /// <summary>
        /// Start for the new, FixedUpdate, the bodies moved by their velocity, Update, then the
        /// coroutines that are due and the objects marked by Destroy.
        /// </summary>
        public static void Frame()
        {
            for (bool any = true; any;)
            {
                any = false;
                foreach (MonoBehaviour mb in Running().Where(mb => !mb.started))
                {
                    mb.started = any = true;
                    Send(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in Running()) Send(mb, "FixedUpdate");
            foreach (Rigidbody2D body in All<Rigidbody2D>().Where(b => b.gameObject.activeInHierarchy))
                body.transform.position += (Vector3)(body.linearVelocity * Time.fixedDeltaTime);
            foreach (MonoBehaviour mb in Running()) Send(mb, "Update");

            now += Time.fixedDeltaTime;
            var due = coroutines.Where(c => c.at <= now + 1e-6).ToList();
            coroutines.RemoveAll(c => c.at <= now + 1e-6 || c.owner.destroyed || !c.owner.gameObject.activeInHierarchy);
            foreach (var c in due) Step(c.owner, c.routine);

            foreach (Object obj in doomed.ToList()) DestroyImmediate(obj);
            doomed.Clear();
        }

        /// <summary>
        /// Sends a message to a MonoBehaviour, or to every MonoBehaviour of a GameObject.
        /// </summary>
        public static void Send(Object target, string message)
        {
            var targets = target is GameObject go ? go.components.ToList() : new List<Component> { (Component)target };
            foreach (MonoBehaviour mb in targets.OfType<MonoBehaviour>())
            {
                var key = (mb.GetType(), message);
                if (!methods.TryGetValue(key, out MethodInfo method))
                    methods[key] = method = FindMethod(mb.GetType(), message);
                try
                {
                    method?.Invoke(mb, null);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        /// <summary>
        /// OnDrawGizmos to the scene, then OnDrawGizmosSelected to the selected object.
        /// </summary>
        public static void DrawGizmos(GameObject selected)
        {
            Gizmos.drawn.Clear();
            foreach (MonoBehaviour mb in All<MonoBehaviour>().Where(m => m.gameObject.activeInHierarchy))
            {
                Gizmos.color = Color.white;
                Send(mb, "OnDrawGizmos");
            }
            Gizmos.color = Color.white;
            if (!(selected is null)) Send(selected, "OnDrawGizmosSelected");
        }

        static IEnumerable<MonoBehaviour> Running() =>
            All<MonoBehaviour>().Where(mb => !mb.destroyed && !mb.marked && !mb.gameObject.marked
                                             && mb.enabled && mb.gameObject.activeInHierarchy);

        // Messages are sent by name whatever their access, as Unity does.
        static MethodInfo FindMethod(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                MethodInfo m = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        internal static void Added(Component component)
        {
            if (component.gameObject.prefab) return;
            components.Add(component);
            if (!(component is MonoBehaviour)) return;
            // The editor sends Reset to a component added to a scene that isn't playing.
            if (Application.isPlaying) Wake(new[] { component });
            else Send(component, "Reset");
        }

        /// <summary>
        /// Awake once, then OnEnable, to the enabled components of active objects while playing.
        /// </summary>
        internal static void Wake(IEnumerable<Component> woken)
        {
            if (!Application.isPlaying) return;
            foreach (MonoBehaviour mb in woken.OfType<MonoBehaviour>().ToList())
            {
                if (mb.destroyed || mb.gameObject.prefab || !mb.gameObject.activeInHierarchy) continue;
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    Send(mb, "Awake");
                }
                if (mb.enabled && !mb.destroyed) Send(mb, "OnEnable");
            }
        }

        internal static void Disable(IEnumerable<Component> disabled)
        {
            foreach (MonoBehaviour mb in disabled.OfType<MonoBehaviour>().ToList())
                if (mb.awoken && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                    Send(mb, "OnDisable");
        }

        /// <summary>
        /// Copies the GameObject with every component and their serialized fields; a list is
        /// copied, not shared. Returns the copy's component of the original's type.
        /// </summary>
        internal static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copy = new GameObject(source.name + "(Clone)");
            copy.transform.SetParent(parent, false);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                Component clone = copy.Attach(c.GetType());
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                        BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!(f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute))) && !f.IsDefined(typeof(SerializeField))) continue;
                        object value = f.GetValue(c);
                        if (value is IList && value.GetType().IsGenericType)
                            value = Activator.CreateInstance(value.GetType(), value);
                        f.SetValue(clone, value);
                    }
                }
                components.Add(clone);
            }
            Wake(copy.components);
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.GetComponent(original.GetType());
        }

        internal static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            obj.marked = true;
            doomed.Add(obj);
        }

        /// <summary>
        /// A GameObject goes with its children; OnDisable goes to what was enabled.
        /// </summary>
        internal static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyImmediate(child.gameObject);
                Disable(go.components);
                foreach (Component c in go.components) Remove(c);
                go.transform.SetParent(null, false);
                go.components.Clear();
            }
            else if (obj is Component component)
            {
                Disable(new[] { component });
                Remove(component);
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }

        static void Remove(Component c)
        {
            c.destroyed = true;
            components.Remove(c);
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine) => Step(owner, routine);

        // Runs to the next yield; WaitForSeconds resumes after that much frame time, anything
        // else on the next frame.
        static void Step(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.destroyed || !routine.MoveNext()) return;
            double wait = routine.Current is WaitForSeconds w ? w.seconds : 0;
            coroutines.Add((owner, routine, now + wait));
        }
    }
}
