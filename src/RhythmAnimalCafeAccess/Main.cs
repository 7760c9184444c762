/*
 * Builds the accessibility layer when BepInEx loads the plugin and tears it down when the plugin
 * object is destroyed. Awake starts logging and the screen reader, then creates the UI, page
 * lifecycle, debug input and game page handlers and wires their events. The static properties are
 * how Harmony patches reach these handlers, so patches assume Awake has already run.
 */
using BepInEx;
using HarmonyLib;
using RhythmAnimalCafeAccess.Handlers;

namespace RhythmAnimalCafeAccess;

[BepInPlugin(PluginId, "RhythmAnimalCafeAccess", "0.8.4")]
public sealed class Main : BaseUnityPlugin
{
    internal const string PluginId = "rhythmanimalcafe.accessibility";

    private GamePageHandler? _gamePages;

    internal static PageLifecycleHandler? Pages { get; private set; }
    internal static UiAccessibilityHandler? Ui { get; private set; }
    internal static DebugInputHandler? DebugInput { get; private set; }

    private void Awake()
    {
        Core.DebugLogger.Initialize(Logger);
        Core.DebugLogger.Info("Plugin starting; debug logging starts disabled; Ctrl+D toggles it in supported menus; reading shortcuts are scoped to native social details and Credits.");
        // The config value is read once here, so changing SpeakPageNames takes effect only on the
        // next load.
        var speakPageNames = Config.Bind("Diagnostics", "SpeakPageNames", false, "Speak actual runtime identifiers when entering a scene, panel or title state.").Value;
        Core.ScreenReader.Initialize();
        Ui = new UiAccessibilityHandler();
        Ui.Initialize();
        UnityEngine.SceneManagement.SceneManager.sceneUnloaded += Ui.SceneUnloaded;
        Pages = new PageLifecycleHandler(speakPageNames);
        DebugInput = new DebugInputHandler();
        _gamePages = new GamePageHandler(Pages);
        _gamePages.Initialize();
        // Subscribing before Pages.Initialize lets the game page handler receive any
        // SceneAvailable raised during initialization.
        Pages.SceneAvailable += _gamePages.ObserveScene;
        Pages.Initialize();
        Core.DebugLogger.Info("Plugin initialized. Native scene events and verified game page lifecycle hooks are active.");
    }

    private void OnDestroy()
    {
        DebugInput?.Dispose();
        // The handler is unsubscribed from Pages before Pages itself is disposed on the next line.
        if (_gamePages is not null) { _gamePages.Dispose(); Pages!.SceneAvailable -= _gamePages.ObserveScene; }
        Pages?.Dispose();
        if (Ui is not null)
        {
            UnityEngine.SceneManagement.SceneManager.sceneUnloaded -= Ui.SceneUnloaded;
            Ui.Dispose();
        }
        Core.ScreenReader.Shutdown();
    }
}
