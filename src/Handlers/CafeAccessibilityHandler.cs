/*
 * Speaks the lobby Cafe screen. Initialize finds single instances of the lobby managers in the
 * manager's scene, caches the input prompts under the top and bottom prompt canvases, and
 * subscribes to character hover, mode changes and the "ActiveLobbyComplete" message. Nothing is
 * spoken until that message sets the ready flag. AnnouncePage then reads the title, the hovered
 * character, the visible prompts and the tab page text as one utterance. A CafeFocusHandler added
 * to the navigation selectable reports select and deselect, so focus re-entry re-reads the hovered
 * character and focus loss resets page state. Unbind removes every subscription and also runs from
 * OnDestroy.
 */
using System.Collections.Generic;
using GameLobbyV2;
using MoreMountains.Tools;
using RhythmAnimalCafeAccess.Core;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace RhythmAnimalCafeAccess.Handlers
{
    public sealed class CafeAccessibilityHandler : MonoBehaviour
    {
        /// <summary>
        /// Built once by CachePrompts. Canvas and Group are looked up in ancestors at cache time,
        /// so AnnouncePage can test visibility without searching again. ImageRole is non-null only
        /// for the two tab prompts.
        /// </summary>
        private sealed class PromptSource
        {
            internal InputPromptIcon Prompt;
            internal Canvas Canvas;
            internal HidableUIGroup Group;
            internal string ImageRole;
        }

        private UiAccessibilityHandler _owner;
        private LobbyV2Manager _manager;
        private LobbyCharacterManager _characters;
        private LobbyControllerNavigationSelectable _navigation;
        private LobbySelectionManager _selection;
        private LobbyDialogueManager _dialogue;
        private TMP_Text _title;
        private LobbyTopBarTitle _titleSource;
        private TMP_Text _menuTitle;
        private LobbyCharacter _lastCharacter;
        private CafeFocusHandler _focus;
        private readonly List<PromptSource> _prompts = new List<PromptSource>();
        private readonly List<LobbyCharacter> _boundCharacters = new List<LobbyCharacter>();
        private UnityAction<LobbyV2Manager.Mode> _modeListener;
        /// <summary>
        /// _ready flips once, on the first ActiveLobbyComplete message, and gates all speech.
        /// _bound and _activeMessageBound record which subscriptions Unbind must remove.
        /// </summary>
        private bool _ready, _bound, _activeMessageBound;
        // Hover callbacks announce the character; the first page of a focus session announces the page title first.
        private bool _pagePending = true;

        /// <summary>
        /// Any failed lookup logs and returns early, leaving _bound false and _ready unset, so the
        /// handler stays silent. Subscriptions are made only after every component and ancestor has
        /// been found.
        /// </summary>
        public void Initialize(LobbyV2Manager manager, UiAccessibilityHandler owner)
        {
            _owner = owner;
            _manager = manager;
            Scene scene = manager.gameObject.scene;
            _characters = FindOne<LobbyCharacterManager>(scene);
            _navigation = FindOne<LobbyControllerNavigationSelectable>(scene);
            _selection = FindOne<LobbySelectionManager>(scene);
            _dialogue = FindOne<LobbyDialogueManager>(scene);
            LobbyTopBarTitle native = FindOne<LobbyTopBarTitle>(scene);
            LobbyV2ShortcutManager shortcut = FindOne<LobbyV2ShortcutManager>(scene);
            // FindOne returns null for zero or duplicate matches, so a scene with two shortcut
            // managers also stops setup here.
            if (_characters == null || _navigation == null || _selection == null || _dialogue == null || native == null || shortcut == null) return;
            _titleSource = native;
            _title = native.GetComponent<TMP_Text>();
            if (_title == null) UiText.Missing(native, "TMP_Text");
            else if (shortcut.menuPanel == null) UiText.Missing(shortcut, "menuPanel");
            else
            {
                owner.ObserveLobbyMenu(shortcut.menuPanel);
                _menuTitle = UiText.FindLocalized(shortcut.menuPanel, "Id_HiddenMenu");
                // The lobby root is three levels above the title: its parent, then two more
                // ancestors. Both prompt canvases are looked up by exact name directly beneath
                // that root.
                Transform topCanvas = native.transform.parent;
                if (topCanvas == null || topCanvas.parent == null || topCanvas.parent.parent == null) UiText.Missing(native, "Lobby UI Canvas ancestor");
                else
                {
                    Transform root = topCanvas.parent.parent;
                    Transform bottomCanvas = root.Find("Bottom Button Prompt Canvas");
                    Transform topPrompts = root.Find("Top Bar Canvas");
                    if (bottomCanvas == null || topPrompts == null) UiText.Missing(native, "Top/bottom prompt canvas");
                    else
                    {
                        // Top bar prompts are cached before bottom ones, and that order is the
                        // order in which AnnouncePage lists them.
                        CachePrompts(topPrompts);
                        CachePrompts(bottomCanvas);
                        foreach (LobbyCharacter character in _characters.lobbyCharacters)
                        {
                            if (character == null) UiText.Missing(_characters, "lobbyCharacters");
                            else { character.OnHover += OnCharacterHover; _boundCharacters.Add(character); }
                        }
                        // The relay is placed on the navigation object so that Unity's select and
                        // deselect events for that selectable reach FocusEntered and FocusLost.
                        _focus = _navigation.gameObject.AddComponent<CafeFocusHandler>();
                        _focus.Initialize(this);
                        _modeListener = OnModeChanged;
                        manager.onModeChange.AddListener(_modeListener);
                        _bound = true;
                        // The returned flag records whether the subscription succeeded, and Unbind
                        // only removes it when it did.
                        _activeMessageBound = Panda.SimpleMessageSystem.AddListener("ActiveLobbyComplete", OnLobbyReady);
                        if (!_activeMessageBound) UiText.Missing(manager, "ActiveLobbyComplete subscription");
                    }
                }
            }
        }

        // Read again whenever Cafe receives UI focus.
        public void FocusEntered()
        {
            // FocusLost has cleared _lastCharacter, so OnCharacterHover will speak the same
            // character again. It prefixes the page title when _pagePending is set.
            if (!_ready || !CanSpeakCafe()) return;
            LobbyCharacter current = CurrentHovered();
            if (current != null) OnCharacterHover(current);
        }

        // Stop using the stale character and make the next returned page name its page.
        public void FocusLost() { _lastCharacter = null; _pagePending = true; }

        /// <summary>
        /// Every step is guarded by a flag or a null check, so the call from OnDestroy after an
        /// explicit Unbind does nothing more.
        /// </summary>
        public void Unbind()
        {
            if (_activeMessageBound) { Panda.SimpleMessageSystem.RemoveListener("ActiveLobbyComplete", OnLobbyReady); _activeMessageBound = false; }
            foreach (LobbyCharacter character in _boundCharacters) if (character != null) character.OnHover -= OnCharacterHover;
            _boundCharacters.Clear();
            if (_bound && _manager != null) _manager.onModeChange.RemoveListener(_modeListener);
            _bound = false;
            // Detach runs before Destroy so that select or deselect events arriving before
            // destruction completes are ignored.
            if (_focus != null) { _focus.Detach(); Destroy(_focus); _focus = null; }
        }

        private void CachePrompts(Transform root)
        {
            // Passing true includes inactive prompts, so prompts hidden at load are still cached
            // and are filtered for visibility only at announce time.
            foreach (InputPromptIcon prompt in root.GetComponentsInChildren<InputPromptIcon>(true))
            {
                Canvas canvas = prompt.GetComponentInParent<Canvas>();
                if (canvas == null) UiText.Missing(prompt, "Canvas");
                else _prompts.Add(new PromptSource { Prompt = prompt, Canvas = canvas, Group = prompt.GetComponentInParent<HidableUIGroup>(),
                    ImageRole = prompt.name == "Tab Left Input Prompt" ? "TabPrevious" : prompt.name == "Tab Right Input Prompt" ? "TabNext" : null });
            }
        }

        /// <summary>
        /// Searches under every scene root, including inactive objects, and returns a component
        /// only when exactly one exists. For example, two matches log "count=2" and return null.
        /// </summary>
        private T FindOne<T>(Scene scene) where T : Component
        {
            List<T> found = new List<T>();
            foreach (GameObject root in scene.GetRootGameObjects()) found.AddRange(root.GetComponentsInChildren<T>(true));
            if (found.Count == 1) return found[0];
            UiText.Missing(_manager, typeof(T).Name + " count=" + found.Count);
            return null;
        }
        /// <summary>
        /// All five conditions must hold: the owner is active, the mode is Cafe, no lobby panel is
        /// open, no dialogue is running and no character is selected.
        /// </summary>
        private bool CanSpeakCafe() => _owner.IsActive && _manager.CurrentMode == LobbyV2Manager.Mode.Cafe && LobbyPanel.CurrentPanel == null && !_dialogue.InDialogue && _selection.SelectedCharacter == null;

        /// <summary>
        /// Returns the first character in binding order that is active in the hierarchy and reports
        /// IsHovered, or null when none does.
        /// </summary>
        private LobbyCharacter CurrentHovered()
        {
            foreach (LobbyCharacter character in _boundCharacters)
                if (character != null && character.gameObject.activeInHierarchy && character.IsHovered) return character;
            return null;
        }

        private string CharacterName(LobbyCharacter character)
        {
            // A missing data object or a blank key is logged, and an empty string is returned
            // instead of a localized name.
            if (character.CharacterData == null) { UiText.Missing(character, "CharacterData"); return string.Empty; }
            string key = character.CharacterData.CharacterName;
            if (string.IsNullOrWhiteSpace(key)) { UiText.Missing(character, "CharacterName"); return string.Empty; }
            return Loc.Get(key);
        }

        // Announce only actual character identity, not the individual enable/disable selectables beneath it.
        private void OnCharacterHover(LobbyCharacter character)
        {
            // The equality check suppresses repeats when hover fires again for the character
            // already spoken.
            if (!_ready || !CanSpeakCafe() || _lastCharacter == character) return;
            _lastCharacter = character;
            if (_pagePending)
            {
                // The flag is cleared before TitleTexts is checked. If TitleTexts is missing, this
                // hover says nothing, and later hovers speak only the name.
                _pagePending = false;
                if (_titleSource.TitleTexts == null) { UiText.Missing(_titleSource, "TitleTexts"); return; }
                _owner.SpeakText(UiText.Join(Loc.GetGameKey(_titleSource.TitleTexts.defaultTitle), CharacterName(character)));
            }
            else _owner.SpeakText(CharacterName(character));
        }

        // The native active-lobby message drives the first page announcement.
        private void OnLobbyReady(object message) { if (_ready) return; _ready = true; AnnouncePage(); }
        /// <summary>
        /// Clearing _lastCharacter lets the next hover on the same character be spoken again after
        /// the whole page is re-announced.
        /// </summary>
        private void OnModeChanged(LobbyV2Manager.Mode mode) { if (!_ready || !_owner.IsActive) return; _lastCharacter = null; AnnouncePage(); }

        // Exactly what the native Cafe presents: title, character identity and only active instructions.
        private void AnnouncePage()
        {
            // Returns while a panel or dialogue covers the page, leaving _lastCharacter and
            // _pagePending untouched.
            if (LobbyPanel.CurrentPanel != null || _dialogue.InDialogue) return;
            // Outside Cafe mode no character is named, and _lastCharacter becomes null.
            LobbyCharacter character = _manager.CurrentMode == LobbyV2Manager.Mode.Cafe ? CurrentHovered() : null;
            string characterName = character == null ? null : CharacterName(character);
            // Marks the page as spoken. A later hover on a different character then speaks only
            // its name, and the same character is not repeated.
            _lastCharacter = character; _pagePending = false;
            List<string> parts = new List<string>();
            foreach (PromptSource source in _prompts)
            {
                InputPromptIcon prompt = source.Prompt;
                if (prompt == null) { UiText.Missing(_manager, "InputPromptIcon"); continue; }
                // Skipped prompts are those whose object or icon is inactive, whose canvas is
                // disabled, or whose hidable group is not shown. Missing references are logged.
                if (!prompt.gameObject.activeInHierarchy) continue;
                if (prompt.iconImage == null) { UiText.Missing(prompt, "iconImage"); continue; }
                if (!prompt.iconImage.gameObject.activeInHierarchy) continue;
                if (source.Canvas == null) { UiText.Missing(prompt, "Canvas"); continue; }
                if (!source.Canvas.enabled || (source.Group != null && !source.Group.IsShown)) continue;
                string action = PromptText.ReadIcon(prompt, source.ImageRole);
                // With the keyboard as the current device, the owner's submit key names are placed
                // before the icon's action text.
                if (prompt.name == "Submit Button Prompt")
                {
                    LobbyV2InputDeviceManager devices = MMSingleton<LobbyV2InputDeviceManager>.Current;
                    if (devices == null) UiText.Missing(prompt, "LobbyV2InputDeviceManager");
                    else if (devices.CurrentDevice == LobbyV2InputDeviceManager.InputDevice.Keyboard)
                        action = UiText.Join(_owner.KeyboardSubmitKeys(prompt), action);
                }
                string label;
                // Labels are chosen in priority order: a text prompt's own text, then a tab
                // prompt's name via ImageRole, then the hidden-menu title for the menu prompt. Any
                // other prompt is logged and left out.
                InputPromptIconText textPrompt = prompt as InputPromptIconText;
                if (textPrompt != null) label = UiText.Read(textPrompt.promptTextComponent);
                else if (source.ImageRole != null) label = PromptText.ReadName(prompt, source.ImageRole);
                else if (prompt.name == "Menu Input Prompt") label = UiText.Read(_menuTitle);
                else { UiText.Missing(prompt, "Native prompt role"); continue; }
                // Each visible prompt contributes "label: action", and the parts are joined with
                // "; " in cached order.
                parts.Add(label + ": " + action);
            }
            // Spoken order is title, character name (null outside Cafe), prompt list, then the
            // owner's tab page text.
            _owner.SpeakText(UiText.Join(UiText.Read(_title), characterName, string.Join("; ", parts), _owner.NativeTabPageText(_manager)));
        }
        private void OnDestroy() { Unbind(); if (_owner != null) _owner.Release(this); }
    }

    /// <summary>
    /// Forwards select and deselect on the navigation selectable to its owner. After Detach, both
    /// events are ignored.
    /// </summary>
    public sealed class CafeFocusHandler : MonoBehaviour, UnityEngine.EventSystems.ISelectHandler, UnityEngine.EventSystems.IDeselectHandler
    {
        private CafeAccessibilityHandler _owner;
        public void Initialize(CafeAccessibilityHandler owner) { _owner = owner; }
        public void Detach() { _owner = null; }
        public void OnSelect(UnityEngine.EventSystems.BaseEventData eventData) { if (_owner != null) _owner.FocusEntered(); }
        public void OnDeselect(UnityEngine.EventSystems.BaseEventData eventData) { if (_owner != null) _owner.FocusLost(); }
    }
}
