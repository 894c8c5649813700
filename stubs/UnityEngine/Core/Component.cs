// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (coroutines and Invoke included).
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject?._transform;

        /// <summary>
        /// Read-only here; Unity's Component.tag can also be set, which changes the game object's
        /// tag.
        /// </summary>
        public string tag => _gameObject.tag;

        internal override string NameCore { get => _gameObject?.name ?? ""; set { if (_gameObject is object) _gameObject.name = value; } }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => _gameObject.GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!_destroyed && _gameObject is object && _gameObject.activeInHierarchy)
                    EngineLoop.EnabledChanged(this, value);
            }
        }

        /// <summary>
        /// Internal here, so game code cannot read it; in Unity, isActiveAndEnabled is a public
        /// property of Behaviour.
        /// </summary>
        internal bool isActiveAndEnabled => _enabled && !_destroyed && _gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var routine = (IEnumerator)EngineLoop.FindMethod(GetType(), methodName)?.Invoke(this, null);
            return routine == null ? null : StartCoroutine(routine);
        }

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in EngineLoop.Coroutines)
                if (c._owner == this && c._routine == routine) c.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineLoop.Coroutines)
                if (c._owner == this) c.Stop();
        }

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke() => EngineLoop.CancelInvokes(this, null);

        public void CancelInvoke(string methodName) => EngineLoop.CancelInvokes(this, methodName);
    }
}
