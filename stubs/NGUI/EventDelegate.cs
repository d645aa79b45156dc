// Stand-in for NGUI's EventDelegate: a list entry that calls back a method; Add/Set/Remove/Execute on lists of them.
// One made of a target and a method's name (as the editor wires it) is kept when the object is copied.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [System.NonSerialized] Callback mCallback;
    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    public bool oneShot = false;

    public EventDelegate(Callback call) { mCallback = call; }

    // The named method is called with its parameters' default values.
    public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

    public bool Execute()
    {
        if (mCallback == null && mTarget != null)
        {
            System.Reflection.MethodInfo method = mTarget.GetType().GetMethod(mMethodName);
            method.Invoke(mTarget, System.Array.ConvertAll(method.GetParameters(), p => p.DefaultValue));
            return true;
        }
        if (mCallback == null) return false;
        mCallback();
        return true;
    }

    public override bool Equals(object obj)
    {
        if (obj == null) return mCallback == null;
        Callback cb = obj as Callback;
        if (cb != null) return cb.Equals(mCallback);
        EventDelegate del = obj as EventDelegate;
        return del != null && Equals(del.mCallback, mCallback);
    }

    public override int GetHashCode() { return mCallback != null ? mCallback.GetHashCode() : 0; }

    // Calls each entry in order; one-shot entries leave the list after they ran.
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; )
        {
            EventDelegate del = list[i];
            if (del != null)
            {
                del.Execute();
                if (i >= list.Count) break;
                if (list[i] != del) continue;
                if (del.oneShot) { list.RemoveAt(i); continue; }
            }
            ++i;
        }
    }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        EventDelegate del = new EventDelegate(callback);
        list.Clear();
        list.Add(del);
        return del;
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

    // A callback already in the list is not added twice.
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return null;
        foreach (EventDelegate d in list) if (d != null && d.Equals(callback)) return d;
        EventDelegate del = new EventDelegate(callback);
        del.oneShot = oneShot;
        list.Add(del);
        return del;
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i] != null && list[i].Equals(callback))
            {
                list.RemoveAt(i);
                return true;
            }
        }
        return false;
    }
}
