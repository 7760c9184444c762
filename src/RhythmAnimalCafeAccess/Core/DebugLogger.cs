/*
 * Keeps the BepInEx log source given to Initialize and forwards info, warnings and errors to it,
 * dropping every call made before Initialize. Toggle flips the diagnostics flag, which Initialize
 * resets to off, and logs the new state.
 */
using BepInEx.Logging;

namespace RhythmAnimalCafeAccess.Core;

/// <summary>Writes the plugin's log through BepInEx; <see cref="Enabled"/> gates the verbose diagnostic traces.</summary>
public static class DebugLogger
{
    private static ManualLogSource? _log;

    public static bool Enabled { get; private set; }

    public static void Initialize(ManualLogSource log)
    {
        _log = log;
        Enabled = false;
    }

    public static void Info(string message) => _log?.LogInfo(message);

    public static void Warning(string message) => _log?.LogWarning(message);

    public static void Error(string message) => _log?.LogError(message);

    public static bool Toggle()
    {
        Enabled = !Enabled;
        Info("Diagnostics " + (Enabled ? "enabled" : "disabled") + ".");
        return Enabled;
    }
}
