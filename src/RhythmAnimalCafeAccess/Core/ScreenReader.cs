/*
 * Wraps Tolk for the plugin: Initialize loads it and logs which screen reader it detected, Say
 * hands text straight to Tolk.Output, and Shutdown unloads it, so speech belongs between those two
 * calls.
 */
using DavyKager;

namespace RhythmAnimalCafeAccess.Core;

/// <summary>Speaks through the player's screen reader by way of Tolk.</summary>
public static class ScreenReader
{
    public static void Initialize()
    {
        Tolk.Load();
        var reader = Tolk.DetectScreenReader();
        DebugLogger.Info(reader is null ? "Tolk loaded; no screen reader detected." : "Tolk loaded; screen reader: " + reader);
    }

    public static void Say(string text) => Tolk.Output(text);

    public static void Shutdown()
    {
        Tolk.Unload();
        DebugLogger.Info("Tolk unloaded.");
    }
}
