/*
 * Finds the game's TMP_Text labels and reports native parts it can't find. FindLocalized picks the
 * one text whose I2 Localize term equals a key, under a component or across a scene's roots,
 * inactive objects included. ButtonLabel wants exactly one label under a control. Every failure
 * goes through Report, which logs and speaks the missing name once per identity and name until
 * Initialize clears the record.
 */
using System;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace RhythmAnimalCafeAccess.Core;

/// <summary>Finds and reads the game's own texts, and reports a native part that can't be found.</summary>
public static class UiText
{
    /// <summary>
    /// Holds "identity|what" keys already reported, so the same part missing on a different object
    /// is reported again.
    /// </summary>
    private static readonly HashSet<string> Reported = new();

    public static void Initialize() => Reported.Clear();

    /// <summary>Logs and speaks a missing native part, once for each context and name.</summary>
    public static void Missing(Component? context, string what)
    {
        // The instance id decides whether the part was already reported; the object path only goes
        // into the log, so two objects with the same name each report.
        var identity = context == null ? "none" : context.GetInstanceID().ToString();
        var path = context == null ? "none" : ObjectPath(context.transform);
        Report(identity, context == null ? "none" : context.GetType().FullName, path, what);
    }

    public static TMP_Text? FindLocalized(Component root, string key) =>
        Single(root.GetComponentsInChildren<TMP_Text>(true), key, () => Missing(root, key));

    public static TMP_Text? FindLocalized(Scene scene, string key)
    {
        var texts = new List<TMP_Text>();
        foreach (var root in scene.GetRootGameObjects()) texts.AddRange(root.GetComponentsInChildren<TMP_Text>(true));
        // A scene has no component, so its handle serves as the identity and its asset path as the
        // logged path.
        return Single(texts, key, () => Report("scene:" + scene.handle, typeof(Scene).FullName, scene.path, key));
    }

    public static TMP_Text? ButtonLabel(Selectable? control)
    {
        if (control == null)
        {
            Missing(null, "Button label");
            return null;
        }
        var labels = control.GetComponentsInChildren<TMP_Text>(true);
        // Zero labels and several labels both fail: for example, a button holding both an icon
        // text and a caption gives count=2.
        if (labels.Length == 1) return labels[0];
        Missing(control, "Button label count=" + labels.Length);
        return null;
    }

    public static string Read(TMP_Text? text)
    {
        if (text == null)
        {
            Missing(null, "TMP_Text");
            return string.Empty;
        }
        return (text.text ?? string.Empty).Trim();
    }

    /// <summary>The parts that aren't blank, trimmed and in order, as one utterance.</summary>
    public static string Join(params string?[] parts)
    {
        var kept = new List<string>();
        foreach (var part in parts)
            if (!string.IsNullOrWhiteSpace(part)) kept.Add(part!.Trim());
        // For example, (" Play ", null, "", "Song") gives "Play, Song".
        return string.Join(", ", kept.ToArray());
    }

    private static TMP_Text? Single(IEnumerable<TMP_Text> texts, string key, Action missing)
    {
        TMP_Text? found = null;
        var count = 0;
        foreach (var text in texts)
        {
            var localize = text.GetComponent<Localize>();
            if (localize == null || localize.Term != key) continue;
            found = text;
            count++;
        }
        // A duplicated term fails just like a missing one: with two matches, nothing is returned.
        if (count == 1) return found;
        missing();
        return null;
    }

    private static void Report(string identity, string type, string path, string what)
    {
        if (!Reported.Add(identity + "|" + what)) return;
        DebugLogger.Error("Native part is missing: what=\"" + what + "\" context=" + type + " path=\"" + path + "\"");
        // The name goes through Loc.Get, so a game term is spoken translated and anything else is
        // spoken as written.
        ScreenReader.Say(Loc.Get(what));
    }

    private static string ObjectPath(Transform current)
    {
        var segments = new List<string>();
        for (; current != null; current = current.parent) segments.Insert(0, current.name);
        return string.Join("/", segments.ToArray());
    }
}
