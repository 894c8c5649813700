// Stand-in for the engine's Instantiate copy: hierarchy, components and fields, with references into the copy re-pointed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> __fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            if (original is null || original._destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?._gameObject;
            if (source is null)
            {
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                Object copy = NewInstance(original);
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) EngineLoop.Send(copy, "Awake");
                return copy;
            }

            var pairs = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyTree(source, null, pairs);
            root.name = source.name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<object, object>>(pairs))
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, pairs);

            if (parent != null) root._transform.SetParent(parent, false);
            else if (!placed)
            {
                root._transform.position = source._transform.position;
                root._transform.rotation = source._transform.rotation;
            }
            if (placed)
            {
                root._transform.position = position;
                root._transform.rotation = rotation;
            }
            Register(root._transform);
            if (root.activeInHierarchy) EngineLoop.HierarchyActivationChanged(root, true);
            return (Object)pairs[original];
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> pairs)
        {
            var copy = new GameObject(source.name, false)
            {
                tag = source.tag,
                layer = source.layer,
                _activeSelf = source._activeSelf,
            };
            if (source._transform is RectTransform sourceRect)
            {
                var rect = (RectTransform)copy.AddComponent(typeof(RectTransform));
                rect.sizeDelta = sourceRect.sizeDelta;
            }
            copy._transform.CopyLocal(source._transform);
            copy._transform._parent = parent;
            parent?._children.Add(copy._transform);
            pairs[source] = copy;
            pairs[source._transform] = copy._transform;
            foreach (Component c in source._components)
            {
                if (c is Transform || c._destroyed) continue;
                var cc = (Component)NewInstance(c);
                cc._gameObject = copy;
                if (c is Behaviour b) ((Behaviour)cc)._enabled = b._enabled;
                copy._components.Add(cc);
                pairs[c] = cc;
            }
            foreach (Transform child in source._transform._children)
                CopyTree(child._gameObject, copy._transform, pairs);
            return copy;
        }

        private static void Register(Transform t)
        {
            EngineLoop.Register(t._gameObject);
            foreach (Component c in t._gameObject._components) EngineLoop.ComponentAdded(c, false);
            foreach (Transform child in t._children) Register(child);
        }

        private static Object NewInstance(Object original) => (Object)Activator.CreateInstance(original.GetType(), true);

        private static FieldInfo[] FieldsOf(Type type)
        {
            if (__fields.TryGetValue(type, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject))
                    continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    list.Add(f);
            }
            return __fields[type] = list.ToArray();
        }

        /// <summary>
        /// Copies every instance field, private and unserialized ones included, while Unity's
        /// Instantiate carries over only serialized fields and leaves the rest at their initial
        /// values.
        /// </summary>
        private static void CopyFields(object source, object target, Dictionary<object, object> pairs)
        {
            foreach (FieldInfo f in FieldsOf(source.GetType()))
                f.SetValue(target, CopyValue(f.GetValue(source), pairs));
        }

        // Objects inside the copied hierarchy map to their copies; containers and [Serializable] classes are copied, the rest shared.
        private static object CopyValue(object value, Dictionary<object, object> pairs)
        {
            if (value == null || value is string || value.GetType().IsValueType || value is Delegate) return value;
            if (pairs.TryGetValue(value, out object mapped)) return mapped;
            if (value is Object) return value;
            Type type = value.GetType();
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                pairs[value] = copy;
                if (!type.GetElementType().IsValueType)
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), pairs), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                pairs[value] = list;
                foreach (object item in (IList)value) list.Add(CopyValue(item, pairs));
                return list;
            }
            // Unity does not serialize dictionaries or hash sets, so its clone keeps the field's
            // initial value; here the entries are copied into a new container, with their keys and
            // values shared.
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) || type.GetGenericTypeDefinition() == typeof(HashSet<>)))
                return pairs[value] = Activator.CreateInstance(type, value);
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System"))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(type);
                pairs[value] = copy;
                CopyFields(value, copy, pairs);
                return copy;
            }
            return value;
        }
    }
}
