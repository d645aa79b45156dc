// Stand-in for the Unity engine's Object (UnityEngine): base of every engine object, with Unity's "destroyed equals null" semantics, Destroy, Instantiate and the object searches.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        // Objects given to Destroy, with the scaled time at which they go.
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();

        [SerializeField] string m_Name;
        internal bool m_Destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_Name ?? ""; }
        internal virtual void SetName(string value) { m_Name = value; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        // ---- Destroy ----

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        // The object goes at the end of the frame in which t scaled seconds have passed.
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, so an asset such as a prefab from
        /// EngineLoop.NewPrefab is destroyed like any scene object; Unity refuses to destroy an
        /// asset and logs an error unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsNull(obj)) obj.DestroyNow();
        }

        // Destroys what Destroy has scheduled up to now.
        internal static void FlushDestroyed()
        {
            for (int i = 0; i < s_PendingDestroy.Count; i++)
            {
                var entry = s_PendingDestroy[i];
                if (entry.Value > Time.time) continue;
                s_PendingDestroy.RemoveAt(i--);
                if (!IsNull(entry.Key)) entry.Key.DestroyNow();
            }
        }

        internal static void ClearPendingDestroy() { s_PendingDestroy.Clear(); }

        // Removes item itself from list (Equals would match any destroyed object).
        internal static void RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = list.FindIndex(x => ReferenceEquals(x, item));
            if (i >= 0) list.RemoveAt(i);
        }

        internal virtual void DestroyNow() { m_Destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return original.CloneObject(null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return original.CloneObject(position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        // Assets (materials, textures, ...) copy their fields; GameObject and Component copy the whole hierarchy.
        internal virtual Object CloneObject(Vector3? position, Quaternion? rotation)
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_Name = m_Name + "(Clone)";
            return copy;
        }

        // ---- Searches over the active scene objects ----

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in FindAll(type)) return o;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        // The array's runtime type is type[], so callers may cast it with "as T[]".
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>(FindAll(type));
            Object[] result = (Object[])Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result[i] = found[i];
            return result;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return (T[])FindObjectsOfType(typeof(T));
        }

        static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
                }
            }
        }
    }
}
