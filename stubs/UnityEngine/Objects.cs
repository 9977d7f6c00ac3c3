// Stand-in for the Unity engine's object model (UnityEngine): objects, components, the hierarchy and the script base class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        string _name;
        public virtual string name { get => _name; set => _name = value; }
        internal virtual bool alive => true;

        // A destroyed object tests false and equals null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || !a.alive, bNull = (object)b == null || !b.alive;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Casts to GameObject, so passing a component throws InvalidCastException here, whereas
        /// Unity's Destroy removes just that component.
        /// </summary>
        public static void Destroy(Object obj, float t = 0) => Engine.Destroy((GameObject)obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            // Also casts to GameObject, so a component throws here, while Unity keeps the
            // component's GameObject across loads.
            Engine.roots.Remove((GameObject)target);
            Engine.kept.Add((GameObject)target);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Component
        {
            GameObject copy = original.gameObject.Copy();
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            Engine.roots.Add(copy);
            Engine.Awaken(copy);
            return (T)copy.components.First(k => k.GetType() == original.GetType());
        }

        public static T[] FindObjectsOfType<T>() where T : Component => Engine.Objects().SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;
        bool active = true;

        public GameObject(string name) : this(name, true) { }

        GameObject(string name, bool joinScene)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            if (joinScene) Engine.roots.Add(this);
        }

        internal override bool alive => !destroyed;
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            if (!value) Engine.StopCoroutines(this);
            else if (activeInHierarchy && Engine.InScene(this)) Engine.Awaken(this);
        }

        // A copy of this object with its children and components, fields copied, in no scene yet.
        internal GameObject Copy()
        {
            GameObject g = new GameObject(name, false) { tag = tag, layer = layer, active = active };
            g.transform.localPosition = transform.localPosition;
            g.transform.localScale = transform.localScale;
            g.transform.localEulerAngles = transform.localEulerAngles;
            foreach (Component c in components.Where(c => c != transform))
            {
                Component k = c.Copy();
                if (k is MonoBehaviour m) m.awake = m.started = false;
                g.Attach(k);
            }
            foreach (Transform child in transform.children)
            {
                Transform t = child.gameObject.Copy().transform;
                t.SetParent(g.transform);
                t.localPosition = child.localPosition;
            }
            return g;
        }

        // Active objects only: a bare name matches at any depth, nearest the roots first; a path starts at a root.
        public static GameObject Find(string path)
        {
            path = path.TrimEnd('/');
            int slash = path.IndexOf('/');
            List<GameObject> level = Engine.roots.Concat(Engine.kept).Where(r => r.activeSelf).ToList();
            if (slash >= 0)
            {
                Transform t = level.FirstOrDefault(r => r.name == path.Substring(0, slash))?.transform.Find(path.Substring(slash + 1));
                return t && t.gameObject.activeInHierarchy ? t.gameObject : null;
            }
            for (; level.Count > 0; level = level.SelectMany(g => g.transform.children).Select(c => c.gameObject).Where(g => g.activeSelf).ToList())
                if (level.FirstOrDefault(g => g.name == path) is GameObject found) return found;
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array here, where Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Objects().Where(g => g.tag == tag).ToArray();
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        internal override bool alive => gameObject.alive;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        /// <summary>
        /// MemberwiseClone copies fields shallowly, so after Instantiate a clone's references into
        /// the original hierarchy still point at the original objects, unlike Unity, which
        /// redirects them to the matching clones.
        /// </summary>
        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition, localEulerAngles;
        public Vector3 localScale = Vector3.one;

        // A child keeps its offset from its parent, so it moves with it.
        public Vector3 position
        {
            // Only the parent's position is added; parent scale and rotation are ignored here,
            // unlike Unity, where they transform the child's offset.
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform value)
        {
            Vector3 world = position;
            if (_parent == null) { Engine.roots.Remove(gameObject); Engine.kept.Remove(gameObject); }
            else _parent.children.Remove(this);
            _parent = value;
            if (value == null) Engine.roots.Add(gameObject);
            else value.children.Add(this);
            position = world;
        }

        // Walks the children by name, inactive ones too.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return t;
        }

        internal string path => _parent == null ? name : _parent.path + "/" + name;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awake, started;

        public static void print(object message) => Console.WriteLine(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = this };
            c.stack.Push(routine);
            Engine.routines.Add(c);
            // There is no check that the object is active, unlike Unity, which refuses to start a
            // coroutine on an inactive GameObject.
            c.Step();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Engine.routines) if (c.owner == this) c.done = true;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal double until;
        internal bool endOfFrame, done;
        internal int frame;

        // Runs to the next yield; a yielded IEnumerator runs to its end first.
        internal void Step()
        {
            while (stack.Count > 0)
            {
                IEnumerator e = stack.Peek();
                if (!e.MoveNext()) { stack.Pop(); continue; }
                if (e.Current is IEnumerator nested) { stack.Push(nested); continue; }
                until = e.Current is WaitForSeconds w ? Engine.time + w.seconds : 0;
                endOfFrame = e.Current is WaitForEndOfFrame;
                frame = Engine.frame;
                return;
            }
            done = true;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame { }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspectorAttribute : Attribute { }
}
