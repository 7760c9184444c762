/*
 * Unit tests for the plugin's core helpers: joining text parts, finding one localized text under a
 * panel, reading rendered text, translating terms, and stepping a narration cue cursor by video
 * frame. Tests that check spoken output create a PluginHost in a using block and read the spoken
 * lines from host.Spoken.
 */
using RhythmAnimalCafeAccess.Core;
using UnityEngine;
using Xunit;

namespace RhythmAnimalCafeAccess.Tests;

public class CoreRulesTests
{
    /// <summary>
    /// Each part is trimmed, null, empty and whitespace-only parts are dropped, and the rest keep
    /// their order, joined by a comma and a space.
    /// </summary>
    [Fact]
    public void JoinSkipsBlankPartsAndKeepsOrder() =>
        Assert.Equal("Title, Body", UiText.Join(" Title ", null, "  ", "", "Body"));

    [Fact]
    public void FindLocalizedNeedsExactlyOneMatchAndReportsAMissingPartOnce()
    {
        using var host = new PluginHost();
        var panel = PluginHost.Add<Canvas>(PluginHost.Scene("Find"), "Panel");
        PluginHost.Text(panel, "Other", "Other", "Id_Other");
        // Only Id_Other is present, so there is no match for Id_Title.
        Assert.Null(UiText.FindLocalized(panel, "Id_Title"));
        var title = PluginHost.Text(panel, "Title", "Title", "Id_Title");
        Assert.Same(title, UiText.FindLocalized(panel, "Id_Title"));
        // A second text with Id_Title makes the match ambiguous, so the lookup gives null again;
        // across the two failed lookups the term is spoken only once.
        PluginHost.Text(panel, "Copy", "Title", "Id_Title");
        Assert.Null(UiText.FindLocalized(panel, "Id_Title"));
        Assert.Equal(new[] { "Id_Title" }, host.Spoken);
    }

    [Fact]
    public void RenderedTextDropsRichTextTagsAndBreaksLines()
    {
        var text = new GameObject("Text").AddComponent<TMPro.TextMeshProUGUI>();
        // The tags are removed, the br tag becomes a newline and the outer spaces are trimmed,
        // which leaves Best score, a newline and 100.
        text.text = " <b>Best</b> <color=#fff>score</color><br>100 ";
        Assert.Equal("Best score\n100", RenderedText.Read(text));
    }

    [Fact]
    public void LocGivesTheGameTranslationOfATermElseTheTextItself()
    {
        PluginHost.Translate("Id_Loc_Test", "Settings");
        Assert.Equal("Settings", Loc.Get("Id_Loc_Test"));
        // A string with no registered translation comes back unchanged.
        Assert.Equal("Already rendered", Loc.Get("Already rendered"));
    }

    [Fact]
    public void NarrationCursorReturnsEachReachedCueOnceAndOnlyTheNewestOfThoseSkipped()
    {
        // The cues sit at frames 0, 10, 20 and 30, and Advance returns a cue index or -1. Frame 5
        // reaches cue 0. Frame 6 reaches nothing new. Frame 25 passes cues 1 and 2 but returns
        // only 2. Going back to frame 0 gives -1. Frame 30 gives 3. Frame 90, past the last cue,
        // gives -1.
        var cursor = new NarrationFrameCursor(new long[] { 0, 10, 20, 30 });
        Assert.Equal(0, cursor.Advance(5));
        Assert.Equal(-1, cursor.Advance(6));
        Assert.Equal(2, cursor.Advance(25));
        Assert.Equal(-1, cursor.Advance(0));
        Assert.Equal(3, cursor.Advance(30));
        Assert.Equal(-1, cursor.Advance(90));
    }
}
