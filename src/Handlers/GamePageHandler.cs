/*
 * Installs the Harmony patches in this assembly and attaches a PanelLifecycleHandler to each
 * LobbyPanel in a scene. It records the state of open panels, title screens and UI groups through
 * the shared PageLifecycleHandler. Initialize sets the static Current before patching. Observers
 * are dropped through Release, and Dispose removes the patches and destroys the observers still
 * held.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using RhythmAnimalCafeAccess.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RhythmAnimalCafeAccess.Handlers;

public sealed class GamePageHandler : IDisposable
{
    private readonly PageLifecycleHandler _pages;
    private readonly Harmony _harmony = new Harmony(Main.PluginId);
    private readonly HashSet<PanelLifecycleHandler> _observers = new HashSet<PanelLifecycleHandler>();
    /// <summary>
    /// Only Initialize sets this, and Dispose does not clear it.
    /// </summary>
    internal static GamePageHandler Current { get; private set; }

    public GamePageHandler(PageLifecycleHandler pages)
    {
        _pages = pages ?? throw new ArgumentNullException(nameof(pages));
    }

    public void Initialize()
    {
        Current = this;
        // If patching throws, the error is logged and spoken, then rethrown, and Current stays set
        // to this instance.
        try { _harmony.PatchAll(typeof(GamePageHandler).Assembly); }
        catch (Exception exception)
        {
            DebugLogger.Error("Game lifecycle patch installation failed: " + exception);
            ScreenReader.Say(Loc.Get(exception.Message));
            throw;
        }
    }

    public void ObservePanel(LobbyPanel panel)
    {
        var observer = panel.GetComponent<PanelLifecycleHandler>();
        // An existing observer is reused and initialized again rather than duplicated, and the
        // HashSet ignores a repeated Add.
        if (observer == null) observer = panel.gameObject.AddComponent<PanelLifecycleHandler>();
        if (observer == null)
        {
            DebugLogger.Error("Could not attach lifecycle observer to " + panel.gameObject.name);
            ScreenReader.Say(Loc.Get(panel.gameObject.name));
            return;
        }
        observer.Initialize(panel, _pages, this);
        _observers.Add(observer);
    }

    public void ObserveScene(Scene scene)
    {
        Main.Ui.ObserveLobbyScene(scene);
        foreach (var root in scene.GetRootGameObjects())
        {
            foreach (var panel in root.GetComponentsInChildren<LobbyPanel>(true))
            {
                ObservePanel(panel);
                // Passing true to GetComponentsInChildren includes inactive objects, but only
                // panels open at scan time get a snapshot.
                if (panel.IsOpen) _pages.RecordObject("PanelSnapshot", panel, panel.CurrentTransitionMode.ToString());
            }
            foreach (var title in root.GetComponentsInChildren<TitleScreenManager>(true))
                _pages.RecordObject("TitleStateSnapshot", title, title.CurrentState.ToString());
            foreach (var group in root.GetComponentsInChildren<HidableUIGroup>(true))
                _pages.RecordObject("GroupStateSnapshot", group, "IsShown=" + group.IsShown);
        }
    }

    public void Release(PanelLifecycleHandler observer)
    {
        _observers.Remove(observer);
    }

    public void Dispose()
    {
        // Passing this instance's Id removes only the patches registered under Main.PluginId.
        _harmony.UnpatchAll(_harmony.Id);
        // The loop runs over a copy of the set. The null check uses Unity's overloaded equality,
        // so observers already destroyed are skipped.
        foreach (var observer in new List<PanelLifecycleHandler>(_observers))
            if (observer != null) { observer.Unbind(); UnityEngine.Object.Destroy(observer); }
        _observers.Clear();
    }
}
