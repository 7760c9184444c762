/*
 * Turns texts into what the player hears. Game terms go through I2 Localization in its current
 * language, while image states, plugin messages and narration cues come from fixed English tables.
 * Get(string) quietly falls back to the text it was given, whereas GetGameKey logs an error for a
 * term the game should know. The table look-ups use the dictionary indexer, which throws for a
 * missing key, so each new enum value or cue id needs an entry here.
 */
using I2.Loc;

namespace RhythmAnimalCafeAccess.Core;

/// <summary>The game's translations (I2 Localization) and the plugin's own English texts.</summary>
public static class Loc
{
    /// <summary>
    /// CalibrationProgress is a composite format pattern with two slots: for example, 3 and 10
    /// would give "3 of 10".
    /// </summary>
    private static readonly Dictionary<ImageDescription, string> Images = new()
    {
        [ImageDescription.Checked] = "checked",
        [ImageDescription.Unchecked] = "not checked",
        [ImageDescription.Close] = "Close",
        [ImageDescription.CalibrationProgress] = "{0} of {1}",
        [ImageDescription.Locked] = "locked",
        [ImageDescription.Placed] = "placed",
        [ImageDescription.Unplaced] = "not placed",
        [ImageDescription.DialogueAvailable] = "dialogue available",
        [ImageDescription.Like] = "Like",
        [ImageDescription.Unlike] = "Unlike",
        [ImageDescription.Comments] = "Comments",
        [ImageDescription.TabPrevious] = "Previous tab",
        [ImageDescription.TabNext] = "Next tab",
    };

    private static readonly Dictionary<ModMessage, string> Messages = new()
    {
        [ModMessage.CreditsReadingHint] = "Press ] to read the next line and [ to read the previous line.",
        [ModMessage.CommentReadingHint] = "Press ] to read the next comment and [ to read the previous comment.",
        [ModMessage.DiagnosticsEnabled] = "Accessibility diagnostics on",
        [ModMessage.DiagnosticsDisabled] = "Accessibility diagnostics off",
    };

    /// <summary>
    /// Keyed by cue id, so Get(NarrationCue) works only for a cue whose id has an entry here; the
    /// placeholder cue is the only one listed.
    /// </summary>
    private static readonly Dictionary<string, string> Cues = new()
    {
        [OpeningNarrationCatalog.PlaceholderCueId] = "The opening video is playing.",
    };

    /// <summary>The game's translation when <paramref name="text"/> is one of its terms, else the text itself.</summary>
    public static string Get(string text)
    {
        // Null or empty text comes back unchanged and is never looked up as a term.
        if (string.IsNullOrEmpty(text)) return text;
        var translation = LocalizationManager.GetTranslation(text);
        return string.IsNullOrEmpty(translation) ? text : translation;
    }

    /// <summary>The game's translation of a term the plugin names; a term with none is reported and returned as it is.</summary>
    public static string GetGameKey(string key)
    {
        var translation = LocalizationManager.GetTranslation(key);
        if (!string.IsNullOrEmpty(translation)) return translation;
        DebugLogger.Error("The game's localization has no translation for term=\"" + key + "\" language=\"" + LocalizationManager.CurrentLanguage + "\"");
        return key;
    }

    public static string Get(ImageDescription image) => Images[image];

    public static string Get(ModMessage message) => Messages[message];

    public static string Get(NarrationCue cue) => Cues[cue.Id];
}
