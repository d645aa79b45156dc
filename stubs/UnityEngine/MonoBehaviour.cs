// Stand-in for the Unity engine's MonoBehaviour (UnityEngine): script components with Unity's life cycle (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), coroutines and messages called by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Every live MonoBehaviour in creation order.
        internal static readonly List<MonoBehaviour> s_All = new List<MonoBehaviour>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

        internal bool m_Awoken, m_Running, m_Started;

        internal override void Attach(GameObject go)
        {
            base.Attach(go);
            s_All.Add(this);
        }

        internal override void EnabledChanged() { Refresh(); }

        // Runs Awake the first time the object is active in the scene, then OnEnable/OnDisable as the
        // component's "enabled and active" state changes; deactivation stops its coroutines.
        internal void Refresh()
        {
            if (GameObject.s_DeferActivation > 0 || m_Destroyed) return;
            GameObject go = m_GameObject;
            if (go.activeInHierarchy && !m_Awoken)
            {
                m_Awoken = true;
                CallMessage("Awake", null);
            }
            bool run = go.activeInHierarchy && enabled && m_Awoken && !m_Destroyed;
            if (run && !m_Running)
            {
                m_Running = true;
                CallMessage("OnEnable", null);
            }
            else if (!run && m_Running)
            {
                m_Running = false;
                CallMessage("OnDisable", null);
            }
            if (!go.activeInHierarchy) Coroutine.StopAll(this);
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (m_Running)
            {
                m_Running = false;
                CallMessage("OnDisable", null);
            }
            if (m_Awoken) CallMessage("OnDestroy", null);
            Coroutine.StopAll(this);
            base.DestroyNow();
            RemoveRef(s_All, this);
        }

        // Calls the named method of this script (any access; no parameter, or one that takes value).
        // A method that returns IEnumerator is started as a coroutine. False when there is none.
        internal bool CallMessage(string methodName, object value)
        {
            MethodInfo[] candidates = FindMethods(GetType(), methodName);
            if (candidates.Length == 0) return false;
            MethodInfo m = null;
            object[] args = null;
            foreach (MethodInfo c in candidates)
            {
                ParameterInfo[] ps = c.GetParameters();
                if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) { m = c; args = new[] { value }; break; }
                if (ps.Length == 0 && m == null) { m = c; args = null; }
            }
            if (m == null) return false;
            try
            {
                object result = m.Invoke(this, args);
                IEnumerator routine = result as IEnumerator;
                if (routine != null) StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        static MethodInfo[] FindMethods(Type type, string name)
        {
            Dictionary<string, MethodInfo[]> byName;
            if (!s_Methods.TryGetValue(type, out byName)) s_Methods[type] = byName = new Dictionary<string, MethodInfo[]>();
            MethodInfo[] found;
            if (byName.TryGetValue(name, out found)) return found;
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1) continue;
                    if (list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition())) continue;
                    list.Add(m);
                }
            }
            return byName[name] = list.ToArray();
        }

        // ---- Coroutines ----

        // Runs routine up to its first yield now, then as its yields allow; it stops with this object.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (ReferenceEquals(m_GameObject, null) || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }
    }
}
