/*
 * Harmony patches on game, TextMeshPro and text animation classes that forward native UI events to
 * the plugin's handlers: Main.Ui, Main.Pages, Main.DebugInput, GamePageHandler.Current, or handler
 * components found on or above the patched object. Several patches pair a Prefix and a Postfix.
 * The Prefix stores a value in __state, and the Postfix compares it with the value after the call,
 * so that only real transitions are reported or a Begin/End bracket wraps the native call.
 * Parameters with three leading underscores read private fields of the patched instance by name.
 * The patches dereference Main.Ui and the other handlers with the null-forgiving operator and so
 * rely on Main.Awake having set them.
 */
using GameLobbyV2;
using HarmonyLib;
using RhythmAnimalCafeAccess.Core;
using RhythmAnimalCafeAccess.Handlers;
using Dialogue;
using LobbyTutorialSystem;
using Panels;
using Panels.Calibration;
using PauseMenu;
using Salt;
using Settlement;
using TitleScreen;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;

namespace RhythmAnimalCafeAccess.Patches;

[HarmonyPatch(typeof(CalibrationPanel), nameof(CalibrationPanel.StartCalibration))]
internal static class NativeCalibrationStartPatch
{
    /// <summary>
    /// As a Prefix, this notifies the UI handler before the panel's own calibration start logic
    /// runs.
    /// </summary>
    private static void Prefix(CalibrationPanel __instance) => Main.Ui!.CalibrationStarting(__instance);
}

/// <summary>
/// The scroll and beat controllers both report to the same CalibrationSamplingStarted. The Prefix
/// runs when CalibrateAsync is invoked, before the async body begins.
/// </summary>
[HarmonyPatch(typeof(CalibrationController), nameof(CalibrationController.CalibrateAsync))]
internal static class NativeScrollCalibrationSamplingPatch
{
    private static void Prefix(CalibrationController __instance) => Main.Ui!.CalibrationSamplingStarted(__instance);
}

[HarmonyPatch(typeof(BeatCalibrationController), nameof(BeatCalibrationController.CalibrateAsync))]
internal static class NativeBeatCalibrationSamplingPatch
{
    private static void Prefix(BeatCalibrationController __instance) => Main.Ui!.CalibrationSamplingStarted(__instance);
}

[HarmonyPatch(typeof(CalibrationResult), nameof(CalibrationResult.Show))]
internal static class NativeCalibrationResultShownPatch
{
    /// <summary>
    /// As a Postfix, this runs after Show has completed, so the result panel is already populated
    /// when the handler reads it.
    /// </summary>
    private static void Postfix(CalibrationResult __instance) => Main.Ui!.CalibrationResultShown(__instance);
}

[HarmonyPatch(typeof(CalibrationTipsText), nameof(CalibrationTipsText.HandledDeviceChanged))]
internal static class NativeCalibrationTipsChangedPatch
{
    /// <summary>
    /// Runs after the tips text has handled the device change, so the handler sees the text for the
    /// new device.
    /// </summary>
    private static void Postfix(CalibrationTipsText __instance) => Main.Ui!.CalibrationTipsChanged(__instance);
}

[HarmonyPatch(typeof(LobbyLevelSelectionUI), "OnSelectCharacter")]
internal static class ChapterCharacterPatch
{
    /// <summary>
    /// ObserveLevelSelection supplies the handler, and __state hands it to the Postfix.
    /// BeginCharacterChange and EndCharacterChange bracket the native character switch. When no
    /// handler is returned, both halves do nothing.
    /// </summary>
    private static void Prefix(
        LobbyLevelSelectionUI __instance, out LevelSelectionHandler? __state)
    {
        __state = Main.Ui!.ObserveLevelSelection(__instance);
        if (__state != null) __state.BeginCharacterChange();
    }

    /// <summary>
    /// The character argument of OnSelectCharacter is bound by parameter name.
    /// </summary>
    private static void Postfix(LobbyCharacter character, LevelSelectionHandler? __state)
    {
        if (__state != null) __state.EndCharacterChange(character);
    }
}

[HarmonyPatch(typeof(LobbyLevelButton), nameof(LobbyLevelButton.Setup))]
internal static class ChapterButtonPatch
{
    /// <summary>
    /// Runs for each level button after Setup, so the button's data is already filled in.
    /// </summary>
    private static void Postfix(LobbyLevelButton __instance) => Main.Ui!.ObserveLevelButton(__instance);
}

[HarmonyPatch(typeof(LobbyLevelSettingsPanel), "OnSelectLevelButton")]
internal static class ChapterDetailsPatch
{
    private static void Prefix(
        LobbyLevelSettingsPanel __instance, out LevelSelectionHandler? __state)
    {
        // The handler is looked up in the panel's parents. Details changes are bracketed only for
        // panels that sit under a LevelSelectionHandler.
        __state = __instance.GetComponentInParent<LevelSelectionHandler>();
        if (__state != null) __state.BeginDetailsChange();
    }

    private static void Postfix(LevelSelectionHandler? __state)
    {
        if (__state != null) __state.EndDetailsChange();
    }
}

[HarmonyPatch(typeof(LobbyLevelSettingsPanel), "HandleLevelButtonClick")]
internal static class ChapterConfirmPatch
{
    /// <summary>
    /// Runs after the native click handling, so LevelClicked sees the state the click produced.
    /// </summary>
    private static void Postfix(LobbyLevelSettingsPanel __instance)
    {
        var handler = __instance.GetComponentInParent<LevelSelectionHandler>();
        if (handler != null) handler.LevelClicked();
    }
}

[HarmonyPatch(typeof(LobbyLevelDifficultySelector), "OnDifficultySelectionChanged")]
internal static class ChapterDifficultyPatch
{
    /// <summary>
    /// As with the other chapter patches, this does nothing when no LevelSelectionHandler is found
    /// above the selector.
    /// </summary>
    private static void Postfix(LobbyLevelDifficultySelector __instance)
    {
        var handler = __instance.GetComponentInParent<LevelSelectionHandler>();
        if (handler != null) handler.DifficultyChanged();
    }
}

[HarmonyPatch(typeof(DialogueBubbleLineView), nameof(DialogueBubbleLineView.RunLine))]
internal static class StoryLinePatch
{
    /// <summary>
    /// Story bubble lines and tutorial lines both go to ObserveDialogue before RunLine starts
    /// showing the line.
    /// </summary>
    private static void Prefix(DialogueBubbleLineView __instance) => Main.Ui!.ObserveDialogue(__instance);
}

[HarmonyPatch(typeof(TutorialDialogueLineView), nameof(TutorialDialogueLineView.RunLine))]
internal static class TutorialLinePatch
{
    private static void Prefix(TutorialDialogueLineView __instance) => Main.Ui!.ObserveDialogue(__instance);
}

[HarmonyPatch(typeof(LobbyTextScriptPlayer), "Awake")]
internal static class ScriptTextPatch
{
    /// <summary>
    /// Runs after the script player's own Awake has finished.
    /// </summary>
    private static void Postfix(LobbyTextScriptPlayer __instance) => Main.Ui!.ObserveTextScript(__instance);
}

[HarmonyPatch(typeof(Febucci.UI.Core.TypewriterCore), nameof(Febucci.UI.Core.TypewriterCore.ShowText))]
internal static class CompleteTextPatch
{
    /// <summary>
    /// Only typewriters carrying a DialogueAnnouncementHandler component get the text. The text
    /// passed is the argument given to ShowText.
    /// </summary>
    private static void Postfix(Febucci.UI.Core.TypewriterCore __instance, string text)
    {
        var announcer = __instance.GetComponent<DialogueAnnouncementHandler>();
        if (announcer != null) announcer.TextShown(text);
    }
}

[HarmonyPatch(typeof(UI_MainHandler), "Init")]
internal static class NativeSubmitInitializedPatch
{
    /// <summary>
    /// The private m_Submit input action reference is passed on, so the UI handler can watch the
    /// game's own submit action.
    /// </summary>
    private static void Postfix(UI_MainHandler __instance, InputActionReference ___m_Submit) =>
        Main.Ui!.ObserveSubmitAction(__instance, ___m_Submit);
}

[HarmonyPatch(typeof(GameLobbyState), nameof(GameLobbyState.Init))]
internal static class NativeDiagnosticsStateInitializedPatch
{
    /// <summary>
    /// Hands the lobby state to the debug input handler once the state has initialized.
    /// </summary>
    private static void Postfix(GameLobbyState __instance) => Main.DebugInput!.ObserveGameState(__instance);
}

[HarmonyPatch(typeof(PauseMenu.PauseMenu), "Awake")]
internal static class PauseMenuAwakePatch
{
    /// <summary>
    /// Runs after the pause menu's own Awake has finished.
    /// </summary>
    private static void Postfix(PauseMenu.PauseMenu __instance) => Main.Ui!.ObservePauseMenu(__instance);
}

[HarmonyPatch(typeof(LobbyModeCanvasManager), nameof(LobbyModeCanvasManager.HandleModeChange))]
internal static class TabCanvasDispatchPatch
{
    /// <summary>
    /// NativeTabs can return null, in which case the mode change is not bracketed. BeginModeChange
    /// runs before the native dispatch, and EndModeChange runs after it.
    /// </summary>
    private static void Prefix(LobbyModeCanvasManager __instance) => Main.Ui!.NativeTabs(__instance)?.BeginModeChange();

    private static void Postfix(LobbyModeCanvasManager __instance) => Main.Ui!.NativeTabs(__instance)?.EndModeChange();
}

[HarmonyPatch(typeof(LobbyModeCanvas), nameof(LobbyModeCanvas.Show))]
internal static class NativeTabPageShownPatch
{
    /// <summary>
    /// Each shown lobby tab is recorded with its mode name as the identifier.
    /// </summary>
    private static void Postfix(LobbyModeCanvas __instance) =>
        Main.Pages!.RecordObject("LobbyTabShown", __instance, __instance.mode.ToString(), false);
}

[HarmonyPatch(typeof(SocialMediaPanel), nameof(SocialMediaPanel.OnShow))]
internal static class SocialShowPatch
{
    /// <summary>
    /// Both the tabs handler and its Social part may be null, and the null-conditional chain then
    /// skips the call.
    /// </summary>
    private static void Prefix(SocialMediaPanel __instance) => Main.Ui!.NativeTabs(__instance)?.Social?.BeginShow();
}

[HarmonyPatch(typeof(SocialMediaPanel), nameof(SocialMediaPanel.OnHide))]
internal static class SocialHidePatch
{
    private static void Postfix(SocialMediaPanel __instance) => Main.Ui!.NativeTabs(__instance)?.Social?.Hidden();
}

[HarmonyPatch(typeof(SocialMediaPanel), "UpdateTotalLikeCount")]
internal static class SocialReadyPatch
{
    /// <summary>
    /// The private _isShow field is passed, so the social handler knows whether the panel is
    /// showing when the total like count is updated.
    /// </summary>
    private static void Postfix(SocialMediaPanel __instance, bool ____isShow) =>
        Main.Ui!.NativeTabs(__instance)?.Social?.NativeTotalUpdated(____isShow);
}

[HarmonyPatch(typeof(SocialMediaPanel), nameof(SocialMediaPanel.OnItemSelect))]
internal static class SocialListSelectedPatch
{
    /// <summary>
    /// Selecting a list item clears any detail the social handler is holding.
    /// </summary>
    private static void Postfix(SocialMediaPanel __instance) => Main.Ui!.NativeTabs(__instance)?.Social?.ClearDetail();
}

[HarmonyPatch(typeof(SocialMediaPanel), "OnSelectPostSubcomponent")]
internal static class SocialDetailSelectedPatch
{
    private static void Postfix(SocialMediaPanel __instance, object message)
    {
        // The message is forwarded only when it is a live PostView. The PostAnnouncementHandler
        // from GetComponent is passed as-is, even when it is absent.
        if (message is PostView view && view != null) Main.Ui!.NativeTabs(__instance)?.Social?.DetailSelected(view.GetComponent<PostAnnouncementHandler>());
    }
}

[HarmonyPatch(typeof(PostView), nameof(PostView.SetPostData))]
internal static class PostDataPatch
{
    /// <summary>
    /// The private text fields, buttons, post data and comment views of the post are all passed
    /// together after SetPostData has filled them.
    /// </summary>
    private static void Postfix(PostView __instance, TextMeshProUGUI ___userText,
        TextMeshProUGUI ___postContentText, TextMeshProUGUI ___likeCountText,
        TextMeshProUGUI ___commentCountText, Button ___likeButton,
        Button ___commentButton, PostRunData ____postData,
        List<CommentView> ____commentViews) =>
        Main.Ui!.ObservePost(__instance, ___userText, ___postContentText,
            ___likeCountText, ___commentCountText, ___likeButton, ___commentButton,
            ____postData, ____commentViews);
}

[HarmonyPatch(typeof(PostView), nameof(PostView.OnSelectButton))]
internal static class PostFocusPatch
{
    private static void Postfix(PostView __instance, Button button)
    {
        var announcer = __instance.GetComponent<PostAnnouncementHandler>();
        // When the post has no announcer component, UiText.Missing is called with the post and the
        // component name, and the focus change is not forwarded.
        if (announcer == null) { UiText.Missing(__instance, nameof(PostAnnouncementHandler)); return; }
        announcer.Focused(button);
    }
}

[HarmonyPatch(typeof(PostView), nameof(PostView.OnLikeButtonClicked))]
internal static class PostLikeChangedPatch
{
    /// <summary>
    /// BeginLikeChange runs before the native like toggle, and LikeChanged runs after it with the
    /// post's announcer.
    /// </summary>
    private static void Prefix(PostView __instance) => Main.Ui!.NativeTabs(__instance)?.Social?.BeginLikeChange();

    private static void Postfix(PostView __instance)
    {
        var announcer = __instance.GetComponent<PostAnnouncementHandler>();
        if (announcer == null) { UiText.Missing(__instance, nameof(PostAnnouncementHandler)); return; }
        Main.Ui!.NativeTabs(__instance)?.Social?.LikeChanged(announcer);
    }
}

[HarmonyPatch(typeof(CommentView), nameof(CommentView.SetData))]
internal static class CommentDataPatch
{
    /// <summary>
    /// Runs after SetData, so the comment text and reply button already hold the new comment.
    /// </summary>
    private static void Postfix(CommentView __instance, TextMeshProUGUI ___commentText, Button ___replyButton) =>
        Main.Ui!.ObserveComment(__instance, ___commentText, ___replyButton);
}

[HarmonyPatch(typeof(LobbyDesignPointsSelection), "Start")]
internal static class DesignPointsReadyPatch
{
    /// <summary>
    /// Runs after the selection component's Start, when the design points are set up.
    /// </summary>
    private static void Postfix(LobbyDesignPointsSelection __instance) =>
        Main.Ui!.NativeTabs(__instance)?.Design?.ObservePoints(__instance);
}

[HarmonyPatch(typeof(LobbyDesignSceneObjectGroup), nameof(LobbyDesignSceneObjectGroup.ShowCategoryByObjectId))]
internal static class DesignObjectShownPatch
{
    /// <summary>
    /// The group's categoryId and the objectId argument together identify the design object that
    /// was shown.
    /// </summary>
    private static void Postfix(LobbyDesignSceneObjectGroup __instance, string objectId) =>
        Main.Ui!.NativeTabs(__instance)?.Design?.ObjectShown(__instance.categoryId, objectId);
}

[HarmonyPatch(typeof(LobbyDesignSelectionUI), nameof(LobbyDesignSelectionUI.HandleActiveCategoryChange))]
internal static class DesignCategoryPreparedPatch
{
    /// <summary>
    /// The category change is bracketed. BeginCategory runs before the native handling, and
    /// CategoryPrepared receives the new category id afterwards.
    /// </summary>
    private static void Prefix(LobbyDesignSelectionUI __instance) => Main.Ui!.NativeTabs(__instance)?.Design?.BeginCategory();

    private static void Postfix(LobbyDesignSelectionUI __instance, string newCategoryId) =>
        Main.Ui!.NativeTabs(__instance)?.Design?.CategoryPrepared(newCategoryId);
}

[HarmonyPatch(typeof(LobbyDesignSelectionUI), nameof(LobbyDesignSelectionUI.OnSelectedButtonChanged))]
internal static class DesignItemFocusPatch
{
    /// <summary>
    /// The selected button argument is forwarded after the native selection logic has run.
    /// </summary>
    private static void Postfix(LobbyDesignSelectionUI __instance, CheckableButton selectedButton) =>
        Main.Ui!.NativeTabs(__instance)?.Design?.ItemFocused(selectedButton);
}

[HarmonyPatch(typeof(CollectionLeftPanel), nameof(CollectionLeftPanel.OnCollectionItemSelect))]
internal static class CollectionTextReadyPatch
{
    /// <summary>
    /// Runs after the left panel has handled the selection, so the item's text is ready when
    /// CollectionFocused is called.
    /// </summary>
    private static void Postfix(CollectionLeftPanel __instance, CollectionItemUI itemUI) =>
        Main.Ui!.NativeTabs(__instance)?.CollectionFocused(itemUI);
}

[HarmonyPatch(typeof(TitleScreenMenuButtonGroup), "Awake")]
internal static class NativeMenuAwakePatch
{
    /// <summary>
    /// Title menu, language selector, settings, popup and feedback panels are each handed to the UI
    /// handler once their own Awake or Start has run.
    /// </summary>
    private static void Postfix(TitleScreenMenuButtonGroup __instance) => Main.Ui!.ObserveTitleMenu(__instance);
}

[HarmonyPatch(typeof(TitleScreenLanguageSelector), "Start")]
internal static class NativeLanguageStartPatch
{
    private static void Postfix(TitleScreenLanguageSelector __instance) => Main.Ui!.ObserveLanguageSelector(__instance);
}

[HarmonyPatch(typeof(SettingsPanel), nameof(SettingsPanel.Start))]
internal static class NativeSettingsStartPatch
{
    private static void Postfix(SettingsPanel __instance) => Main.Ui!.ObserveSettings(__instance);
}

[HarmonyPatch(typeof(LobbyPopup), nameof(LobbyPopup.Awake))]
internal static class NativePopupAwakePatch
{
    private static void Postfix(LobbyPopup __instance) => Main.Ui!.ObservePopup(__instance);
}

[HarmonyPatch(typeof(TitleScreenManager), "OnFirstShowComplete")]
internal static class NativeCoverReadyPatch
{
    /// <summary>
    /// The Prefix captures _firstShowComplete before the call. CoverReady fires only on its
    /// false-to-true change, so a call made when the flag is already true announces nothing.
    /// </summary>
    private static void Prefix(bool ____firstShowComplete, out bool __state)
    {
        __state = ____firstShowComplete;
    }

    private static void Postfix(TitleScreenManager __instance, bool ____firstShowComplete, bool __state)
    {
        if (!__state && ____firstShowComplete) Main.Ui!.CoverReady(__instance);
    }
}

[HarmonyPatch(typeof(GameFeedbackPanel), nameof(GameFeedbackPanel.Start))]
internal static class NativeFeedbackStartPatch
{
    private static void Postfix(GameFeedbackPanel __instance) => Main.Ui!.ObserveFeedback(__instance);
}

[HarmonyPatch(typeof(GameFeedbackPanel), nameof(GameFeedbackPanel.SetResultDisplay))]
internal static class NativeFeedbackResultPatch
{
    private static void Postfix(GameFeedbackPanel __instance) => Main.Ui!.FeedbackResultChanged(__instance);
}

[HarmonyPatch(typeof(TMP_Dropdown), nameof(TMP_Dropdown.AddItem))]
internal static class NativeDropdownItemPatch
{
    private static void Postfix(TMP_Dropdown __instance, object __result)
    {
        // AddItem's result is typed as object here, and only a Component result is forwarded.
        if (__result is Component item) Main.Ui!.ObserveDropdownItem(__instance, item);
    }
}

[HarmonyPatch(typeof(TitleScreenOpeningVideo), nameof(TitleScreenOpeningVideo.PlayVideo))]
internal static class NativeOpeningVideoPlayPatch
{
    private static void Prefix(
        TitleScreenOpeningVideo __instance, VideoPlayer ___m_VideoPlayer, bool ___m_SkipPV)
    {
        // When the private m_SkipPV flag is set, the video is not observed.
        if (!___m_SkipPV) Main.Ui!.ObserveOpeningVideo(__instance, ___m_VideoPlayer);
    }
}

[HarmonyPatch(typeof(TitleScreenOpeningVideo), nameof(TitleScreenOpeningVideo.OpenCalibrationPanel))]
internal static class NativeOpeningVideoStopPatch
{
    /// <summary>
    /// Opening the calibration panel is treated as the point where the opening video stops.
    /// </summary>
    private static void Prefix(TitleScreenOpeningVideo __instance) => Main.Ui!.OpeningVideoStopped(__instance);
}

[HarmonyPatch(typeof(LobbyPanel), nameof(LobbyPanel.Awake))]
internal static class PanelAwakePatch
{
    /// <summary>
    /// Awake, OpenAsync and CloseAsync all feed the same ObservePanel. Open and Close are Prefixes,
    /// so the panel is observed before their async work starts.
    /// </summary>
    private static void Postfix(LobbyPanel __instance) => GamePageHandler.Current.ObservePanel(__instance);
}

[HarmonyPatch(typeof(LobbyPanel), "OpenAsync")]
internal static class PanelOpenPatch
{
    private static void Prefix(LobbyPanel __instance) => GamePageHandler.Current.ObservePanel(__instance);
}

[HarmonyPatch(typeof(LobbyPanel), "CloseAsync")]
internal static class PanelClosePatch
{
    private static void Prefix(LobbyPanel __instance) => GamePageHandler.Current.ObservePanel(__instance);
}

[HarmonyPatch(typeof(TitleScreenManager), nameof(TitleScreenManager.Start))]
internal static class TitleStartPatch
{
    private static void Postfix(TitleScreenManager __instance)
    {
        // The UI handler, the debug input handler and the page record each receive the title
        // manager once its Start has run. The current state name is used as the identifier.
        Main.Ui!.ObserveTitleCompletion(__instance);
        Main.DebugInput!.ObserveTitle(__instance);
        Main.Pages!.RecordObject("TitleInitialized", __instance, __instance.CurrentState.ToString(), false, __instance.CurrentState.ToString());
    }
}

[HarmonyPatch(typeof(TitleScreenManager), nameof(TitleScreenManager.ToMenu))]
internal static class TitleMenuPatch
{
    private static void Prefix(TitleScreenManager __instance, bool ____inTransition,
                               out TitleScreenManager.TitleScreenState __state)
    {
        // The Prefix keeps the state from before the call. MenuEntering is announced only when no
        // transition is in progress and the state is not None.
        __state = __instance.CurrentState;
        if (!____inTransition && __state != TitleScreenManager.TitleScreenState.None) Main.Ui!.MenuEntering(__instance);
    }

    private static void Postfix(TitleScreenManager __instance, TitleScreenManager.TitleScreenState __state)
    {
        // A change is recorded only when the state really changed. For example, a ToMenu call
        // during a transition that leaves the state unchanged records nothing.
        if (__state != __instance.CurrentState)
        {
            Main.Pages!.RecordObject("TitleStateChanged", __instance, __instance.CurrentState.ToString(), false, __instance.CurrentState.ToString());
        }
    }
}

[HarmonyPatch(typeof(TitleScreenManager), nameof(TitleScreenManager.ToCover))]
internal static class TitleCoverPatch
{
    private static void Prefix(TitleScreenManager __instance, out TitleScreenManager.TitleScreenState __state) =>
        __state = __instance.CurrentState;

    private static void Postfix(TitleScreenManager __instance, TitleScreenManager.TitleScreenState __state)
    {
        // MenuLeft and the page record both run only when ToCover actually changed the title
        // state.
        if (__state != __instance.CurrentState)
        {
            Main.Ui!.MenuLeft(__instance);
            Main.Pages!.RecordObject("TitleStateChanged", __instance, __instance.CurrentState.ToString(), false, __instance.CurrentState.ToString());
        }
    }
}

[HarmonyPatch(typeof(HidableUIGroup), nameof(HidableUIGroup.Show))]
internal static class GroupShowPatch
{
    private static void Prefix(HidableUIGroup __instance, out bool __state)
    {
        // Show and Hide both capture IsShown beforehand, so a group is recorded only when its
        // visibility flips. The final argument is true for shows and false for hides.
        __state = __instance.IsShown;
    }

    private static void Postfix(HidableUIGroup __instance, bool __state)
    {
        if (__state != __instance.IsShown) Main.Pages!.RecordObject("GroupStateChanged", __instance, "IsShown=" + __instance.IsShown, true);
    }
}

[HarmonyPatch(typeof(HidableUIGroup), nameof(HidableUIGroup.Hide))]
internal static class GroupHidePatch
{
    private static void Prefix(HidableUIGroup __instance, out bool __state)
    {
        __state = __instance.IsShown;
    }

    private static void Postfix(HidableUIGroup __instance, bool __state)
    {
        if (__state != __instance.IsShown) Main.Pages!.RecordObject("GroupStateChanged", __instance, "IsShown=" + __instance.IsShown, false);
    }
}

[HarmonyPatch(typeof(ComicsManager), nameof(ComicsManager.SetLevelInfo))]
internal static class OpeningPreparedPatch
{
    /// <summary>
    /// Runs after the level info has been set, so the comics manager already holds the level data.
    /// </summary>
    private static void Postfix(ComicsManager __instance) => Main.Ui!.ObserveOpening(__instance);
}

[HarmonyPatch(typeof(TutorialManager), "LoadTutorial")]
internal static class TutorialLoadedPatch
{
    /// <summary>
    /// The load is reported after LoadTutorial completes, and the unload is reported before
    /// UnloadTutorial runs.
    /// </summary>
    private static void Postfix() => Main.Ui!.TutorialLoaded();
}

[HarmonyPatch(typeof(TutorialManager), nameof(TutorialManager.UnloadTutorial))]
internal static class TutorialUnloadedPatch
{
    private static void Prefix() => Main.Ui!.TutorialUnloaded();
}

[HarmonyPatch(typeof(TutorialManager), nameof(TutorialManager.OnShowTutorialDialog))]
internal static class TutorialDialogStartedPatch
{
    /// <summary>
    /// Dialog, count and turn-complete messages reach the UI handler before the tutorial manager
    /// processes them.
    /// </summary>
    private static void Prefix(object message) => Main.Ui!.TutorialDialogStarted(message);
}

[HarmonyPatch(typeof(TutorialManager), nameof(TutorialManager.OnShowTutorialCountTime))]
internal static class TutorialCountStartedPatch
{
    private static void Prefix() => Main.Ui!.TutorialCountStarted();
}

[HarmonyPatch(typeof(TutorialManager), nameof(TutorialManager.OnTurnComplete))]
internal static class TutorialTurnCompletePatch
{
    private static void Prefix(object message) => Main.Ui!.TutorialTurnObserved(message);
}

[HarmonyPatch(typeof(TutorialCountdownText), "Awake")]
internal static class TutorialCountdownPatch
{
    /// <summary>
    /// The private _text field is passed after Awake, so the handler can follow the countdown
    /// label.
    /// </summary>
    private static void Postfix(TutorialCountdownText __instance, TextMeshProUGUI ____text) =>
        Main.Ui!.ObserveCountdown(__instance, ____text);
}

[HarmonyPatch(typeof(TMP_Text), "set_text")]
internal static class NativeTextWritePatch
{
    /// <summary>
    /// Patching the text setter sends every TextMeshPro text assignment in the game through
    /// NativeTextWritten, so that path runs very often.
    /// </summary>
    private static void Postfix(TMP_Text __instance) => Main.Ui!.NativeTextWritten(__instance);
}

[HarmonyPatch(typeof(SkipTutorial), nameof(SkipTutorial.Show))]
internal static class TutorialSkipHintPatch
{
    private static void Prefix(SkipTutorial __instance, out bool __state)
    {
        // The skip hint text is announced only when isShow turns from false to true, not on
        // repeated Show calls.
        __state = __instance.isShow;
    }

    private static void Postfix(SkipTutorial __instance, bool __state, TextMeshProUGUI ___m_SkipText)
    {
        if (!__state && __instance.isShow) Main.Ui!.TutorialTextShown(___m_SkipText);
    }
}

[HarmonyPatch(typeof(TutorialMono), nameof(TutorialMono.Play))]
internal static class TutorialDemoStartedPatch
{
    /// <summary>
    /// Runs after Play has started the tutorial demo.
    /// </summary>
    private static void Postfix(TutorialMono __instance) => Main.Ui!.TutorialDemoStarted(__instance);
}

[HarmonyPatch(typeof(TutorialTipsText), "ShowTimesLeftText")]
internal static class TutorialRemainingHintPatch
{
    /// <summary>
    /// The private _text field is read after ShowTimesLeftText has written the remaining count into
    /// it.
    /// </summary>
    private static void Postfix(TutorialTipsText __instance, TextMeshProUGUI ____text) =>
        Main.Ui!.TutorialRemainingTextShown(__instance, ____text);
}

[HarmonyPatch(typeof(UI_CountTime), "ShowText")]
internal static class ResumeCountdownPatch
{
    /// <summary>
    /// The private m_Text field is passed after ShowText has written the resume countdown into it.
    /// </summary>
    private static void Postfix(TextMeshProUGUI ___m_Text) => Main.Ui!.ResumeCountdownTextShown(___m_Text);
}

[HarmonyPatch(typeof(SettlementUI), nameof(SettlementUI.ShowAsync))]
internal static class SettlementPreparedPatch
{
    private static void Prefix(SettlementUI __instance)
    {
        // ObserveSettlement may return null. When it returns a handler, BeginPresentation runs
        // before ShowAsync starts.
        var handler = Main.Ui!.ObserveSettlement(__instance);
        if (handler != null) handler.BeginPresentation();
    }
}
