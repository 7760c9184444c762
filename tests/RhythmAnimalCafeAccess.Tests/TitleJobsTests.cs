using System.Collections.Generic;
using GameLobbyV2;
using HarmonyLib;
using MoreMountains.Feedbacks;
using Salt;
using TitleScreen;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Video;
using Xunit;
using static RhythmAnimalCafeAccess.Tests.PluginHost;

namespace RhythmAnimalCafeAccess.Tests;

public class TitleJobsTests
{
    /// <summary>
    /// The speech expected when the cover appears: the tip text, then the health notice title and
    /// content, joined by commas.
    /// </summary>
    const string Cover = "Press any key, Health notice, Play in moderation.";

    sealed class Title
    {
        public readonly GameObject Root = Scene("Title");
        public readonly TitleScreenManager Manager;
        public readonly UIButton Start, Lang, En, Ja;
        public readonly LobbyPanel Panel;
        public readonly CheckableButtonGroup Group;
        public readonly GameObject Health;

        public Title()
        {
            Root.AddComponent<EventSystem>();
            Manager = Add<TitleScreenManager>(Root, "Title Manager");
            Manager.toCoverFeedbacks = Add<MMF_Player>(Manager, "To Cover");
            Text(Root.transform, "Tip", "Press any key", "Id_TitleScene_AnyKeyTips");
            Health = Add<Canvas>(Root, "Health").gameObject;
            Text(Health.transform, "Title", "Health notice", "Id_Health_Game_Announcement_Title");
            Text(Health.transform, "Content", "Play in moderation.", "Id_Health_Game_Announcement_Content");
            var ui = Add<Canvas>(Root, "UI Root");
            Text(Add<Canvas>(ui, "Left Container"), "Copyright Text", "(c) Cafe");
            var menu = Add<TitleScreenMenuButtonGroup>(ui, "Menu");
            Start = Button(menu, "Start");
            Lang = Button(menu, "Lang");
            menu.menuButtons.AddRange(new[] { Start, Lang });
            Panel = Add<LobbyPanel>(ui, "Language Panel");
            Text(Panel, "Title", "Choose language", "Id_TitleScene_LanguageSelectTitle");
            Lang.onClick.AddPersistentCall(Panel, "Open");
            var selector = Add<TitleScreenLanguageSelector>(Panel, "Selector");
            // Group must be set before En and Ja are built, because Button registers checkable
            // buttons in it; Start and Lang pass no check and never touch it.
            Group = selector.gameObject.AddComponent<CheckableButtonGroup>();
            En = Button(selector, "English", true);
            Ja = Button(selector, "Japanese", false);
        }

        UIButton Button(Component parent, string label, bool? check = null)
        {
            var button = Add<UIButton>(parent, label);
            Text(button, "Label", label);
            if (check is bool on)
            {
                var c = button.gameObject.AddComponent<CheckableButton>();
                c.IsChecked = on;
                Group.Buttons.Add(c);
            }
            return button;
        }

        public void Choose(UIButton b) => Group.Select(b.GetComponent<CheckableButton>());
    }

    /// <summary>
    /// The host exists before the scene is built and loaded, so the plugin sees the whole load.
    /// </summary>
    static (PluginHost, Title) Open()
    {
        var host = new PluginHost();
        var t = new Title();
        Load(t.Root);
        Assert.Empty(host.Spoken);
        return (host, t);
    }

    [Fact]
    public void CtrlDTogglesDiagnosticsOnlyInSupportedStates()
    {
        var (host, t) = Open();
        using var _ = host;
        var field = Add<TMP_InputField>(t.Root, "Field");
        var kb = Keyboard.current;
        var state = new GameLobbyState();
        state.ChangeState(GameStateType.Title);
        // The press before Init and the plain d after it leave diagnostics off, as the missing
        // '[Page]' output confirms; only the next Ctrl+D turns them on.
        kb.Press("d", true);
        state.Init();
        kb.Press("d");
        Assert.DoesNotContain("[Page]", host.Output);
        kb.Press("d", true);
        t.Manager.OnFirstShowComplete();
        t.Manager.ToMenu();
        // Between the expected 'on' and the single 'off', exactly one of the next four Ctrl+D
        // presses can toggle: with the text field selected, during BeatThrough, in state None, or
        // in the adventure state.
        Select(field);
        kb.Press("d", true);
        Select(null);
        t.Manager.CurrentState = TitleScreenManager.TitleScreenState.BeatThrough;
        kb.Press("d", true);
        t.Manager.CurrentState = TitleScreenManager.TitleScreenState.MenuButtons;
        state.ChangeState(GameStateType.None);
        kb.Press("d", true);
        state.ChangeState(GameStateType.SingPlayerAdventure);
        kb.Press("d", true);
        Assert.Equal(new[] { "Accessibility diagnostics on", Cover, "Accessibility diagnostics off" }, host.Spoken);
        // With diagnostics on, page names and speech are also written with '[Page]' and '[Speech]'
        // prefixes.
        Assert.Contains("[Page] ", host.Output);
        Assert.Contains("[Speech] " + Cover, host.Output);
    }

    static List<string> PageNames(string? config)
    {
        // This scene and its shop panel load before the host exists, yet 'Early' is still expected
        // first when page names are on.
        var early = Scene("Early");
        var shop = Add<LobbyPanel>(early, "Shop Panel");
        Load(early);
        // The host is disposed when the helper returns, which unloads both scenes before the next
        // call.
        using var host = new PluginHost(config);
        var root = Scene("Lobby");
        var group = Add<HidableUIGroup>(root, "Options Group");
        var news = Add<LobbyPanel>(root, "News Panel");
        Load(root);
        shop.OpenAsync();
        news.OpenAsync();
        group.Show();
        return host.Spoken;
    }

    [Fact]
    public void PageNamesAreSpokenOnlyWhenConfigured()
    {
        Assert.Equal(new[] { "Early", "Lobby", "Shop Panel", "News Panel", "Options Group" },
            PageNames("[Diagnostics]\nSpeakPageNames = true\n"));
        Assert.Empty(PageNames(null));
    }

    [Fact]
    public void CoverSpeaksTipAndShownHealthNotice()
    {
        var (host, t) = Open();
        using var _ = host;
        // Two OnFirstShowComplete calls are expected to speak the cover once. With the health
        // notice inactive, returning to the cover speaks only the tip.
        t.Manager.OnFirstShowComplete();
        t.Manager.OnFirstShowComplete();
        t.Health.SetActive(false);
        t.Manager.ToMenu();
        t.Manager.toCoverFeedbacks.PlayFeedbacks();
        t.Manager.ToCover();
        Assert.Equal(new[] { Cover, "Press any key" }, host.Spoken);
    }

    [Fact]
    public void MenuSpeaksLabelsWithCopyrightOnceAfterToMenu()
    {
        var (host, t) = Open();
        using var _ = host;
        t.Manager.ToMenu();
        Select(t.Start);
        Select(t.Lang);
        t.Lang.onClick.Invoke();
        t.Panel.CloseAsync();
        Select(t.Start);
        t.Manager.ToMenu();
        t.Manager.ToCover();
        Select(t.Lang);
        Assert.Equal(new[] { "Start, (c) Cafe", "Choose language", "Choose language", "Start, (c) Cafe", Cover, "Choose language" },
            host.Spoken);
    }

    [Fact]
    public void LanguagePanelSpeaksTitleLanguagesAndChoice()
    {
        var (host, t) = Open();
        using var _ = host;
        // English is selected before the panel opens, so opening is expected to speak the title,
        // then English with its checked state.
        Select(t.En);
        t.Lang.onClick.Invoke();
        Select(t.Ja);
        t.Choose(t.Ja);
        Assert.Equal(new[] { "Choose language, English, checked", "Japanese, not checked", "Japanese, checked" }, host.Spoken);
    }

    [Fact]
    public void OpeningVideoNarratesCuesOnceUntilCalibration()
    {
        using var host = new PluginHost();
        var root = Scene("Opening");
        var video = Add<TitleScreenOpeningVideo>(root, "Opening Video");
        var player = video.gameObject.AddComponent<VideoPlayer>();
        var fields = Traverse.Create(video);
        fields.Field("m_VideoPlayer").SetValue(player);
        fields.Field("m_SkipPV").SetValue(true);
        Load(root);
        // With m_SkipPV set, playing leaves frame-ready events off. Without it, two delivered
        // frames give a single announcement. After OpenCalibrationPanel the events are off again,
        // and frame 2 adds nothing.
        video.PlayVideo();
        Assert.False(player.sendFrameReadyEvents);
        fields.Field("m_SkipPV").SetValue(false);
        video.PlayVideo();
        player.DeliverFrame(0);
        player.DeliverFrame(1);
        video.OpenCalibrationPanel();
        Assert.False(player.sendFrameReadyEvents);
        player.DeliverFrame(2);
        Assert.Equal("The opening video is playing.", host.Last);
    }
}
