// Stand-in for the Unity engine's Component (UnityEngine): a part attached to a GameObject, with the GameObject's shortcuts.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        /// <summary>
        /// A destroyed component still returns its GameObject in this stub, unlike Unity, which
        /// throws a MissingReferenceException.
        /// </summary>
        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return !ReferenceEquals(m_GameObject, null) ? m_GameObject.transform : null; } }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        internal override string GetName() { return !ReferenceEquals(m_GameObject, null) ? m_GameObject.name : base.GetName(); }
        internal override void SetName(string value) { if (!ReferenceEquals(m_GameObject, null)) m_GameObject.name = value; else base.SetName(value); }

        // Unity 4's shortcut to the Camera beside this component.
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }

        internal virtual void Attach(GameObject go)
        {
            m_GameObject = go;
            go.m_Components.Add(this);
        }

        internal override void DestroyNow()
        {
            m_Destroyed = true;
            if (!ReferenceEquals(m_GameObject, null) && !m_GameObject.m_Destroying) RemoveRef(m_GameObject.m_Components, this);
        }

        internal override Object CloneObject(Vector3? position, Quaternion? rotation)
        {
            return GameObject.CloneTree(m_GameObject, position, rotation)[this];
        }

        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
    }
}
