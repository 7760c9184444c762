// Stand-in for Unity's GameObject, Component, Behaviour, MonoBehaviour and Transform: the hierarchy, activation and component look-ups.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal Scene rootScene;
    bool m_active = true;

    public GameObject(string name = "New Game Object")
    {
        this.name = name;
        transform = new Transform();
        Attach(transform);
        SceneManager.AddRoot(SceneManager.GetActiveScene(), this);
    }

    public Transform transform { get; }
    public bool activeSelf => m_active;
    public bool activeInHierarchy => m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public Scene scene => transform.root.gameObject.rootScene;

    public void SetActive(bool value)
    {
        m_active = value;
        // Activation here only runs pending Awakes, while Unity also sends OnEnable on activation
        // and OnDisable on deactivation, which this stub does not send.
        if (activeInHierarchy) AwakeTree();
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType)
    {
        var component = (Component)Activator.CreateInstance(componentType, true);
        Attach(component);
        if (activeInHierarchy) Awake(component);
        return component;
    }

    void Attach(Component component)
    {
        component.m_gameObject = this;
        components.Add(component);
    }

    // Runs the pending Awakes of this now active object and its active children: parents first, components in add order.
    internal void AwakeTree()
    {
        foreach (var component in components.ToArray())
            if (!component.awoken && component && activeInHierarchy) Awake(component);
        foreach (var child in transform.children.ToArray())
            if (child.gameObject.activeInHierarchy) child.gameObject.AwakeTree();
    }

    static void Awake(Component component)
    {
        component.awoken = true;
        Message(component, "Awake");
        Frame.pendingStarts.Add(component);
    }

    internal override void DestroyNow()
    {
        foreach (var component in components.ToArray())
            if (!(component is Transform)) Destroy(component);
        foreach (var child in transform.children.ToArray()) Destroy(child.gameObject);
        if (transform.parent is Transform parent) parent.children.Remove(transform);
        else SceneManager.RemoveRoot(this);
        transform.destroyed = true;
        destroyed = true;
    }

    internal T[] Components<T>()
    {
        var found = new List<T>();
        foreach (var component in components)
            if (component is T t) found.Add(t);
        return found.ToArray();
    }

    public T GetComponent<T>()
    {
        foreach (var component in components)
            if (component is T t) return t;
        return default;
    }

    public T GetComponentInParent<T>()
    {
        // This stub also searches inactive objects, unlike Unity's GetComponentInParent without
        // arguments, which returns components only from active objects.
        for (var t = transform; t != null; t = t.parent)
        {
            var found = t.gameObject.GetComponent<T>();
            if (found != null) return found;
        }
        return default;
    }

    public T[] GetComponentsInParent<T>(bool includeInactive = false)
    {
        var found = new List<T>();
        for (var t = transform; t != null; t = t.parent)
            if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.Components<T>());
        return found.ToArray();
    }

    public T GetComponentInChildren<T>(bool includeInactive = false)
    {
        var found = GetComponentsInChildren<T>(includeInactive);
        return found.Length > 0 ? found[0] : default;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var found = new List<T>();
        Collect(found, includeInactive);
        return found.ToArray();
    }

    void Collect<T>(List<T> found, bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) return;
        found.AddRange(Components<T>());
        foreach (var child in transform.children) child.gameObject.Collect(found, includeInactive);
    }
}

public class Component : Object
{
    internal GameObject m_gameObject;
    internal bool awoken;

    public GameObject gameObject => m_gameObject;
    public Transform transform => m_gameObject.transform;
    public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

    public T GetComponent<T>() => m_gameObject.GetComponent<T>();
    public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
    public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_gameObject.GetComponentsInParent<T>(includeInactive);

    // As Unity: OnDestroy only reaches a component whose Awake ran.
    internal override void DestroyNow()
    {
        if (awoken) Message(this, "OnDestroy");
        m_gameObject.components.Remove(this);
        destroyed = true;
    }
}

public class Behaviour : Component
{
    /// <summary>
    /// A plain flag in this stub, whereas Unity's enabled setter also sends OnEnable or OnDisable
    /// to a behaviour on an active object.
    /// </summary>
    public bool enabled { get; set; } = true;
    public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour { }

public class Transform : Component, IEnumerable
{
    internal readonly List<Transform> children = new List<Transform>();
    Transform m_parent;

    internal Transform() { }

    public Transform parent { get => m_parent; set => SetParent(value); }
    public int childCount => children.Count;
    public Transform root => m_parent == null ? this : m_parent.root;
    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        if (ReferenceEquals(parent, m_parent)) return;
        var scene = gameObject.scene;
        if (m_parent != null) m_parent.children.Remove(this);
        else SceneManager.RemoveRoot(gameObject);
        m_parent = parent;
        if (parent != null) parent.children.Add(this);
        else SceneManager.AddRoot(scene, gameObject);
        if (gameObject.activeInHierarchy) gameObject.AwakeTree();
    }

    // '/'-separated names of direct children, inactive ones included.
    public Transform Find(string path)
    {
        var t = this;
        foreach (var part in path.Split('/'))
        {
            t = t.children.Find(child => child.name == part);
            if (t == null) return null;
        }
        return t;
    }

    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
}
