// Stand-in for UnityEngine.Object: identity, Unity's "fake null" after Destroy, Destroy, Instantiate, object search.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int lastId;
        private int instanceId = ++lastId;
        private string objectName = "";
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public override int GetHashCode() { return instanceId; }

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && destroyed;
        }

        public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

        public static bool operator ==(Object x, Object y)
        {
            if (x is null) return y is null || y.destroyed;
            if (y is null) return x.destroyed;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return !(exists is null) && !exists.destroyed; }

        // Destroys the object now; GameObject and Component send their messages first.
        internal virtual void DestroyNow() { destroyed = true; }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj) EngineHost.ScheduleDestroy(obj, Time.time + t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.persistent = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            Transform t = (original as GameObject)?.transform ?? (original as Component)?.transform;
            return t == null ? (T)Cloner.CopyAsset(original) : (T)Cloner.Clone(original, null, t.position, t.rotation, true);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Instantiate(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            Transform t = (original as GameObject)?.transform ?? (original as Component).transform;
            return worldPositionStays
                ? (T)Cloner.Clone(original, parent, t.position, t.rotation, true)
                : (T)Cloner.Clone(original, parent, t.localPosition, t.localRotation, false);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, position, rotation, true);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, position, rotation, true);
        }

        // Live scene objects only (active in the hierarchy, not prefabs), disabled components included.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in EngineHost.SceneObjects())
            {
                if (!go.IsLive) continue;
                if (go is T g) found.Add(g);
                foreach (Component c in go.components)
                    if (c is T x) found.Add(x);
            }
            return found.ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        internal Object CloneShallow()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = ++lastId;
            return copy;
        }
    }
}
