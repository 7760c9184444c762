/*
 * Builds the spoken text for the lobby's level-selection screen and decides when to speak it,
 * reading labels and game fields through UiText. Initialize caches eight localized labels from the
 * settings panel and marks the handler ready only if all of them are found. CanSpeak combines that
 * readiness with the character-change flag and the NativePanelHandler's own gate. Begin/End pairs
 * set flags that keep announcements quiet while the game rewrites the screen, and
 * EndCharacterChange announces the panel again afterwards. The text builders return strings for
 * callers, while LevelClicked and DifficultyChanged speak through the owner.
 */
using GameLobbyV2;
using RhythmAnimalCafeAccess.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RhythmAnimalCafeAccess.Handlers
{
    public sealed class LevelSelectionHandler : MonoBehaviour
    {
        private UiAccessibilityHandler _owner;
        private LobbyLevelSelectionUI _ui;
        private LobbyLevelSettingsPanel _settings;
        private LobbyLevelDifficultySelector _difficulty;
        private NativePanelHandler _panel;
        private TMP_Text _lockLabel, _conditionsLabel, _scoreLabel, _rankLabel, _historyLabel, _infoLabel;
        private TMP_Text _difficultyTitle, _difficultyTips;
        private LobbyTopBarTitle _topTitle;
        /// <summary>
        /// _loading is true between BeginCharacterChange and EndCharacterChange, and
        /// _updatingDetails between BeginDetailsChange and EndDetailsChange. _initialized is set
        /// only by Initialize.
        /// </summary>
        private bool _loading, _updatingDetails, _initialized;

        /// <summary>
        /// The &amp;&amp; short-circuit means _panel is read only after Initialize has succeeded,
        /// so a handler that was never initialized answers false instead of touching a null panel.
        /// </summary>
        internal bool CanSpeak { get { return _initialized && !_loading && _panel.CanSpeak; } }
        internal TMP_Text DifficultyTitle { get { return _difficultyTitle; } }

        public void Initialize(UiAccessibilityHandler owner, LobbyLevelSelectionUI ui, NativePanelHandler panel, LobbyTopBarTitle title, LobbyLevelSettingsPanel settings, LobbyLevelDifficultySelector difficulty)
        {
            _owner = owner;
            _ui = ui;
            _panel = panel;
            _topTitle = title;
            _settings = settings;
            _difficulty = difficulty;
            _lockLabel = UiText.FindLocalized(settings, "Id_OrderNotUnlocked");
            _conditionsLabel = UiText.FindLocalized(settings, "Id_UnlockConditions");
            _scoreLabel = UiText.FindLocalized(settings, "Id_MaxScore");
            _rankLabel = UiText.FindLocalized(settings, "Id_MaxRank");
            _historyLabel = UiText.FindLocalized(settings, "Id_OrderHistory");
            _infoLabel = UiText.FindLocalized(settings, "Id_SelectLevelTitle");
            _difficultyTitle = UiText.FindLocalized(settings, "Id_DifficultyTitle");
            _difficultyTips = UiText.FindLocalized(settings, "Id_DifficultyTips");
            // If any lookup returns null, _initialized stays false, and CanSpeak and PanelOpened
            // then stay silent for the life of this component.
            _initialized = _lockLabel != null && _conditionsLabel != null && _scoreLabel != null && _rankLabel != null && _historyLabel != null && _infoLabel != null && _difficultyTitle != null && _difficultyTips != null;
        }
        public void BeginCharacterChange() { _loading = true; }
        public void EndCharacterChange(LobbyCharacter character)
        {
            _loading = false;
            // A null character clears the loading flag without speaking. Passing false treats the
            // result as a fresh open, which resets the panel's remembered section.
            if (character != null && CanSpeak) _panel.Announce(false);
        }
        /// <summary>
        /// This gate checks only the owner's activity, not the panel's open and transition state.
        /// The restored flag is passed through, so a panel returning from another view keeps its
        /// last section heading.
        /// </summary>
        public void PanelOpened(bool restored) { if (_initialized && !_loading && _owner.IsActive) _panel.Announce(restored); }
        public string Title()
        {
            // Without title data it reports the missing field and returns an empty string rather
            // than null.
            if (_topTitle.TitleTexts == null) { UiText.Missing(_topTitle, "TitleTexts"); return string.Empty; }
            return Loc.GetGameKey(_topTitle.TitleTexts.characterSelectedTitle);
        }
        public string Introduction() { return UiText.Join(UiText.Read(_ui.chapterNameText), UiText.Read(_ui.characterNameText), UiText.Read(_ui.characterDescriptionText)); }
        public string LevelState(LobbyLevelButton button)
        {
            if (button.lockIcon == null) { UiText.Missing(button, "lockIcon"); return string.Empty; }
            // Returns the cached lock label's text only while the lock icon is shown. It returns
            // null for an unlocked level and an empty string when the icon reference is absent.
            return button.lockIcon.gameObject.activeSelf ? UiText.Read(_lockLabel) : null;
        }
        public string Details()
        {
            // Returns null whenever the settings panel is hidden, so callers speak nothing.
            if (!_settings.IsVisible) return null;
            string result = UiText.Join(UiText.Read(_infoLabel), UiText.Read(_settings.levelNameText));
            // The lock label's visibility picks the readout. A locked level gives the heading,
            // name, lock notice and unlock conditions. An unlocked one gives the heading, name,
            // difficulty, history, best score and rank.
            if (_lockLabel.gameObject.activeInHierarchy) return UiText.Join(result, UiText.Read(_lockLabel), UiText.Read(_conditionsLabel), UiText.Read(_settings.unlockConditionsText));
            return UiText.Join(result, UiText.Read(_difficultyTitle), UiText.Read(_difficulty.difficultyLabel), UiText.Read(_historyLabel), UiText.Read(_scoreLabel), UiText.Read(_settings.bestScoreText), UiText.Read(_rankLabel), UiText.Read(_settings.rankText));
        }
        /// <summary>
        /// Returns the tip only while the tips label is active in the hierarchy, otherwise null.
        /// </summary>
        public string DifficultyHint() { return _difficultyTips.gameObject.activeInHierarchy ? UiText.Read(_difficultyTips) : null; }
        public void BeginDetailsChange() { _updatingDetails = true; }
        public void EndDetailsChange() { _updatingDetails = false; }
        public void LevelClicked()
        {
            if (!CanSpeak || !_settings.IsVisible) return;
            var selected = UnityEngine.EventSystems.EventSystem.current == null ? null : UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            // Details are not spoken here while focus sits on the start button. Any other
            // selection, or no EventSystem at all (selected is null), speaks them.
            if (selected != _settings.startLevelButton.gameObject) _owner.SpeakText(Details());
        }
        public void DifficultyChanged()
        {
            // While _updatingDetails is set, difficulty events raised by the game's own refresh
            // are ignored, so the details are not read mid-update.
            if (!CanSpeak || _updatingDetails || !_settings.IsVisible) return;
            var selected = UnityEngine.EventSystems.EventSystem.current == null ? null : UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            // When the start button has focus, only that control is described again through
            // SpeakControl. Otherwise the full details are spoken.
            if (selected == _settings.startLevelButton.gameObject)
            {
                var control = selected.GetComponent<ControlAnnouncementHandler>();
                if (control == null) UiText.Missing(_settings.startLevelButton, "ControlAnnouncementHandler");
                else _owner.SpeakControl(control, control.Describe(true));
            }
            else
                _owner.SpeakText(Details());
        }
        /// <summary>
        /// The null check covers a component destroyed before Initialize ever ran.
        /// </summary>
        private void OnDestroy() { if (_owner != null) _owner.Release(this); }
    }
}
