// Stand-in for the Unity engine's GameObject (UnityEngine): an object of the scene with its Transform and components, activation, messages and the name/tag searches.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Every live GameObject, scene objects and prefab/resource assets alike, in creation order.
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        // Above zero while a scene or a copy is being built: Awake/OnEnable wait until it is complete.
        internal static int s_DeferActivation;

        internal readonly List<Component> m_Components = new List<Component>();
        readonly Transform m_Transform;
        bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal bool m_DontDestroyOnLoad;
        internal bool m_Destroying;

        /// <summary>
        /// This is a plain field that keeps any value, whereas Unity's layer setter rejects values
        /// outside 0 to 31 and logs an error.
        /// </summary>
        public int layer;
        /// <summary>
        /// This is a plain field that takes any string, whereas Unity throws when a tag that is not
        /// defined in the project is assigned.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            s_All.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return m_Transform; } }

        public bool activeSelf { get { return m_ActiveSelf; } }

        // Active itself and under active parents, and part of the scene (prefab and resource assets never are).
        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf || m_Destroying || m_Destroyed) return false;
                if (s_Leaving.Contains(this)) return true;
                Transform p = m_Transform.m_Parent;
                return ReferenceEquals(p, null) ? !m_IsAsset : p.m_GameObject.activeInHierarchy;
            }
        }

        // Switching a tree off walks it object by object, as Unity does: an object the walk has not
        // reached yet still counts as active, so an OnDisable on the way still finds it.
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            var leaving = new List<GameObject>();
            if (!value && s_DeferActivation == 0 && activeInHierarchy)
                foreach (Transform child in m_Transform.m_Children) child.m_GameObject.Leaving(leaving);
            m_ActiveSelf = value;
            try { RefreshTree(); }
            finally { foreach (GameObject go in leaving) s_Leaving.Remove(go); }
        }

        static readonly HashSet<GameObject> s_Leaving = new HashSet<GameObject>();

        void Leaving(List<GameObject> leaving)
        {
            if (!m_ActiveSelf || !s_Leaving.Add(this)) return;
            leaving.Add(this);
            foreach (Transform child in m_Transform.m_Children) child.m_GameObject.Leaving(leaving);
        }

        // Brings Awake/OnEnable/OnDisable of this object and its children up to date with their activity.
        internal void RefreshTree()
        {
            if (s_DeferActivation > 0) return;
            s_Leaving.Remove(this);
            foreach (Component c in m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_Destroyed) mb.Refresh();
            }
            foreach (Transform child in m_Transform.m_Children.ToArray())
                child.m_GameObject.RefreshTree();
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return m_Transform;
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.Attach(this);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && s_DeferActivation == 0) mb.Refresh();
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public T[] GetComponents<T>()
        {
            return (T[])ToArray(Collect(typeof(T), false, false), typeof(T));
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (object c in Collect(typeof(T), true, includeInactive)) return (T)c;
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return (T[])ToArray(Collect(typeof(T), true, includeInactive), typeof(T));
        }

        // Components of the given type on this object (and, with children, depth first on its children),
        // skipping objects that are not active in the hierarchy unless includeInactive.
        internal List<object> Collect(Type type, bool children, bool includeInactive)
        {
            List<object> result = new List<object>();
            CollectInto(result, type, children, includeInactive);
            return result;
        }

        void CollectInto(List<object> result, Type type, bool children, bool includeInactive)
        {
            if (children && !includeInactive && !activeInHierarchy) return;
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) result.Add(c);
            if (!children) return;
            foreach (Transform child in m_Transform.m_Children)
                child.m_GameObject.CollectInto(result, type, true, includeInactive);
        }

        static Array ToArray(List<object> list, Type type)
        {
            Array a = Array.CreateInstance(type, list.Count);
            for (int i = 0; i < list.Count; i++) a.SetValue(list[i], i);
            return a;
        }

        // ---- Messages ----

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        // Calls the named method (any access, with no parameter or with one taking value) on every
        // MonoBehaviour of this object; an inactive object receives nothing.
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (Component c in m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_Destroyed && mb.CallMessage(methodName, value)) received = true;
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- Searches ----

        // A name, or a path "a/b" from a root object; active objects only.
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in s_All.ToArray())
                {
                    if (go.m_Destroyed || go.m_Transform.m_Parent != null || go.name != rootName || !go.activeInHierarchy) continue;
                    if (slash < 0) return go;
                    Transform t = go.m_Transform.Find(path.Substring(slash + 1));
                    if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
                }
                return null;
            }
            foreach (GameObject go in s_All.ToArray())
                if (!go.m_Destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in s_All.ToArray())
                if (!go.m_Destroyed && go.tag == tag && go.activeInHierarchy) found.Add(go);
            return found.ToArray();
        }

        // ---- Destroy ----

        // OnDisable and OnDestroy run for the object and its children; then they leave the scene.
        internal override void DestroyNow()
        {
            if (m_Destroyed || m_Destroying) return;
            List<GameObject> tree = new List<GameObject>();
            CollectTree(tree);
            foreach (GameObject go in tree) go.m_Destroying = true;
            foreach (GameObject go in tree)
                foreach (Component c in go.m_Components.ToArray())
                    if (c is MonoBehaviour) ((MonoBehaviour)c).Refresh();
            foreach (GameObject go in tree)
                foreach (Component c in go.m_Components.ToArray())
                    c.DestroyNow();
            m_Transform.DetachFromParent();
            foreach (GameObject go in tree)
            {
                go.m_Destroyed = true;
                RemoveRef(s_All, go);
            }
        }

        internal void CollectTree(List<GameObject> tree)
        {
            tree.Add(this);
            foreach (Transform child in m_Transform.m_Children) child.m_GameObject.CollectTree(tree);
        }

        // ---- Instantiate ----

        internal override Object CloneObject(Vector3? position, Quaternion? rotation)
        {
            return CloneTree(this, position, rotation)[this];
        }

        // Copies the hierarchy under original with its components and their serialized fields; references
        // to objects inside the hierarchy point at the copies, other references stay. Returns the map.
        internal static Dictionary<Object, Object> CloneTree(GameObject original, Vector3? position, Quaternion? rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            s_DeferActivation++;
            GameObject copy;
            try
            {
                copy = CopyObjects(original, null, map);
                foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
                {
                    if (pair.Key is Component) SerializedCopy.CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
                }
                copy.name = original.name + "(Clone)";
                copy.m_Transform.m_LocalPosition = position ?? original.m_Transform.position;
                copy.m_Transform.m_LocalRotation = rotation ?? original.m_Transform.rotation;
            }
            finally
            {
                s_DeferActivation--;
            }
            copy.RefreshTree();
            return map;
        }

        static GameObject CopyObjects(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(original.name);
            copy.layer = original.layer;
            copy.tag = original.tag;
            copy.m_ActiveSelf = original.m_ActiveSelf;
            Transform t = copy.m_Transform, o = original.m_Transform;
            t.m_LocalPosition = o.m_LocalPosition;
            t.m_LocalRotation = o.m_LocalRotation;
            t.m_LocalScale = o.m_LocalScale;
            if (parent != null) t.AttachToParent(parent);
            map[original] = copy;
            map[o] = t;
            foreach (Component c in original.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(copy);
                map[c] = cc;
            }
            foreach (Transform child in o.m_Children)
                CopyObjects(child.m_GameObject, t, map);
            return copy;
        }
    }
}
