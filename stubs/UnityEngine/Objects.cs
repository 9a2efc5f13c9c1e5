// Stand-in for Unity's object model (UnityEngine): objects, game objects, components and transforms,
// with only the members that the game scripts and the start use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? b && ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copia = Engine.Clone(original);
            Transform t = copia is GameObject g ? g.transform : ((Component)(Object)copia).transform;
            t.position = position;
            t.rotation = rotation;
            return copia;
        }
        public static void Destroy(Object o) => Engine.toDestroy.Add(o);
        public static void DestroyImmediate(Object o) => Engine.DestroyNow(o);
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Live().SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true, prefab;
        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsPrefab => transform.parent is null ? prefab : transform.parent.gameObject.IsPrefab;

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            Engine.Added(new[] { c });
            return c;
        }

        public void SetActive(bool value)
        {
            // Activating only wakes behaviours that have not yet been awoken. No OnEnable or
            // OnDisable is sent, unlike Unity.
            active = value;
            if (value) Engine.Added(GetComponentsInChildren<MonoBehaviour>());
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() =>
            transform.Descendants().Where(t => t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.components).OfType<T>().ToArray();
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                foreach (T c in t.gameObject.components.OfType<T>()) return c;
            return default;
        }

        /// <summary>
        /// Matches the name only. Unity also accepts a path of names separated by '/'.
        /// </summary>
        public static GameObject Find(string name) => Engine.Live().FirstOrDefault(g => g.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        internal virtual void OnClone() { }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field here, so changing it sends no OnEnable or OnDisable, as Unity
        /// would.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        internal override void OnClone() => awoken = started = false;
    }

    public class Transform : Component, IEnumerable
    {
        Transform padre;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => padre; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        internal IEnumerable<Transform> Descendants() => new[] { this }.Concat(children.SelectMany(c => c.Descendants()));

        public Vector3 position
        {
            get => padre is null ? localPosition : padre.TransformPoint(localPosition);
            set => localPosition = padre is null ? value : padre.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => padre is null ? localRotation : padre.rotation * localRotation;
            set => localRotation = padre is null ? value : Quaternion.Inverse(padre.rotation) * value;
        }

        public Vector3 TransformPoint(Vector3 v)
        {
            Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, v);
            return padre is null ? p : padre.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 v)
        {
            if (!(padre is null)) v = padre.InverseTransformPoint(v);
            v = Quaternion.Inverse(localRotation) * (v - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Matrix4x4 localToWorldMatrix => Matrix4x4.De(TransformPoint);
        public Matrix4x4 worldToLocalMatrix => Matrix4x4.De(InverseTransformPoint);

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            padre?.children.Remove(this);
            padre = p;
            p?.children.Add(this);
            // Only position and rotation are kept. Unity also adjusts localScale so the world
            // scale stays the same.
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
        }

        public void LookAt(Vector3 target) => LookAt(target, Vector3.up);
        public void LookAt(Vector3 target, Vector3 up)
        {
            if ((target - position).sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(target - position, up);
        }

        public void Rotate(float x, float y, float z) => localRotation = localRotation * Quaternion.Euler(x, y, z);
    }

    public class Coroutine { }
    public class WaitForEndOfFrame { }
    public class WaitForSeconds
    {
        internal float due;
        /// <summary>
        /// The wait is timed from when the object is created here. Unity starts timing when the
        /// routine yields it.
        /// </summary>
        public WaitForSeconds(float seconds) { due = Time.time + seconds; }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class ExecuteInEditMode : Attribute { }
}
