/*
 * Builds lobby, title and in-game panels under a fresh scene root and checks what the loaded
 * plugin speaks as each one is opened, selected or changed. Every test creates a PluginHost in a
 * using block and builds its objects with the static PluginHost helpers. It then calls Load and
 * drives the panel inside Says, which drops any speech from setup. Panel wires the title text and
 * close button that several tests select. Root adds the EventSystem that Select depends on.
 */
using System;
using Credits;
using Febucci.UI.Core;
using GameLobbyV2;
using HarmonyLib;
using MoreMountains.Tools;
using Panels;
using Panels.Calibration;
using Panels.Settings;
using Salt;
using TitleScreen;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static RhythmAnimalCafeAccess.Tests.PluginHost;

namespace RhythmAnimalCafeAccess.Tests;

public class PanelJobsTests
{
    /// <summary>
    /// Adds an EventSystem to the scene root, because PluginHost.Select sets the selection through
    /// EventSystem.current; the root stays inactive until Load.
    /// </summary>
    static GameObject Root(string n)
    {
        var r = Scene(n);
        r.AddComponent<EventSystem>();
        return r;
    }

    /// <summary>
    /// Adds a button of type T with a child text named Label that holds the visible label; passing
    /// term also puts a Localize component with that term on the label.
    /// </summary>
    static T Btn<T>(Component p, string n, string label, string? term = null) where T : Button
    {
        var b = Add<T>(p, n);
        Text(b, "Label", label, term);
        return b;
    }

    static Button Btn(Component p, string n, string label, string? term = null) => Btn<Button>(p, n, label, term);

    // LobbyPanel + LobbyDefaultPanel + T, a title and a close button.
    static (T, LobbyPanel, LobbyDefaultPanel) Panel<T>(GameObject root, string title, string? term = null) where T : Component
    {
        var p = Add<LobbyPanel>(root, typeof(T).Name);
        var f = p.gameObject.AddComponent<LobbyDefaultPanel>();
        f.titleTextComponent = Text(p, "Title", title, term);
        f.closeButton = Add<Button>(p, "Close");
        // T goes on the panel's own GameObject after the title and close button are wired; the
        // tuple returns T, then the LobbyPanel, then the LobbyDefaultPanel.
        return (p.gameObject.AddComponent<T>(), p, f);
    }

    /// <summary>
    /// Output is cleared before act runs, so setup speech is excluded. Spoken must then equal
    /// expected entry for entry and in order, so any extra, missing or reordered announcement
    /// fails.
    /// </summary>
    static void Says(PluginHost h, Action act, params string[] expected)
    {
        h.Clear();
        act();
        Assert.Equal(expected, h.Spoken);
    }

    [Fact]
    public void Calibration()
    {
        using var h = new PluginHost();
        // The title text below is empty and has no term, so the expected opening 'Calibration'
        // matches this translation rather than any visible text.
        Translate("Id_CalibrationPanel", "Calibration");
        var r = Root("Title");
        Add<LobbyV2InputDeviceManager>(r, "Devices");
        var (c, p, f) = Panel<CalibrationPanel>(r, "");
        c.defaultPanel = f;
        c.result = Add<CalibrationResult>(p, "Result");
        // The bold tags here are absent from the expected 'Offset 20ms, Finish', and the result
        // stays inactive until Show at the end of the test.
        c.result.resultText = Text(c.result, "Text", "Offset <b>20ms</b>");
        c.result.gameObject.SetActive(false);
        var sp = c.textScriptPlayer = Add<LobbyTextScriptPlayer>(p, "Script");
        var tw = sp.typewriter = Add<TypewriterCore>(sp, "Line");
        tw.gameObject.AddComponent<TextMeshProUGUI>();
        tw.gameObject.AddComponent<TAnimCore>();
        c.textScriptCanvasGroup = sp.gameObject.AddComponent<CanvasGroup>();
        c.waitingCanvasGroup = Add<CanvasGroup>(p, "Waiting");
        Text(c.waitingCanvasGroup, "Text", "Waiting", "Id_Waiting");
        c.skipButton = Btn(p, "Skip", "Skip", "Id_RecentlyStarted");
        c.continueButton = Btn(p, "Next", "Next", "Id_AndThen");
        c.cancelButton = Btn(p, "Cancel", "Cancel", "Id_CalibrationCancel");
        c.finishButton = Btn(p, "Finish", "Finish", "Id_Complete");
        var ct = Add<CalibrationTimesCounter>(p, "Counter");
        ct.iconsParent = ct.transform;
        ct.fillIcon = new Sprite("Fill");
        // Four Image children under the counter, matching the 'of 4' in the expected sample lines.
        for (var i = 1; i <= 4; i++) Add<Image>(ct, i.ToString());
        var tips = Add<CalibrationTipsText>(p, "Tips");
        tips.tipsText = Text(tips, "Text", "Tap on the beat");
        var cc = c.calibrationController = Add<CalibrationController>(p, "Controller");
        var ft = Add<CalibrationFloatingText>(p, "Floating");
        ft.text = Text(ft, "Text", "");
        // Each onCalibrate invocation reaches both the floating text and the icon counter; the
        // expected sample lines pair a millisecond value with an 'n of 4' count.
        cc.onCalibrate.AddPersistentCall(ft, "OnCalibrate");
        cc.onCalibrate.AddPersistentCall(ct, "FillNextIcon");
        // An Escape binding for cancel. The tip is expected as 'Tap on the beat, Escape, Cancel'
        // on the default device, and as just 'Tap on the beat, Cancel' after the switch to
        // Controller.
        c.cancelInputActionRef = InputActionReference.Create(new InputAction("Cancel", InputActionType.Button, "<Keyboard>/escape"));
        Load(r);
        // Opening speaks the translated title, and the first typewriter line loses its italic
        // tags. The line typed at alpha 0 is not expected at all. The three selections give Skip,
        // Next and Cancel from their label texts. Only the second Sample, called with true, is
        // expected to end with Waiting.
        Says(h, () =>
        {
            c.StartCalibration();
            p.OpenAsync();
            tw.ShowText("Tap <i>along</i>");
            c.textScriptCanvasGroup.alpha = 0;
            tw.ShowText("Hidden");
            Select(c.skipButton);
            Select(c.continueButton);
            Select(c.cancelButton);
            cc.CalibrateAsync();
            MMSingleton<LobbyV2InputDeviceManager>.Current.CurrentDevice = LobbyV2InputDeviceManager.InputDevice.Controller;
            tips.HandledDeviceChanged();
            cc.Sample(12, false);
            cc.Sample(20, true);
            Select(c.finishButton);
            c.result.Show();
        }, "Calibration", "Tap along", "Skip", "Next", "Cancel", "Tap on the beat, Escape, Cancel", "Tap on the beat, Cancel",
            "12ms, 1 of 4", "20ms, 2 of 4, Waiting", "Finish", "Offset 20ms, Finish");
    }

    [Fact]
    public void Settings()
    {
        using var h = new PluginHost();
        var r = Root("Lobby");
        var (s, p, f) = Panel<SettingsPanel>(r, "Settings");
        // Builds section n with a Header child that holds a Title text, and returns the section by
        // walking up from the title: Title, then Header, then the section.
        Transform Sec(string n, string t) => Text(Add<Canvas>(Add<Canvas>(p, n), "Header"), "Title", n, t).transform.parent.parent;
        // Each item is registered in settingItemUIs, and its control child becomes
        // selectableComponent, cast back to T so the test can drive it.
        T Item<T>(Transform sec, string label) where T : Selectable
        {
            var i = Add<SettingItemUI>(sec, label);
            i.labelTextComponent = Text(i, "Label", label);
            s.settingItemUIs.Add(i);
            return (T)(i.selectableComponent = Add<T>(i, "Control"));
        }
        Transform display = Sec("Display", "Id_Display"), sound = Sec("Sound", "Id_Sound"), play = Sec("Gameplay", "Id_Gameplay");
        var dd = Item<TMP_Dropdown>(display, "Quality");
        dd.captionText = Text(dd, "Caption", "High");
        dd.options.Add(new TMP_Dropdown.OptionData { text = "High" });
        dd.options.Add(new TMP_Dropdown.OptionData { text = "Low" });
        var music = Item<UISlider>(sound, "Music");
        music.value = 0.5f;
        var vib = Item<Toggle>(play, "Vibration");
        // Traverse writes non-public SettingsPanel fields by name through reflection.
        var t = Traverse.Create(s);
        var offset = Item<Slider>(play, "Offset");
        offset.minValue = -100;
        offset.maxValue = 100;
        t.Field("offsetSlider").SetValue(offset);
        t.Field("musicVolumeSlider").SetValue(music);
        t.Field("soundVolumeSlider").SetValue(Add<UISlider>(p, "Effects"));
        t.Field("sliderValueText").SetValue(Text(p, "Offset Text", "+10ms"));
        t.Field("adjustStepSizeTips").SetValue(Text(p, "Step", "Hold Shift for small steps"));
        var reset = Btn(p, "Reset", "Reset");
        s.buttons.Add(reset);
        Load(r);
        // The section name is expected only when the selection enters a new section: Offset
        // follows Vibration in Gameplay without repeating it, and Reset and Close have no section.
        // The music share uses the P1 format in the current culture, so the expected text follows
        // the machine's culture.
        Says(h, () =>
        {
            p.OpenAsync();
            Select(dd);
            dd.value = 1;
            Select(dd.AddItem("Low", false).toggle);
            Select(vib);
            vib.isOn = true;
            Select(offset);
            offset.value = 15;
            Select(music);
            Select(reset);
            Select(f.closeButton);
        }, "Settings", "Display, Quality, High", "Quality, Low", "Low, not checked", "Gameplay, Vibration, not checked", "Vibration, checked",
            "Offset, +10ms", "Offset, 15ms", $"Sound, Music, {0.5:P1}, Hold Shift for small steps", "Reset", "Close");
    }

    [Fact]
    public void Popup()
    {
        using var h = new PluginHost();
        var r = Root("Lobby");
        var (pp, p, f) = Panel<LobbyPopup>(r, "Quit?");
        pp.contentTextComponent = Text(p, "Content", "Progress is saved.");
        pp.confirmButton = Btn(p, "Confirm", "Yes");
        pp.cancelButton = Btn(p, "Cancel", "No");
        Load(r);
        // Confirm is selected before the popup opens, so the first expected line joins the title,
        // the content and that already selected Yes button.
        Select(pp.confirmButton);
        Says(h, () =>
        {
            p.OpenAsync();
            Select(pp.cancelButton);
            Select(f.closeButton);
        }, "Quit?, Progress is saved., Yes", "No", "Close");
    }

    [Fact]
    public void Pause()
    {
        using var h = new PluginHost();
        var r = Root("Game");
        // The title carries bold tags and a term with no translation added; the expected line has
        // the plain 'Paused' followed by the level name.
        var (m, p, _) = Panel<PauseMenu.PauseMenu>(r, "<b>Paused</b>", "Id_GamePause");
        m.levelNameText = Text(p, "Level", "Latte Art");
        var bs = new[] { Btn(p, "Continue Button", "Continue", "Id_ContinueGame"), Btn(p, "Restart Button", "Restart", "Id_Restart"), Btn(p, "Quit Button", "Quit", "Id_Quit") };
        Load(r);
        Says(h, () =>
        {
            p.OpenAsync();
            foreach (var b in bs) Select(b);
        }, "Paused, Latte Art", "Continue", "Restart", "Quit");
    }

    [Fact]
    public void Feedback()
    {
        using var h = new PluginHost();
        var r = Root("Lobby");
        var (fb, p, f) = Panel<GameFeedbackPanel>(r, "Feedback");
        // A label text and its input field are siblings under the panel. The expected 'Content,
        // Tell us' pairs them and reads the placeholder while the field is empty, then 'Content,
        // Great' once text is set.
        TMP_InputField Field(string label, string term, string hint)
        {
            Text(p, label, label, term);
            var i = Add<TMP_InputField>(p, label + " Field");
            i.placeholder = Text(i, "Placeholder", hint);
            return i;
        }
        fb.contentField = Field("Content", "Id_FeedbackContent", "Tell us");
        fb.emailField = Field("E-mail", "Id_YouEmail", "you@example.com");
        fb.button = Btn(p, "Send", "Send");
        fb.resultPanel = Add<Canvas>(p, "Result").gameObject;
        fb.resultPanel.SetActive(false);
        fb.resultTitle = Text(p, "Result Title", "");
        fb.resultText = Text(p, "Result Text", "");
        Load(r);
        Says(h, () =>
        {
            p.OpenAsync();
            Select(fb.contentField);
            fb.contentField.text = "Great";
            Select(fb.emailField);
            Select(fb.button);
            Select(f.closeButton);
            // The expected result line holds a backslash and n where the <br> was, which keeps it
            // in one entry, since Spoken splits on real newlines.
            fb.SetResultDisplay("Thanks", "Sent.<br>We read all.");
        }, "Feedback", "Content, Tell us", "Content, Great", "E-mail, you@example.com", "Send", "Close", "Thanks, Sent.\\nWe read all.");
    }

    [Fact]
    public void PromotionAndLobbyMenu()
    {
        using var h = new PluginHost();
        var r = Root("Lobby");
        var ep = Add<LobbyPanel>(r, "Promotion");
        ep.gameObject.AddComponent<ExitGamePromotionPanel>();
        Text(ep, "Title", "Thanks for playing!", "Id_Thank_Play");
        var ill = Add<Canvas>(Add<Canvas>(ep, "Content Container"), "Promotion Illustration");
        Text(ill, "Line", "Wishlist us");
        // The inactive 'x' text is absent from the expected 'Thanks for playing!, Wishlist us'.
        Text(ill, "Hidden", "x").gameObject.SetActive(false);
        var wish = Btn(ep, "Wishlist", "Wishlist");
        var quit = Btn(ep, "Quit", "Quit");
        r.AddComponent<LobbyV2Manager>();
        foreach (var t in new[] { typeof(LobbyCharacterManager), typeof(LobbyControllerNavigationSelectable), typeof(LobbySelectionManager), typeof(LobbyDialogueManager), typeof(TextMeshProUGUI), typeof(LobbyTopBarTitle) })
            r.AddComponent(t);
        var mp = Add<LobbyPanel>(r, "Menu");
        Text(mp, "Title", "Menu", "Id_HiddenMenu");
        r.AddComponent<LobbyV2ShortcutManager>().menuPanel = mp;
        var set = Btn(mp, "Settings", "Settings");
        var row = Add<Canvas>(mp, "Row");
        // The menu button has no label of its own; the expected 'Title screen' comes from the
        // Label Text beside it in the same row.
        var back = Add<Button>(row, "Lobby Menu Button");
        Text(row, "Label Text", "Title screen");
        Load(r);
        Says(h, () =>
        {
            ep.OpenAsync();
            Select(wish);
            Select(quit);
            ep.CloseAsync();
            mp.OpenAsync();
            Select(set);
            Select(back);
        }, "Thanks for playing!, Wishlist us", "Wishlist", "Quit", "Menu", "Settings", "Title screen");
    }

    [Fact]
    public void Credits()
    {
        using var h = new PluginHost();
        var r = Root("Title");
        var ui = Add<Canvas>(r, "UI Root");
        var menu = Add<TitleScreenMenuButtonGroup>(ui, "Menu");
        Text(Add<Canvas>(ui, "Left Container"), "Copyright Text", "(c)");
        var cp = Add<LobbyPanel>(r, "Credits Panel");
        Text(Add<Canvas>(cp, "Top Bar"), "Label", "Special thanks", "Id_Acknowledgments");
        cp.focalObject = Add<Button>(cp, "Close").gameObject;
        var cc = Add<CreditsContainer>(cp, "Container");
        foreach (var n in new[] { "Music", "Art" })
        {
            var g = Add<CreditsGroup>(cc, n);
            g.groupNameText = Text(g, "Name", n);
            // Only the Music group stays active, so the Art group's Bob never appears in the
            // expected speech.
            Text(g, "Names", n == "Art" ? "Bob" : "Alice").gameObject.AddComponent<CreditsSingleNameList>();
            g.gameObject.SetActive(n == "Music");
        }
        var b = Btn<UIButton>(menu, "Credits Button", "Credits");
        b.onClick.AddPersistentCall(cp, "Open");
        menu.menuButtons.Add(b);
        Load(r);
        Says(h, () =>
        {
            b.onClick.Invoke();
            // The keys pressed are ], [, ], ], ] over the lines Special thanks, Music, Alice. The
            // first ] reads the first line, [ stays there, the next two move down, and the last
            // stays on Alice. The ] pressed after closing adds nothing.
            foreach (var k in "][]]]") Keyboard.current.Press(k == ']' ? "rightBracket" : "leftBracket");
            cp.CloseAsync();
            Keyboard.current.Press("rightBracket");
        }, "Credits, Special thanks\\nMusic\\nAlice, Press ] to read the next line and [ to read the previous line.",
            "Special thanks", "Special thanks", "Music", "Alice", "Alice");
    }
}
