// Stand-in for I2 Localization (Localize, LocalizationManager): a term per component and its translations, which the host's part supplies.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc;

public class Localize : MonoBehaviour
{
    public string Term { get; set; }
}

public static class LocalizationManager
{
    static readonly Dictionary<(string language, string term), string> s_translations = new Dictionary<(string, string), string>();

    public static string CurrentLanguage { get; set; } = "English";

    public static string GetTranslation(string Term) =>
        s_translations.TryGetValue((CurrentLanguage, Term), out var translation) ? translation : null;

    // Host driving: stands in for I2's language sources.
    public static void AddTranslation(string language, string term, string translation) => s_translations[(language, term)] = translation;
}
