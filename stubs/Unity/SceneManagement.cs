// Stand-in for Unity's scene management (Scene, SceneManager, LoadSceneMode), with scene creation, loading and unloading driven by the host's part.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode { Single, Additive }

public struct Scene
{
    internal sealed class Data
    {
        internal int handle;
        internal string name;
        internal bool loaded, valid = true;
        internal readonly List<GameObject> roots = new List<GameObject>();
    }

    internal readonly Data data;
    internal Scene(Data data) { this.data = data; }

    public int handle => data?.handle ?? 0;
    public string name => data?.name;
    /// <summary>
    /// Unity gives the scene asset's real path; this stub joins a fixed folder and the name.
    /// </summary>
    public string path => data == null ? null : "Assets/Scenes/" + data.name + ".unity";
    public bool isLoaded => data != null && data.loaded;
    public bool IsValid() => data != null && data.valid;
    /// <summary>
    /// Unity throws for an unloaded scene; this stub returns its roots, or an empty array for a
    /// default scene.
    /// </summary>
    public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : data.roots.ToArray();

    public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
    public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    public override bool Equals(object other) => other is Scene s && s.handle == handle;
    public override int GetHashCode() => handle;
}

public static class SceneManager
{
    static readonly List<Scene> s_scenes = new List<Scene>();
    static Scene s_active;
    static int s_lastHandle;

    public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
    public static event UnityAction<Scene> sceneUnloaded;
    public static event UnityAction<Scene, Scene> activeSceneChanged;

    public static int sceneCount => s_scenes.Count;
    public static Scene GetSceneAt(int index) => s_scenes[index];
    public static Scene GetActiveScene() => s_active;

    /// <summary>
    /// Unity returns false for a scene that is not loaded; this stub always returns true and
    /// switches anyway.
    /// </summary>
    public static bool SetActiveScene(Scene scene)
    {
        if (scene == s_active) return true;
        var previous = s_active;
        s_active = scene;
        activeSceneChanged?.Invoke(previous, scene);
        return true;
    }

    public static void MoveGameObjectToScene(GameObject go, Scene scene)
    {
        RemoveRoot(go);
        AddRoot(scene, go);
    }

    // Host driving: an empty scene, not loaded yet, made active so that new root GameObjects land in it.
    public static Scene CreateScene(string name)
    {
        var scene = new Scene(new Scene.Data { handle = ++s_lastHandle, name = name });
        s_scenes.Add(scene);
        SetActiveScene(scene);
        return scene;
    }

    // Host driving: the scene has finished loading.
    public static void CompleteLoad(Scene scene, LoadSceneMode mode = LoadSceneMode.Single)
    {
        scene.data.loaded = true;
        sceneLoaded?.Invoke(scene, mode);
    }

    // Host driving: destroys the scene's roots and removes it; the last remaining scene (or none) becomes active.
    public static void UnloadScene(Scene scene)
    {
        foreach (var root in scene.GetRootGameObjects()) Object.Destroy(root);
        scene.data.loaded = false;
        scene.data.valid = false;
        s_scenes.Remove(scene);
        sceneUnloaded?.Invoke(scene);
        if (scene == s_active) SetActiveScene(s_scenes.Count > 0 ? s_scenes[s_scenes.Count - 1] : default);
    }

    internal static void AddRoot(Scene scene, GameObject go)
    {
        go.rootScene = scene;
        scene.data?.roots.Add(go);
    }

    internal static void RemoveRoot(GameObject go) => go.rootScene.data?.roots.Remove(go);
}
