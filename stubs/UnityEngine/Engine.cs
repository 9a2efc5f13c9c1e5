// Stand-in for the Unity engine's player loop (UnityEngine): scenes, the frame, time, input and physics
// queries, with only what the game scripts use plus the few calls the start makes to play the engine's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<string, Action> escenas = new Dictionary<string, Action>();
        static List<MonoBehaviour> porDespertar;
        static List<(MonoBehaviour dueno, IEnumerator rutina)> rutinas = new List<(MonoBehaviour, IEnumerator)>();
        internal static string pendiente;
        public static string scene { get; private set; }

        public static void Register(string name, Action builder) => escenas[name] = builder;
        public static void Prefab(GameObject g) => g.prefab = true;

        internal static List<GameObject> Live() => objects.Where(g => !g.IsPrefab && g.activeInHierarchy).ToList();
        static List<MonoBehaviour> Behaviours() => Live().SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.enabled && b.awoken).ToList();

        public static void Frame()
        {
            if (pendiente != null) Cargar();
            Time.time += Time.deltaTime;
            Input.NextFrame();
            foreach (MonoBehaviour b in Behaviours().Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            Physics.Triggers();
            foreach (MonoBehaviour b in Behaviours()) Send(b, "Update");
            Reanudar(w => w == null || w is WaitForSeconds s && s.due <= Time.time);
            foreach (MonoBehaviour b in Behaviours()) Send(b, "LateUpdate");
            Reanudar(w => w is WaitForEndOfFrame);
            ScreenCapture.Write();
            foreach (Object o in toDestroy.ToArray()) DestroyNow(o);
            toDestroy.Clear();
        }

        // Sends OnApplicationQuit to every component, as the engine does when the program quits.
        public static void Quit()
        {
            foreach (MonoBehaviour b in Behaviours()) Send(b, "OnApplicationQuit");
        }

        static void Cargar()
        {
            scene = pendiente;
            pendiente = null;
            foreach (GameObject g in objects.Where(g => g.transform.parent is null).ToArray()) DestroyNow(g);
            rutinas.Clear();
            toDestroy.Clear();
            porDespertar = new List<MonoBehaviour>();
            // A scene name that was never registered throws KeyNotFoundException here. Unity logs
            // an error and stays in the current scene.
            escenas[scene]();
            List<MonoBehaviour> lista = porDespertar;
            porDespertar = null;
            Added(lista);
        }

        internal static void Added(IEnumerable<Component> nuevos)
        {
            foreach (MonoBehaviour b in nuevos.OfType<MonoBehaviour>().ToList())
            {
                if (porDespertar != null) porDespertar.Add(b);
                else if (!b.awoken && !b.destroyed && !b.gameObject.IsPrefab && b.gameObject.activeInHierarchy)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
            }
        }

        internal static void Send(MonoBehaviour b, string mensaje, params object[] args)
        {
            if (!b) return;
            MethodInfo m = b.GetType().GetMethod(mensaje, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null || m.GetParameters().Length != args.Length) return;
            // The script's exception is rethrown with its own stack trace, which ends the frame.
            // Unity logs it and goes on with the other scripts.
            try { m.Invoke(b, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour dueno, IEnumerator rutina)
        {
            Paso(dueno, rutina);
            return new Coroutine();
        }

        static void Paso(MonoBehaviour dueno, IEnumerator rutina)
        {
            if (rutina.MoveNext()) rutinas.Add((dueno, rutina));
        }

        static void Reanudar(Func<object, bool> toca)
        {
            foreach (var r in rutinas.ToArray())
            {
                // Only the owner's destruction ends a routine here; Unity also stops it when the
                // object is deactivated. A routine that yields anything but null, WaitForSeconds
                // or WaitForEndOfFrame, such as a Coroutine, is never resumed here.
                if (r.dueno && !toca(r.rutina.Current)) continue;
                rutinas.Remove(r);
                if (r.dueno) Paso(r.dueno, r.rutina);
            }
        }

        internal static void DestroyNow(Object o)
        {
            // Destroying a component takes its whole game object with it here, and no OnDestroy or
            // OnDisable is sent. Unity removes only that component and sends both.
            GameObject g = o as GameObject ?? ((Component)o).gameObject;
            if (g.destroyed) return;
            foreach (Transform t in g.transform.children.ToArray()) DestroyNow(t.gameObject);
            g.destroyed = true;
            g.components.ForEach(c => c.destroyed = true);
            g.transform.parent?.children.Remove(g.transform);
            objects.Remove(g);
        }

        // Instantiate: deep copy of the tree, references inside it pointed at their copies.
        internal static T Clone<T>(T original) where T : Object
        {
            GameObject raiz = original as GameObject ?? ((Component)(Object)original).gameObject;
            var mapa = new Dictionary<Object, Object>();
            Copiar(raiz, null, mapa);
            foreach (var par in mapa)
            {
                if (!(par.Key is Component c) || c is Transform) continue;
                // Every instance field is copied here, including private and unserialized ones.
                // Unity's Instantiate copies only serialized fields.
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(par.Value, Remap(f.GetValue(c), mapa));
                ((Component)par.Value).OnClone();
            }
            Added(mapa.Values.OfType<Component>());
            return (T)mapa[original];
        }

        static void Copiar(GameObject g, Transform padre, Dictionary<Object, Object> mapa)
        {
            GameObject c = new GameObject(g.name) { layer = g.layer, tag = g.tag, active = g.active };
            mapa[g] = c;
            mapa[g.transform] = c.transform;
            c.transform.SetParent(padre, false);
            c.transform.localPosition = g.transform.localPosition;
            c.transform.localRotation = g.transform.localRotation;
            c.transform.localScale = g.transform.localScale;
            foreach (Component k in g.components.Where(k => !(k is Transform)))
            {
                Component n = (Component)Activator.CreateInstance(k.GetType());
                n.gameObject = c;
                c.components.Add(n);
                mapa[k] = n;
            }
            foreach (Transform t in g.transform.children) Copiar(t.gameObject, c.transform, mapa);
        }

        static object Remap(object v, Dictionary<Object, Object> mapa)
        {
            if (v is Object o && mapa.TryGetValue(o, out Object n)) return n;
            if (!(v is Array a) || !typeof(Object).IsAssignableFrom(a.GetType().GetElementType())) return v;
            Array b = (Array)a.Clone();
            for (int i = 0; i < b.Length; i++) b.SetValue(Remap(b.GetValue(i), mapa), i);
            return b;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Every frame lasts a fixed sixtieth of a second, unlike Unity's measured frame time.
        /// </summary>
        public static float deltaTime => 1f / 60f;
    }

    public enum KeyCode { G }

    // Buttons, keys and axes are held or released by the start; Down and Up hold for the frame after the change.
    public static class Input
    {
        static HashSet<string> sostenidos = new HashSet<string>(), antes = new HashSet<string>(), bajados = new HashSet<string>(), subidos = new HashSet<string>();
        static readonly Dictionary<string, float> ejes = new Dictionary<string, float>();

        public static void Hold(string button, bool held) { if (held) sostenidos.Add(button); else sostenidos.Remove(button); }
        public static void Hold(KeyCode key, bool held) => Hold("key " + key, held);
        public static void SetAxis(string axis, float value) => ejes[axis] = value;

        internal static void NextFrame()
        {
            bajados = new HashSet<string>(sostenidos.Except(antes));
            subidos = new HashSet<string>(antes.Except(sostenidos));
            antes = new HashSet<string>(sostenidos);
        }

        /// <summary>
        /// A button or axis that was never set reads as false or 0 here. Unity throws an
        /// ArgumentException for names not set up in its input settings.
        /// </summary>
        public static bool GetButton(string name) => sostenidos.Contains(name);
        public static bool GetButtonDown(string name) => bajados.Contains(name);
        public static bool GetButtonUp(string name) => subidos.Contains(name);
        public static bool GetKeyDown(KeyCode key) => bajados.Contains("key " + key);
        public static bool GetKeyUp(KeyCode key) => subidos.Contains("key " + key);
        public static float GetAxisRaw(string axis) => ejes.TryGetValue(axis, out float v) ? v : 0;
        public static void ResetInputAxes() { bajados.Clear(); subidos.Clear(); }
    }

    public static class LayerMask
    {
        static readonly List<string> nombres = new List<string> { "Default" };
        public static int NameToLayer(string name)
        {
            // An unknown name is given the next free layer index here. Unity returns -1.
            if (!nombres.Contains(name)) nombres.Add(name);
            return nombres.IndexOf(name);
        }
        public static int GetMask(params string[] names) => names.Aggregate(0, (m, n) => m | 1 << NameToLayer(n));
    }

    public class Collider : Component
    {
        public bool isTrigger, enabled = true;
        public Vector3 center, size = Vector3.one;

        internal float Distance(Vector3 p)
        {
            Vector3 l = transform.InverseTransformPoint(p) - center, h = size / 2;
            Vector3 cerca = new Vector3(Math.Clamp(l.x, -h.x, h.x), Math.Clamp(l.y, -h.y, h.y), Math.Clamp(l.z, -h.z, h.z));
            return (transform.TransformPoint(center + cerca) - p).magnitude;
        }

        internal (Vector3 min, Vector3 max) Bounds()
        {
            Vector3 min = Vector3.one * float.MaxValue, max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 e = center + Vector3.Scale(size / 2, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1));
                Vector3 w = transform.TransformPoint(e);
                min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), Math.Min(min.z, w.z));
                max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), Math.Max(max.z, w.z));
            }
            return (min, max);
        }
    }

    public class BoxCollider : Collider { }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> pares = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders(int mask) =>
            Engine.Live().SelectMany(g => g.components).OfType<Collider>().Where(c => c.enabled && (mask & 1 << c.gameObject.layer) != 0).ToList();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) =>
            Colliders(layerMask).Where(c => c.Distance(position) <= radius).ToArray();

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = -1) => OverlapSphere(position, radius, layerMask).Length > 0;

        /// <summary>
        /// The orientation is ignored: both boxes are compared as world-aligned bounds.
        /// </summary>
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = -1) =>
            Colliders(layerMask).Any(c => Cruzan(c.Bounds(), (center - halfExtents, center + halfExtents)));

        static bool Cruzan((Vector3 min, Vector3 max) a, (Vector3 min, Vector3 max) b) =>
            a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y && a.min.z < b.max.z && b.min.z < a.max.z;

        // OnTriggerEnter/Stay/Exit to both objects of each pair where a trigger overlaps another collider.
        internal static void Triggers()
        {
            List<Collider> todos = Colliders(-1);
            var ahora = new HashSet<(Collider, Collider)>();
            // No Rigidbody is needed for a pair here, unlike Unity.
            foreach (Collider t in todos.Where(c => c.isTrigger))
                foreach (Collider o in todos)
                    if (o != t && !ahora.Contains((o, t)) && Cruzan(t.Bounds(), o.Bounds())) ahora.Add((t, o));
            foreach (var (t, o) in ahora)
                Avisar(t, o, pares.Contains((t, o)) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var (t, o) in pares.Where(p => !ahora.Contains(p) && p.Item1 && p.Item2))
                Avisar(t, o, "OnTriggerExit");
            pares = ahora;
        }

        static void Avisar(Collider t, Collider o, string mensaje)
        {
            foreach (MonoBehaviour b in o.gameObject.components.OfType<MonoBehaviour>().ToList()) Engine.Send(b, mensaje, t);
            foreach (MonoBehaviour b in t.gameObject.components.OfType<MonoBehaviour>().ToList()) Engine.Send(b, mensaje, o);
        }
    }
}
