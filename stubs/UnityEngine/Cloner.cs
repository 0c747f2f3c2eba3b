// Stand-in for the engine's Instantiate: deep-copies a hierarchy and its serialized component fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object CopyAsset(Object original)
        {
            Object copy = original.CloneShallow();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // Copies the hierarchy of `original` (a GameObject or a component), places the copy, then wakes it.
        internal static Object Clone(Object original, Transform parent, Vector3 position, Quaternion rotation, bool world)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyTree(source, null, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (var pair in pairs)
            {
                if (pair.Key is Behaviour b) ((Behaviour)pair.Value).enabledFlag = b.enabledFlag;
                CopyFields(pair.Key, pair.Value, map, 0);
            }
            Transform t = root.transform;
            if (parent != null) t.Attach(parent);
            if (world) { t.position = position; t.rotation = rotation; }
            else { t.localPosition = position; t.localRotation = rotation; }
            root.suspended = false;
            EngineHost.Refresh(root);
            return map[original];
        }

        private static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name) { suspended = parent == null, activeSelfFlag = src.activeSelfFlag, layer = src.layer, tag = src.tag };
            if (parent != null) go.transform.Attach(parent);
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component copy;
                try { copy = (Component)Activator.CreateInstance(c.GetType(), true); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); continue; }
                go.Attach(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.transform.children) CopyTree(child.gameObject, go.transform, map, pairs);
            return go;
        }

        // Unity's serialization rules: public or [SerializeField], not static, readonly or [NonSerialized].
        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (Type type = src.GetType(); type != null && type != typeof(Object); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(AllInstance))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (!Serialized(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.FieldType, f.GetValue(src), map, depth));
                }
        }

        private static bool Serialized(Type t)
        {
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Element(t.GetGenericArguments()[0]);
            return Plain(t);
        }

        private static bool Element(Type t)
        {
            return !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && Serialized(t);
        }

        // A [Serializable] class of the game or an SDK, copied by value.
        private static bool Plain(Type t)
        {
            return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.Assembly != typeof(object).Assembly
                && t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static object CopyValue(Type type, object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || type.IsValueType || value is string) return value;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (type.IsArray)
            {
                var src = (Array)value;
                Type et = type.GetElementType();
                Array copy = Array.CreateInstance(et, src.Length);
                for (int i = 0; i < src.Length; i++) copy.SetValue(CopyValue(et, src.GetValue(i), map, depth), i);
                return copy;
            }
            if (value is IList list)
            {
                Type et = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(CopyValue(et, item, map, depth));
                return copy;
            }
            if (depth >= 7) return null;
            Type vt = value.GetType();
            object result = vt.GetConstructor(AllInstance & ~BindingFlags.DeclaredOnly, Type.EmptyTypes) != null
                ? Activator.CreateInstance(vt, true)
                : RuntimeHelpers.GetUninitializedObject(vt);
            CopyFields(value, result, map, depth + 1);
            return result;
        }
    }
}
