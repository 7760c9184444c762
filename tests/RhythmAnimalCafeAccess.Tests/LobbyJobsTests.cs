/*
 * Scene-level tests of the lobby narration. A Lobby object builds a cafe scene with its manager,
 * two characters, top and bottom prompt bars, a submit action, and the Info, Design and Collection
 * tab canvases. Each test then drives game methods, messages, selections and key presses, and
 * compares the full list of spoken lines in host.Spoken. host.Clear drops lines that the test does
 * not check. Prompt and Btn are shared builders for icon prompts and labelled buttons.
 */
using System.Collections.Generic;
using GameLobbyV2;
using HarmonyLib;
using Panda;
using Salt;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static RhythmAnimalCafeAccess.Tests.PluginHost;
using Mode = GameLobbyV2.LobbyV2Manager.Mode;

namespace RhythmAnimalCafeAccess.Tests;

public class LobbyJobsTests
{
    /// <summary>
    /// This is the expected prompt summary. Q, E and Esc match the sprite names of the top-bar
    /// prompt icons. The inactive X prompt added in the constructor never appears in it.
    /// </summary>
    const string Prompts = "Previous tab: Q; Next tab: E; Menu: Esc; Select: Enter, Key Enter";

    /// <summary>
    /// Holds the built scene and the components that tests drive or read. Fields are public so that
    /// each test can add its own parts under them.
    /// </summary>
    sealed class Lobby
    {
        public readonly GameObject Root = Scene("Lobby");
        public LobbyV2Manager M;
        public LobbyCharacter A, B;
        public LobbyDialogueManager Dlg;
        public LobbySelectionManager Sel;
        public LobbyPanel Menu;
        public SocialMediaPanel Social;
        public LobbyDesignSelectionUI Design;
        public LobbyDesignManager Designs;
        public CollectionLeftPanel Collection;

        public Lobby()
        {
            // The manager starts in Cafe mode, so the first page read is the cafe page.
            M = Add<LobbyV2Manager>(Root, "Manager");
            M.CurrentMode = Mode.Cafe;
            var g = M.gameObject;
            g.AddComponent<EventSystem>();
            g.AddComponent<LobbyControllerNavigationSelectable>();
            g.AddComponent<LobbyV2InputDeviceManager>();
            Dlg = g.AddComponent<LobbyDialogueManager>();
            Sel = g.AddComponent<LobbySelectionManager>();
            var tabs = g.AddComponent<LobbyModeCanvasManager>();
            // ChangeMode reaches the tab canvases through this persistent call to
            // HandleModeChange, which works with the LobbyModeCanvas entries that Tab registers
            // below.
            M.onModeChange.AddPersistentCall(tabs, "HandleModeChange");
            g.AddComponent<LobbyCharacterManager>().lobbyCharacters.AddRange([A = Char("Mochi"), B = Char("Latte")]);
            Menu = Add<LobbyPanel>(Root, "Menu");
            Text(Menu, "T", "Menu", "Id_HiddenMenu");
            g.AddComponent<LobbyV2ShortcutManager>().menuPanel = Menu;
            var top = Add<Canvas>(Root, "Top Bar Canvas");
            // The title texts are terms. Id_Cafe and Id_Chapter are given translations near the
            // end of the constructor, before Load.
            Text(Add<Image>(top, "Top Bar"), "Title", "Cafe").gameObject.AddComponent<LobbyTopBarTitle>().TitleTexts =
                new() { defaultTitle = "Id_Cafe", characterSelectedTitle = "Id_Chapter" };
            Prompt<InputPromptIcon>(top, "Tab Left Input Prompt", "Q");
            Prompt<InputPromptIcon>(top, "Tab Right Input Prompt", "E");
            Prompt<InputPromptIcon>(top, "Menu Input Prompt", "Esc");
            var bottom = Add<Canvas>(Root, "Bottom Button Prompt Canvas");
            // The bottom prompt carries both an icon sprite and a label text, Select. The expected
            // summary reads it as Select: Enter, Key Enter.
            Prompt<InputPromptIconText>(bottom, "Submit Button Prompt", "Key_Enter").promptTextComponent = Text(bottom, "Label", "Select");
            Prompt<InputPromptIcon>(bottom, "Hidden", "X").gameObject.SetActive(false);
            var submit = new InputAction(binding: "<Keyboard>/enter");
            submit.AddBinding("<Gamepad>/buttonSouth");
            var ui = g.AddComponent<UI_MainHandler>();
            // The private m_Submit field is filled through Traverse before Init runs on the next
            // line. The action has a keyboard Enter binding and a gamepad south-button binding.
            Traverse.Create(ui).Field("m_Submit").SetValue(InputActionReference.Create(submit));
            ui.Init();
            // Makes a canvas named after the mode, tags it with a LobbyModeCanvas for that mode,
            // and registers it with the canvas manager.
            Canvas Tab(Mode m)
            {
                var c = Add<Canvas>(Root, m.ToString());
                var t = c.gameObject.AddComponent<LobbyModeCanvas>();
                t.mode = m;
                tabs.modeCanvases.Add(t);
                return c;
            }
            Social = Add<SocialMediaPanel>(Tab(Mode.Info), "Social");
            // Each header label carries the term Id_ plus its key. The expected reading orders
            // them as Official, Profile, Online, Popularity, then the like total, then Newest.
            foreach (var (k, v) in new[] { ("SocialMedia_OfficialAccount", "Official"), ("SocialMedia_Profile", "Profile"),
                ("SocialMedia_OnlineState_Online", "Online"), ("CurrentTotalPopularity", "Popularity"), ("SocialMedia_Newest", "Newest") })
                Text(Social, v, v, "Id_" + k);
            // Starts empty. In the social test, UpdateTotalLikeCount later gives it 1234.
            Social.totalLikeCountText = Text(Social, "Likes", "");
            Design = Add<LobbyDesignSelectionUI>(Tab(Mode.Design), "Design");
            Design.itemNameText = Text(Design, "N", "Wooden chair");
            Design.itemGetConditionText = Text(Design, "C", "Shop");
            Design.checkableButtonGroup = Design.gameObject.AddComponent<CheckableButtonGroup>();
            Designs = g.AddComponent<LobbyDesignManager>();
            // One category, chair, with one object, wood, whose display name Wooden chair matches
            // the item name text set above.
            Designs.designDatabase = new() { categories = { new() { categoryId = "chair", objects = { new() { objectId = "wood", displayName = "Wooden chair" } } } } };
            Collection = Add<CollectionLeftPanel>(Tab(Mode.Collection), "Collection");
            Collection.stickerNameText = Text(Collection, "N", "Star");
            Collection.stickerGetConditionText = Text(Collection, "C", "Clear 1-1");
            Translate("Id_Cafe", "Cafe");
            Translate("Id_Chapter", "Chapter");
            // Load runs last, after every component, persistent call and translation is in place.
            Load(Root);
        }

        LobbyCharacter Char(string name)
        {
            var c = Add<LobbyCharacter>(Root, name);
            c.CharacterData = new() { CharacterName = name };
            return c;
        }

        /// <summary>
        /// Clears the hover on both characters first, so c is the only hovered character when
        /// SetHovered fires.
        /// </summary>
        public void Hover(LobbyCharacter c)
        {
            A.IsHovered = B.IsHovered = false;
            c.SetHovered(true);
        }
    }

    static T Prompt<T>(Component parent, string name, string key) where T : InputPromptIcon
    {
        var p = Add<T>(parent, name);
        (p.iconImage = Add<Image>(p, "Icon")).sprite = new Sprite(key);
        return p;
    }

    static Button Btn(Component parent, string label)
    {
        var b = Add<Button>(parent, label);
        Text(b, "Label", label);
        return b;
    }

    [Fact]
    public void CafeSpeaksPageHoverAndModeChange()
    {
        using var host = new PluginHost();
        var l = new Lobby();
        l.Hover(l.A);
        SimpleMessageSystem.SendMessage("ActiveLobbyComplete");
        l.Hover(l.B);
        l.Dlg.InDialogue = true;
        l.Hover(l.A);
        l.Dlg.InDialogue = false;
        l.Sel.SelectedCharacter = l.A;
        l.Hover(l.A);
        l.Sel.SelectedCharacter = null;
        LobbyPanel.CurrentPanel = l.Menu;
        l.Hover(l.A);
        LobbyPanel.CurrentPanel = null;
        Assert.Equal(["Cafe, Mochi, " + Prompts, "Latte"], host.Spoken);
        host.Clear();
        // The first selection of the manager speaks the hovered Mochi. After the selection is
        // cleared, selecting it again speaks the Cafe title first. Switching to Collection adds
        // the sticker name and its condition after the prompts.
        Select(l.M);
        Select(null);
        Select(l.M);
        l.M.ChangeMode(Mode.Collection);
        Assert.Equal(["Mochi", "Cafe, Mochi", "Cafe, " + Prompts + ", Star, Clear 1-1"], host.Spoken);
    }

    [Fact]
    public void SocialTabSpeaksHeaderPostLikesAndComments()
    {
        using var host = new PluginHost();
        var l = new Lobby();
        var post = Add<PostView>(l.Social, "Post");
        var views = new List<CommentView>();
        Button? reply = null;
        // Both comment views share one loop, so reply ends up holding the reply button of the last
        // comment, Cute.
        foreach (var t in new[] { "Nice!", "Cute" })
        {
            var v = Add<CommentView>(post, t);
            Traverse.Create(v).Field("commentText").SetValue(Text(v, "T", ""));
            Traverse.Create(v).Field("replyButton").SetValue(reply = Btn(v, "Reply"));
            v.SetData(t);
            views.Add(v);
        }
        // The post's private text and button fields are filled by name through Traverse. The field
        // names are the keys plus Text.
        var f = Traverse.Create(post);
        foreach (var (k, v) in new[] { ("user", "Mochi"), ("postContent", "Hello"), ("likeCount", "10"), ("commentCount", "2") })
            f.Field(k + "Text").SetValue(Text(post, k, v));
        Button like = Add<Button>(post, "Like"), comment = Add<Button>(post, "Comment");
        f.Field("likeButton").SetValue(like);
        f.Field("commentButton").SetValue(comment);
        f.Field("_commentViews").SetValue(views);
        post.SetPostData(new PostRunData());
        // The lobby is made ready here, and host.Clear drops everything spoken so far, so the
        // check starts from the Info page.
        SimpleMessageSystem.SendMessage("ActiveLobbyComplete");
        host.Clear();
        l.Social.OnShow();
        l.M.ChangeMode(Mode.Info);
        post.OnSelectButton(comment);
        l.Social.UpdateTotalLikeCount(1234);
        post.OnSelectButton(comment);
        l.Social.OnItemSelect(post);
        post.OnSelectButton(like);
        l.Social.OnSelectPostSubcomponent(post);
        // Each press performs the actions bound to that key. The two right brackets read Nice! and
        // then Cute, and the left bracket goes back to Nice!.
        Keyboard.current.Press("rightBracket");
        Keyboard.current.Press("rightBracket");
        Keyboard.current.Press("leftBracket");
        // The like button is then read as Unlike. The count stays 10 because the test never
        // changes that text.
        post.OnLikeButtonClicked();
        // The reply button is read together with the comment it belongs to.
        Select(reply);
        Assert.Equal(["Cafe, " + Prompts, "Official, Profile, Online, Popularity, 1234, Newest, Mochi, Hello, Like, 10, Comments, 2", "Comments, 2",
            "Like, 10, Press ] to read the next comment and [ to read the previous comment.", "Nice!", "Cute", "Nice!", "Unlike, 10", "Reply, Cute"], host.Spoken);
    }

    [Fact]
    public void DesignTabSpeaksDecorationsAndPoints()
    {
        using var host = new PluginHost();
        var l = new Lobby();
        var d = l.Design;
        // Adds a design entry to the selection group. Its Lock Overlay child is active only for a
        // locked entry, and that is read as locked.
        CheckableButton Item(string n, bool locked)
        {
            var b = Add<CheckableButton>(d, n);
            Add<Image>(b, "Lock Overlay").gameObject.SetActive(locked);
            d.checkableButtonGroup.Buttons.Add(b);
            return b;
        }
        CheckableButton wood = Item("Wood", false), gold = Item("Gold", true);
        var points = Add<LobbyDesignPointsSelection>(l.Root, "Points");
        var point = Add<CheckableButton>(points, "Point");
        point.Value = "chair";
        points.gameObject.AddComponent<CheckableButtonGroup>().Buttons.Add(point);
        // Runs the pending Start messages of the parts added after Load, before the tab is
        // entered.
        Frame.Run();
        var shown = Add<LobbyDesignSceneObjectGroup>(l.Root, "Chairs");
        shown.categoryId = "chair";
        l.M.ChangeMode(Mode.Design);
        // The wood entry is first read as not placed. It is read as placed after the category,
        // selection, active object and shown scene group all name wood.
        Select(wood);
        d.HandleActiveCategoryChange("chair");
        d.checkableButtonGroup.Select(wood);
        l.Designs.SetActiveObject("wood");
        shown.ShowCategoryByObjectId("wood");
        // The chair point is read by the name of the chair design, Wooden chair.
        Select(point);
        // The texts are changed before the gold entry is chosen, so its reading carries Gold chair
        // and Clear 2-1.
        d.itemNameText.text = "Gold chair";
        d.itemGetConditionText.text = "Clear 2-1";
        Select(gold);
        d.OnSelectedButtonChanged(gold);
        Assert.Equal(["Wooden chair, not placed, Shop", "Wooden chair, placed, Shop", "Wooden chair", "Gold chair, locked, Clear 2-1"], host.Spoken);
    }

    [Fact]
    public void CollectionTabSpeaksSticker()
    {
        using var host = new PluginHost();
        var l = new Lobby();
        l.M.ChangeMode(Mode.Collection);
        var item = Add<CollectionItemUI>(l.Collection, "Item");
        // With IsHasDialogue set, the sticker reading ends with dialogue available. Without it,
        // the same call speaks only the name and condition.
        item.IsHasDialogue = true;
        l.Collection.OnCollectionItemSelect(item);
        item.IsHasDialogue = false;
        l.Collection.OnCollectionItemSelect(item);
        Assert.Equal(["Star, Clear 1-1, dialogue available", "Star, Clear 1-1"], host.Spoken);
    }

    [Fact]
    public void LevelSelectionSpeaksChapterLevelsAndDifficulty()
    {
        using var host = new PluginHost();
        var l = new Lobby();
        var ui = Add<LobbyLevelSelectionUI>(l.Root, "Levels");
        var panel = ui.gameObject.AddComponent<LobbyPanel>();
        ui.chapterNameText = Text(ui, "Chapter", "Chapter 1");
        ui.characterNameText = Text(ui, "Name", "Mochi");
        ui.characterDescriptionText = Text(ui, "About", "A cat");
        var s = Add<LobbyLevelSettingsPanel>(ui, "Settings");
        ui.levelSettingsPanelRoot = s.gameObject;
        var texts = new List<TMP_Text>();
        foreach (var (k, v) in new[] { ("OrderNotUnlocked", "Not unlocked"), ("UnlockConditions", "Unlock"), ("SelectLevelTitle", "Level"),
            ("DifficultyTitle", "Difficulty"), ("OrderHistory", "History"), ("MaxScore", "Score"), ("MaxRank", "Rank"), ("DifficultyTips", "Tip") })
            texts.Add(Text(s, k, v, "Id_" + k));
        s.levelNameText = Text(s, "Level", "1-2");
        s.unlockConditionsText = Text(s, "Conditions", "Clear 1-1");
        s.bestScoreText = Text(s, "Best", "900");
        s.rankText = Text(s, "R", "S");
        s.startLevelButton = Btn(s, "Start");
        var d = Add<LobbyLevelDifficultySelector>(s, "Difficulty");
        d.difficultyLabel = Text(s, "D", "Normal");
        var hard = Btn(d, "Hard").gameObject.AddComponent<CheckableButton>();
        d.gameObject.AddComponent<CheckableButtonGroup>().Buttons.Add(hard);
        var level = Add<LobbyLevelButton>(ui, "L");
        level.text = Text(level.Button = Add<Button>(level, "B"), "T", "1-2");
        level.lockIcon = Add<Image>(level, "Lock");
        ui.OnSelectCharacter(l.A);
        panel.OpenAsync();
        level.Setup();
        Select(level.Button);
        s.OnSelectLevelButton(level);
        s.HandleLevelButtonClick();
        // Once the Not unlocked label is hidden, the later readings leave it out. Details lists
        // Level, Difficulty, History, Score and Rank with their values.
        texts[0].gameObject.SetActive(false);
        d.OnDifficultySelectionChanged(hard);
        // While the start button is selected, its label comes first in the details reading.
        Select(s.startLevelButton);
        // Changing the label to Hard and raising the change again reads the same details with Hard
        // in place of Normal.
        d.difficultyLabel.text = "Hard";
        d.OnDifficultySelectionChanged(hard);
        // The Hard button is read with its label, its unchecked state and the Tip text.
        Select(hard);
        var details = "Level, 1-2, Difficulty, Normal, History, Score, 900, Rank, S";
        Assert.Equal(["Chapter, Chapter 1, Mochi, A cat", "1-2, Not unlocked", "Level, 1-2, Not unlocked, Unlock, Clear 1-1", details,
            "Start, " + details, "Start, " + details.Replace("Normal", "Hard"), "Difficulty, Hard, not checked, Tip"], host.Spoken);
    }
}
