/*
 * Strips rich-text markup from a TMP_Text. Read removes the tags with its own patterns, ReadParsed
 * leaves that to TextMeshPro, and a null text is reported through UiText and reads as empty.
 */
using System.Text.RegularExpressions;
using TMPro;

namespace RhythmAnimalCafeAccess.Core;

/// <summary>Reads a text as the player sees it, without its rich-text tags.</summary>
public static class RenderedText
{
    private static readonly Regex LineBreak = new("<br\\s*/?>", RegexOptions.IgnoreCase);
    private static readonly Regex Tag = new("<[^<>]*>");

    public static string Read(TMP_Text? text)
    {
        if (text == null)
        {
            UiText.Missing(null, "TMP_Text");
            return string.Empty;
        }
        // Breaks are replaced before other tags are removed, so "a<br/>b" becomes "a", newline,
        // "b" rather than "ab".
        return Tag.Replace(LineBreak.Replace(text.text ?? string.Empty, "\n"), string.Empty).Trim();
    }

    public static string ReadParsed(TMP_Text text) => text.GetParsedText().Trim();
}
