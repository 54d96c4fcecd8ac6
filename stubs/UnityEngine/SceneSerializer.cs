// Stand-in for Unity: what Unity's serializer does to scene objects - default field instances and Instantiate's copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copy follows each value's runtime type and deep copies any class, [Serializable] or not, as
    /// well as dictionaries. Unity's serializer goes by the declared field type of plain fields,
    /// skips classes without [Serializable] and does not serialize dictionaries, so in Unity a
    /// clone keeps what its own field initializers gave for those fields.
    /// </summary>
    static class SceneSerializer
    {
        static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject), typeof(ScriptableObject) };

        /// <summary>
        /// The fields Unity would serialize: public or [SerializeField], not [NonSerialized];
        /// the engine's own components keep all their state.
        /// </summary>
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            bool engineComponent = typeof(Component).IsAssignableFrom(type);
            for (var t = type; t != null && t != typeof(object) && !engineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || (engineComponent && t.Assembly == typeof(Object).Assembly)))
                        yield return f;
        }

        /// <summary>A serializable field still null after construction starts as an empty instance.</summary>
        internal static void SetDefaults(object obj, int depth = 0)
        {
            if (depth > 6) return;
            foreach (var f in Fields(obj.GetType()))
            {
                if (f.GetValue(obj) != null) continue;
                var t = f.FieldType;
                object value = null;
                if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
                else if (t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && t != typeof(string)
                         && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    value = Activator.CreateInstance(t, true);
                    SetDefaults(value, depth + 1);
                }
                if (value != null) f.SetValue(obj, value);
            }
        }

        internal static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            foreach (var f in Fields(source.GetType()))
                f.SetValue(target, Copy(f.GetValue(source), map));
        }

        /// <summary>Deep copy; references into the cloned subtree go to the clone, other Unity objects are kept.</summary>
        static object Copy(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (map.TryGetValue(value, out var mapped)) return mapped;
            var t = value.GetType();
            if (value is Object || t.IsValueType || value is string || value is Type || value is Delegate) return value;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IDictionary dict)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (DictionaryEntry e in dict) copy[Copy(e.Key, map)] = Copy(e.Value, map);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (var e in list) copy.Add(Copy(e, map));
                return copy;
            }
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return value;
            var obj = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            map[value] = obj;
            CopyFields(value, obj, map);
            return obj;
        }

        static Dictionary<object, object> NewMap() { return new Dictionary<object, object>(ReferenceEqualityComparer.Instance); }

        /// <summary>Instantiate: a game object's whole subtree (or a component's object), or a copy of an asset.</summary>
        internal static Object Clone(Object original, Transform parent)
        {
            var map = NewMap();
            if (original is GameObject || original is Component)
            {
                var source = original is Component c ? c.gameObject : (GameObject)original;
                var root = CloneTree(source, map);
                root.name = source.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
                if (parent == null)
                {
                    root.transform.localPosition = source.transform.position;
                    root.transform.localRotation = source.transform.rotation;
                }
                else
                {
                    root.transform.parentField = parent;
                    parent.children.Add(root.transform);
                }
                Engine.Refresh(root);
                return (Object)map[original];
            }
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            map[original] = copy;
            CopyFields(original, copy, map);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, source.transform.GetType(), source.activeSelf);
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var comp in source.components)
            {
                if (comp is Transform) continue;
                var c = Engine.Create(comp.GetType(), go);
                if (comp is Behaviour b) ((Behaviour)c).m_enabled = b.m_enabled;
                map[comp] = c;
            }
            foreach (var child in source.transform.children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.parentField = go.transform;
                go.transform.children.Add(childClone.transform);
            }
            return go;
        }
    }
}
