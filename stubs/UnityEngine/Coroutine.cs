// Stand-in for the Unity engine's Coroutine (UnityEngine): a running IEnumerator of a MonoBehaviour and the scheduler that resumes it per its yields.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        readonly MonoBehaviour m_Owner;
        // Nested IEnumerators yielded by the routine run on top of it.
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        int m_Frame;
        float m_ResumeAt;
        bool m_Done;

        Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            s_Running.Add(c);
            c.Step();
            return c;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Running.ToArray())
                if (c.m_Owner == (object)owner) c.Stop();
        }

        internal static void Clear() { s_Running.Clear(); }

        // Resumes the coroutines whose wait is over: at the end of the frame those that yielded
        // WaitForEndOfFrame, otherwise the rest (null and other values wait one frame, WaitForSeconds
        // scaled time, Coroutine its end, AsyncOperation isDone).
        internal static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (c.m_Done) continue;
                if (c.OwnerGone()) { c.Stop(); continue; }
                if ((c.m_Wait is WaitForEndOfFrame) != endOfFrame) continue;
                if (endOfFrame || c.Ready()) c.Step();
            }
        }

        bool OwnerGone()
        {
            return m_Owner.m_Destroyed || m_Owner.gameObject == null || !m_Owner.gameObject.activeInHierarchy;
        }

        bool Ready()
        {
            if (m_Wait is Coroutine) return ((Coroutine)m_Wait).m_Done;
            if (m_Wait is AsyncOperation) return ((AsyncOperation)m_Wait).isDone;
            if (m_Frame >= Time.frameCount) return false;
            if (m_Wait is WaitForSeconds) return Time.time >= m_ResumeAt;
            return true;
        }

        void Step()
        {
            while (!m_Done)
            {
                if (OwnerGone()) { Stop(); return; }
                IEnumerator top = m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (m_Done) return;
                if (!more)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { Finish(); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator) { m_Stack.Push((IEnumerator)y); continue; }
                m_Wait = y;
                m_Frame = Time.frameCount;
                if (y is WaitForSeconds) m_ResumeAt = Time.time + ((WaitForSeconds)y).m_Seconds;
                if (y is Coroutine && ((Coroutine)y).m_Done) continue;
                return;
            }
        }

        void Finish()
        {
            Stop();
            // Coroutines waiting for this one go on at once.
            foreach (Coroutine c in s_Running.ToArray())
                if (!c.m_Done && c.m_Wait == this) c.Step();
        }

        void Stop()
        {
            m_Done = true;
            s_Running.Remove(this);
        }
    }
}
