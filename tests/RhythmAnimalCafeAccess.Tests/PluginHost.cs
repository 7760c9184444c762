/*
 * Starts the accessibility plugin through the BepInEx chainloader with Console.Out redirected into
 * a buffer, so the speech lines it writes can be read back and compared. Dispose shuts the plugin
 * down and resets shared state. The static helpers build inactive scenes, child components, texts
 * and selections. Test parallelization is disabled for the assembly, because Console.Out, the
 * config path and the loaded scenes are process-wide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RhythmAnimalCafeAccess.Tests;

/// <summary>Loads the plugin as the example does, with standard output captured, and unloads everything again.</summary>
public sealed class PluginHost : IDisposable
{
    private readonly StringWriter _output = new();
    /// <summary>
    /// The console in use before the host was created; Dispose puts it back last.
    /// </summary>
    private readonly TextWriter _console = Console.Out;

    public PluginHost(string? config = null)
    {
        // Each host gets a fresh temporary config folder. The optional config text is written
        // there as the plugin's cfg file before LoadPlugins, and Console.Out is redirected first,
        // so output during loading is captured.
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        if (config != null) File.WriteAllText(Path.Combine(Paths.ConfigPath, "rhythmanimalcafe.accessibility.cfg"), config);
        Console.SetOut(_output);
        Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "RhythmAnimalCafeAccess.dll"));
    }

    /// <summary>
    /// Everything written since the last Clear. Spoken keeps only lines that start with '[Tolk] '
    /// and strips those 7 characters and a trailing carriage return, so '[Tolk] Yes\r' becomes
    /// 'Yes'.
    /// </summary>
    public string Output => _output.ToString();

    /// <summary>What the screen reader was told since the last <see cref="Clear"/>.</summary>
    public List<string> Spoken => Output.Split('\n').Where(l => l.StartsWith("[Tolk] ")).Select(l => l.Substring(7).TrimEnd('\r')).ToList();

    /// <summary>
    /// Assert.Single fails unless exactly one entry was spoken.
    /// </summary>
    public string Last => Assert.Single(Spoken);

    public void Clear() => _output.GetStringBuilder().Clear();

    /// <summary>A new scene with an inactive root to build under; <see cref="Load"/> activates and loads it.</summary>
    public static GameObject Scene(string name)
    {
        SceneManager.CreateScene(name);
        var root = new GameObject(name + " Root");
        root.SetActive(false);
        return root;
    }

    /// <summary>
    /// Tests build everything under the root before calling this, and clear the output afterwards
    /// when setup speech must not count.
    /// </summary>
    public static void Load(GameObject root)
    {
        root.SetActive(true);
        SceneManager.CompleteLoad(root.scene);
        Frame.Run();
    }

    public static T Add<T>(Component parent, string name) where T : Component => Add<T>(parent.gameObject, name);

    public static T Add<T>(GameObject parent, string name) where T : Component
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child.AddComponent<T>();
    }

    /// <summary>A text under <paramref name="parent"/>, localized with <paramref name="term"/> when given.</summary>
    public static TextMeshProUGUI Text(Component parent, string name, string text, string? term = null)
    {
        var label = Add<TextMeshProUGUI>(parent, name);
        label.text = text;
        if (term != null) label.gameObject.AddComponent<Localize>().Term = term;
        return label;
    }

    public static void Translate(string term, string text) => LocalizationManager.AddTranslation(LocalizationManager.CurrentLanguage, term, text);

    /// <summary>
    /// Passing null clears the selection.
    /// </summary>
    public static void Select(Component? control) => EventSystem.current.SetSelectedGameObject(control == null ? null : control.gameObject);

    public void Dispose()
    {
        // Destroying the manager object shuts the plugin down. Every scene is then unloaded and
        // the static current lobby panel is reset for the next test. Console.Out is restored last,
        // so shutdown output is still captured.
        UnityEngine.Object.Destroy(Chainloader.ManagerObject);
        while (SceneManager.sceneCount > 0) SceneManager.UnloadScene(SceneManager.GetSceneAt(0));
        LobbyPanel.CurrentPanel = null;
        Console.SetOut(_console);
    }
}
