// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvents with runtime listeners and persistent calls (serialized in the game, supplied by the host's part here).
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);
public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

public abstract class UnityEventBase
{
    readonly List<(Object target, string method)> m_persistentCalls = new List<(Object, string)>();

    public int GetPersistentEventCount() => m_persistentCalls.Count;
    public string GetPersistentMethodName(int index) => m_persistentCalls[index].method;
    public Object GetPersistentTarget(int index) => m_persistentCalls[index].target;

    // Host driving: in Unity these calls are serialized with the scene.
    public void AddPersistentCall(Object target, string methodName) => m_persistentCalls.Add((target, methodName));

    // Persistent calls run before the runtime listeners; a method with one parameter gets the argument.
    internal void InvokePersistent(object[] args)
    {
        foreach (var (target, method) in m_persistentCalls.ToArray())
        {
            if (!target) continue;
            // In this stub a one-parameter method always gets the event's argument, whereas a
            // Unity persistent call also carries a mode and may pass a serialized constant
            // instead.
            var m = Find(target, method, args.Length) ?? Find(target, method, 0);
            Object.Call(m, target, m.GetParameters().Length == 0 ? null : args);
        }
    }

    static MethodInfo Find(Object target, string name, int parameterCount)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var type = target.GetType(); type != null; type = type.BaseType)
            foreach (var m in type.GetMethods(flags))
                if (m.Name == name && m.GetParameters().Length == parameterCount) return m;
        return null;
    }
}

public class UnityEvent : UnityEventBase
{
    readonly List<UnityAction> m_listeners = new List<UnityAction>();

    public void AddListener(UnityAction call) => m_listeners.Add(call);
    public void RemoveListener(UnityAction call) => m_listeners.Remove(call);

    public void Invoke()
    {
        InvokePersistent(new object[0]);
        foreach (var listener in m_listeners.ToArray()) listener();
    }
}

public class UnityEvent<T0> : UnityEventBase
{
    readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

    public void AddListener(UnityAction<T0> call) => m_listeners.Add(call);
    public void RemoveListener(UnityAction<T0> call) => m_listeners.Remove(call);

    public void Invoke(T0 arg0)
    {
        InvokePersistent(new object[] { arg0 });
        foreach (var listener in m_listeners.ToArray()) listener(arg0);
    }
}
