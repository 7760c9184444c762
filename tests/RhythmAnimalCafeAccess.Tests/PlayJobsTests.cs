/*
 * Checks what the plugin speaks for story dialogue, the comic opening, tutorial prompts and the
 * results screen. Each test builds components under a PluginHost.Scene root, calls Load and clears
 * the output. It then drives the game components directly and compares host.Spoken or host.Last
 * with the expected speech. Typer and Set are shared builders for typewriter text and for text
 * held in non-public fields.
 */
using Dialogue;
using Febucci.UI.Core;
using GameLobbyV2;
using HarmonyLib;
using LobbyTutorialSystem;
using MoreMountains.Feedbacks;
using Salt;
using Settlement;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace RhythmAnimalCafeAccess.Tests;

public class PlayJobsTests
{
    /// <summary>
    /// Puts the text, TAnimCore and TypewriterCore on one child named Line, so the typewriter and
    /// the text it shows share a GameObject.
    /// </summary>
    static TypewriterCore Typer(Component parent)
    {
        var text = PluginHost.Text(parent, "Line", "");
        text.gameObject.AddComponent<TAnimCore>();
        return text.gameObject.AddComponent<TypewriterCore>();
    }

    /// <summary>
    /// Creates a text child named after the field, stores it in that field by name through
    /// Traverse, and returns it so the test keeps a handle.
    /// </summary>
    static TextMeshProUGUI Set(Component owner, string field, string text)
    {
        var label = PluginHost.Text(owner, field, text);
        Traverse.Create(owner).Field(field).SetValue(label);
        return label;
    }

    [Fact]
    public void DialogueSpeaksSpeakerAndShownLine()
    {
        using var host = new PluginHost();
        var root = PluginHost.Scene("Story");
        var bubble = PluginHost.Add<DialogueBubbleLineView>(root, "Bubble");
        bubble.typewriter = Typer(bubble);
        bubble.characterNameText = PluginHost.Text(bubble, "Name", "Mia");
        bubble.characterNameContainer = bubble.characterNameText.gameObject;
        var tutorial = PluginHost.Add<TutorialDialogueLineView>(root, "Tutorial");
        tutorial.typewriter = Typer(tutorial);
        var script = PluginHost.Add<LobbyTextScriptPlayer>(root, "Script");
        script.typewriter = Typer(script);
        PluginHost.Load(root);
        host.Clear();

        // The speaker name is expected to lead the first line while its container is active, with
        // tags stripped. 'Bye' has no name once the container is hidden, and a line run on the
        // inactive bubble is not spoken.
        bubble.RunLine("<b>Hello</b> there");
        bubble.characterNameContainer.SetActive(false);
        bubble.RunLine("Bye");
        tutorial.RunLine("Tap <i>now</i>");
        script.typewriter.ShowText("Press any key");
        bubble.gameObject.SetActive(false);
        bubble.RunLine("Hidden");
        Assert.Equal(["Mia, Hello there", "Bye", "Tap now", "Press any key"], host.Spoken);
    }

    [Fact]
    public void OpeningSpeaksLevelWhenPanelsComplete()
    {
        using var host = new PluginHost();
        var root = PluginHost.Scene("Comics");
        var comics = PluginHost.Add<ComicsManager>(root, "Comics");
        comics.panelDirector = PluginHost.Add<PanelDirector>(comics, "Director");
        comics.levelCodeText = PluginHost.Text(comics, "Code", "");
        comics.levelNameText = PluginHost.Text(comics, "Level", "");
        PluginHost.Load(root);
        host.Clear();

        // Setting the level info alone is silent; the code and name are expected together, as a
        // single entry, only after the panel director plays.
        comics.SetLevelInfo("1-2", "Morning Rush");
        Assert.Empty(host.Spoken);
        comics.panelDirector.Play();
        Assert.Equal("1-2, Morning Rush", host.Last);
    }

    /// <summary>
    /// A turn payload for OnTurnComplete with only the autoPlay flag set.
    /// </summary>
    static JSONObject Turn(bool autoPlay)
    {
        var body = new JSONObject();
        body.AddField("autoPlay", autoPlay);
        return body;
    }

    [Fact]
    public void TutorialSpeaksCountsHintsAndDemo()
    {
        using var host = new PluginHost();
        var root = PluginHost.Scene("Tutorial");
        var count = PluginHost.Add<TutorialCountdownText>(root, "Count");
        var countText = count.gameObject.AddComponent<TextMeshProUGUI>();
        var tips = PluginHost.Add<TutorialTipsText>(root, "Tips");
        tips.demoModeText = "Id_Tutorial_Demo";
        Set(tips, "_text", "");
        PluginHost.Add<TutorialSystem>(root, "System").tipsText = tips;
        var monos = PluginHost.Add<TutorialMonoHandler>(root, "Monos");
        monos.active = true;
        monos.playState = TutorialState.DemonstrationMode;
        var mono = PluginHost.Add<TutorialMono>(root, "Mono");
        mono.autoPlay = true;
        var skip = PluginHost.Add<SkipTutorial>(root, "Skip");
        Set(skip, "m_SkipText", "Hold <b>Esc</b> to skip");
        var resume = PluginHost.Add<UI_CountTime>(root, "Resume");
        Set(resume, "m_Text", "");
        PluginHost.Translate("Id_Tutorial_Demo", "Watch the demonstration");
        PluginHost.Load(root);
        TutorialManager.LoadTutorial();
        host.Clear();

        // Expected order: the skip tip without tags, then the demo text, which is the translation
        // of demoModeText, with mono.autoPlay true in DemonstrationMode. The countdown digits
        // follow, then a single '2 times left', though it is shown twice around the countdown. The
        // autoplay turn's '1 time left' adds nothing. The resume digits follow, and nothing at all
        // after UnloadTutorial.
        skip.Show();
        mono.Play();
        TutorialManager.OnShowTutorialCountTime(null);
        TutorialManager.OnTurnComplete(Turn(false));
        tips.ShowTimesLeftText("2 times left");
        foreach (var n in new[] { "3", "2", "1" }) countText.text = n;
        tips.ShowTimesLeftText("2 times left");
        TutorialManager.OnTurnComplete(Turn(true));
        tips.ShowTimesLeftText("1 time left");
        resume.ShowText("2");
        resume.ShowText("1");
        TutorialManager.UnloadTutorial();
        mono.Play();
        TutorialManager.OnTurnComplete(Turn(false));
        tips.ShowTimesLeftText("1 time left");
        Assert.Equal(["Hold Esc to skip", "Watch the demonstration", "3", "2", "1", "2 times left", "2", "1"], host.Spoken);
    }

    [Fact]
    public void ResultsSpeakRankTextsAndButtons()
    {
        using var host = new PluginHost();
        var root = PluginHost.Scene("Settlement");
        root.AddComponent<EventSystem>();
        var ui = PluginHost.Add<SettlementUI>(root, "Settlement");
        ui.gameObject.AddComponent<Canvas>();
        ui.panelCanvasGroup = ui.gameObject.AddComponent<CanvasGroup>();
        ui.showFeedbacks.Add(PluginHost.Add<MMF_Player>(ui, "Show 1"));
        ui.showFeedbacks.Add(PluginHost.Add<MMF_Player>(ui, "Show 2"));
        PluginHost.Text(ui, "Title", "Result", "Id_SettlementUI_Title");
        var top = PluginHost.Add<SettlementTopBar>(ui, "Top");
        top.chapterNameText = PluginHost.Text(top, "Chapter", "Chapter 1");
        top.levelNameText = PluginHost.Text(top, "Level", "Morning Rush");
        var right = PluginHost.Add<SettlementRightPanel>(ui, "Right");
        right.scoreText = PluginHost.Text(right, "Score", "98,765");
        right.bestScoreLabelText = PluginHost.Text(right, "Best Label", "Best");
        right.bestScoreText = PluginHost.Text(right, "Best", "99,000");
        // Each badge is a Canvas that holds its title and value texts. The expected summary pairs
        // them, as in 'Perfect, 120', and drops the color tags from the Late value.
        TMP_Text Badge(string title, string value)
        {
            var badge = PluginHost.Add<Canvas>(right, title);
            PluginHost.Text(badge, "Title Text", title);
            return PluginHost.Text(badge, "Value", value);
        }
        right.perfectText = Badge("Perfect", "120");
        right.goodText = Badge("Good", "8");
        right.missText = Badge("Miss", "2");
        right.lateText = Badge("Late", "<color=red>1</color>");
        // The rank is expected as the sprite's name: SSS while the icon shows normalTripleSIcon,
        // and A after it switches to the icon listed for Rank.A.
        Sprite sss = new("SSS"), a = new("A");
        right.rankIconDatabase = new() { normalTripleSIcon = sss, rankIcons = { new() { rank = SettlementData.Rank.A, icon = a } } };
        right.rankIcon = PluginHost.Add<UnityEngine.UI.Image>(right, "Rank");
        right.rankIcon.sprite = sss;
        PluginHost.Add<SettlementLeftPanel>(ui, "Left").descriptionText = PluginHost.Text(ui, "Description", "Great run!");
        var buttons = PluginHost.Add<SettlementButtonGroup>(ui, "Buttons");
        buttons.retryButton = PluginHost.Add<UIButton>(buttons, "Retry");
        PluginHost.Text(buttons.retryButton, "Label", "Retry");
        buttons.continueButton = PluginHost.Add<UIButton>(buttons, "Continue");
        PluginHost.Text(buttons.continueButton, "Label", "Continue");
        PluginHost.Load(root);
        // Continue is selected before the screen shows, so the expected summary ends with it. Once
        // panelCanvasGroup is not interactable, selecting Continue again is not expected to speak.
        PluginHost.Select(buttons.continueButton);
        host.Clear();

        ui.ShowAsync(new SettlementUI.Data());
        PluginHost.Select(buttons.retryButton);
        ui.panelCanvasGroup.interactable = false;
        PluginHost.Select(buttons.continueButton);
        Assert.Equal(["SSS, Result, Chapter 1, Morning Rush, 98,765, Best, 99,000, Perfect, 120, Good, 8, Miss, 2, Late, 1, Great run!, Continue", "Retry"], host.Spoken);
        host.Clear();
        right.rankIcon.sprite = a;
        ui.ShowAsync(new SettlementUI.Data());
        Assert.StartsWith("A, Result, ", host.Last);
    }
}
