// Stand-in for UnityEngine's GameObject: components, tag, layer, activation and the Find methods.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal Transform _transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            if (register) EngineLoop.Register(this);
        }

        /// <summary>
        /// Any string is accepted as a tag here, and FindGameObjectsWithTag returns an empty array
        /// for an unknown tag. Unity throws for tags that are not defined in its tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public Transform transform => _transform;

        public GameObject gameObject => this;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t != null; t = t._parent)
                    if (!t._gameObject._activeSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed) return;
            bool parentActive = _transform._parent == null || _transform._parent._gameObject.activeInHierarchy;
            _activeSelf = value;
            if (parentActive) EngineLoop.HierarchyActivationChanged(this, value);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return _transform;
            if (type == typeof(RectTransform))
            {
                if (_transform is RectTransform rt) return rt;
                var rect = new RectTransform();
                rect.TakeOver(_transform);
                _components[0] = rect;
                _transform = rect;
                return rect;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            _components.Add(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
                if (!c._destroyed && c is T match) return match;
            return default;
        }

        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed).OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectInChildren(_transform, includeInactive, found);
            return found.ToArray();
        }

        private static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> found)
        {
            GameObject go = t._gameObject;
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go._components)
                if (!c._destroyed && c is T match) found.Add(match);
            foreach (Transform child in t._children)
                CollectInChildren(child, includeInactive, found);
        }

        /// <summary>
        /// Only the object's own name is compared. Unity's GameObject.Find also accepts a name
        /// containing '/' and walks the hierarchy like a path, which gives null here.
        /// </summary>
        public static GameObject Find(string name) =>
            EngineLoop.GameObjects.FirstOrDefault(g => !g._destroyed && g.name == name && g.activeInHierarchy);

        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineLoop.GameObjects.Where(g => !g._destroyed && g.tag == tag && g.activeInHierarchy).ToArray();
    }
}
