// Stand-in for Unity's UnityEngine.Object and player loop: identity, Destroy, the null comparison of destroyed objects, and the Awake/Start/OnDestroy messages.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public class Object
{
    static int s_lastId;
    readonly int m_id = ++s_lastId;
    internal bool destroyed;

    public virtual string name { get; set; }
    public int GetInstanceID() => m_id;
    public override string ToString() => name;

    public static void Destroy(Object obj)
    {
        if (obj) obj.DestroyNow();
    }

    // As Unity's: the object's root leaves its scene, so unloading that scene does not destroy it.
    public static void DontDestroyOnLoad(Object target)
    {
        var go = target as GameObject ?? ((Component)target).gameObject;
        SceneManager.MoveGameObjectToScene(go.transform.root.gameObject, default);
    }

    internal virtual void DestroyNow() => destroyed = true;

    public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj.destroyed;

    public static bool operator ==(Object a, Object b)
    {
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return (bool)a == (bool)b;
        return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => other is Object o && this == o;
    public override int GetHashCode() => m_id;

    // Sends a message as Unity does: a parameterless method of that name, private or public, on the runtime type or a base type.
    internal static void Message(Object target, string method)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var m = type.GetMethod(method, flags, null, Type.EmptyTypes, null);
            if (m != null) { Call(m, target, null); return; }
        }
    }

    internal static void Call(MethodInfo method, object target, object[] args)
    {
        try { method.Invoke(target, args); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
    }
}

// Stand-in for Unity's player loop: the host's part calls Run for a frame step, which runs the pending Start messages.
public static class Frame
{
    internal static readonly List<Component> pendingStarts = new List<Component>();

    public static void Run()
    {
        while (pendingStarts.Count > 0)
        {
            var batch = pendingStarts.ToArray();
            pendingStarts.Clear();
            foreach (var component in batch)
                if (component) Object.Message(component, "Start");
        }
    }
}
