// Stand-in for UnityEngine.GameObject: components, active state (runs OnEnable/OnDisable), lookups, messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool asset, persistent, suspended, dying;
        private readonly Transform ownTransform;

        public GameObject(string name)
        {
            this.name = name;
            ownTransform = new Transform();
            Attach(ownTransform);
            EngineHost.Register(this);
        }

        public Transform transform { get { return ownTransform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is stored here; Unity only accepts layers 0 to 31 and logs an error otherwise.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is kept as the tag here; Unity rejects a tag that is not defined in its tag
        /// list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = ownTransform; t != null; t = t.parent)
                    if (!t.gameObject.activeSelfFlag) return false;
                return true;
            }
        }

        // Active in a scene (not a prefab, not being built or destroyed): gets messages.
        internal bool IsLive
        {
            get
            {
                for (Transform t = ownTransform; ; t = t.parent)
                {
                    GameObject g = t.gameObject;
                    if (!g.activeSelfFlag || g.dying || g.destroyed || g.asset) return false;
                    if (t.parent == null) return !g.suspended;
                }
            }
        }

        // Part of a prefab (asset) hierarchy.
        internal bool IsAsset
        {
            get
            {
                for (Transform t = ownTransform; t != null; t = t.parent)
                    if (t.gameObject.asset) return true;
                return false;
            }
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            EngineHost.Refresh(this);
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineHost.scripts.Add(mb);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (c is MonoBehaviour mb) EngineHost.Sync(mb);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
                if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        // Self first, then children depth-first; objects inactive in the hierarchy are skipped unless asked for.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            foreach (GameObject go in Tree(includeInactive))
                foreach (Component c in go.components)
                    if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform p = ownTransform; p != null; p = p.parent)
            {
                if (!p.gameObject.activeInHierarchy) continue;
                T found = p.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        internal List<GameObject> Tree(bool includeInactive)
        {
            var list = new List<GameObject>();
            if (includeInactive || activeInHierarchy) Collect(this, list, includeInactive);
            return list;
        }

        private static void Collect(GameObject go, List<GameObject> list, bool includeInactive)
        {
            list.Add(go);
            foreach (Transform child in go.ownTransform.children.ToArray())
                if (includeInactive || child.gameObject.activeSelfFlag) Collect(child.gameObject, list, includeInactive);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        // Calls the method on every script of this object (enabled or not), as Unity does; inactive objects get nothing.
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            if (IsLive)
                foreach (Component c in components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed)
                        received |= EngineHost.Send(mb, methodName, value == null ? Array.Empty<object>() : new[] { value });
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>
        /// Only whole names are matched; Unity also reads a name containing '/' as a path down the
        /// hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineHost.SceneObjects())
                if (go.IsLive && go.name == name) return go;
            return null;
        }

        internal override void DestroyNow()
        {
            if (destroyed || dying) return;
            dying = true;
            EngineHost.Refresh(this);
            List<GameObject> tree = Tree(true);
            foreach (GameObject go in tree)
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken) EngineHost.Send(mb, "OnDestroy", Array.Empty<object>());
            ownTransform.Detach();
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                    if (c is MonoBehaviour mb) EngineHost.scripts.Remove(mb);
                }
                go.destroyed = true;
                EngineHost.Unregister(go);
            }
        }
    }
}
