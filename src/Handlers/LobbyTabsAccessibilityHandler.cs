/*
 * Connects the lobby's Info, Design and Collection tabs to speech. Initialize finds each native
 * component by requiring exactly one instance in the manager's scene and takes the canvas above
 * each tab's panel. Only when everything is found does it attach and initialize the social and
 * design handlers on the game's objects. CanSpeak(mode) gates every announcement on the owner, the
 * current mode, open panels, dialogue and that tab's canvas. PageContent and CollectionFocused
 * build the text, and Unbind and OnDestroy detach the added handlers.
 */
using System.Collections.Generic;
using GameLobbyV2;
using RhythmAnimalCafeAccess.Core;
using UnityEngine;

namespace RhythmAnimalCafeAccess.Handlers
{
    public sealed class LobbyTabsAccessibilityHandler : MonoBehaviour
    {
        private UiAccessibilityHandler _owner;
        private LobbyV2Manager _manager;
        private LobbyDialogueManager _dialogue;
        private CollectionLeftPanel _collection;
        private Canvas _socialCanvas, _designCanvas, _collectionCanvas;
        private bool _changingMode;
        internal SocialMediaAccessibilityHandler Social { get; private set; }
        internal DesignAccessibilityHandler Design { get; private set; }

        public void Initialize(UiAccessibilityHandler owner, LobbyV2Manager manager)
        {
            _owner = owner; _manager = manager;
            var social = FindOne<SocialMediaPanel>();
            var design = FindOne<LobbyDesignManager>();
            var designSelection = FindOne<LobbyDesignSelectionUI>();
            _collection = FindOne<CollectionLeftPanel>();
            _dialogue = FindOne<LobbyDialogueManager>();
            // Any missing component returns early with the canvases still null, so CanSpeak then
            // returns false for every mode and no child handlers are created.
            if (social == null || design == null || designSelection == null || _collection == null || _dialogue == null) return;
            _socialCanvas = social.GetComponentInParent<Canvas>();
            _designCanvas = designSelection.GetComponentInParent<Canvas>();
            _collectionCanvas = _collection.GetComponentInParent<Canvas>();
            if (_socialCanvas == null || _designCanvas == null || _collectionCanvas == null) { UiText.Missing(manager, "Native tab canvas sources"); return; }
            Social = social.gameObject.AddComponent<SocialMediaAccessibilityHandler>();
            Social.Initialize(this, social);
            Design = design.gameObject.AddComponent<DesignAccessibilityHandler>();
            Design.Initialize(this, design, designSelection);
        }
        /// <summary>
        /// _changingMode blocks speech for the whole span of a mode switch, between BeginModeChange
        /// and EndModeChange.
        /// </summary>
        public void BeginModeChange() { _changingMode = true; }
        public void EndModeChange() { _changingMode = false; }
        public bool CanSpeak(LobbyV2Manager.Mode mode)
        {
            // Speech is refused while the owner is inactive, a mode switch is under way, the
            // manager shows another mode, any lobby panel is open, or a dialogue is running.
            if (!_owner.IsActive || _changingMode || _manager.CurrentMode != mode || LobbyPanel.CurrentPanel != null || _dialogue == null || _dialogue.InDialogue) return false;
            // Info maps to the social canvas and Design to the design canvas. Every other mode
            // falls through to the collection canvas, which must be enabled and active in the
            // hierarchy.
            Canvas source = mode == LobbyV2Manager.Mode.Info ? _socialCanvas : mode == LobbyV2Manager.Mode.Design ? _designCanvas : _collectionCanvas;
            return source != null && source.enabled && source.gameObject.activeInHierarchy;
        }
        public string PageContent(LobbyV2Manager.Mode mode)
        {
            if (!CanSpeak(mode)) return string.Empty;
            // Each branch reports a missing handler and returns an empty string. A mode outside
            // these three also yields an empty string.
            if (mode == LobbyV2Manager.Mode.Info) { if (Social == null) { UiText.Missing(this, "SocialMediaAccessibilityHandler"); return string.Empty; } return Social.PageEntered(); }
            if (mode == LobbyV2Manager.Mode.Design) { if (Design == null) { UiText.Missing(this, "DesignAccessibilityHandler"); return string.Empty; } return Design.PageContent(); }
            if (mode == LobbyV2Manager.Mode.Collection) { if (_collection == null) { UiText.Missing(this, "CollectionLeftPanel"); return string.Empty; } return CollectionText(); }
            return string.Empty;
        }
        public void CollectionFocused(CollectionItemUI item)
        {
            if (item == null || !CanSpeak(LobbyV2Manager.Mode.Collection)) return;
            // Items that have dialogue get a localized notice appended after the sticker name and
            // condition.
            string dialogue = item.IsHasDialogue ? Loc.Get(ImageDescription.DialogueAvailable) : string.Empty;
            Speak(UiText.Join(CollectionText(), dialogue));
        }
        public void Speak(string text) { _owner.SpeakText(text); }
        public void Unbind()
        {
            // Each child handler is unbound before its component is destroyed. OnDestroy also
            // reaches this path.
            if (Social != null) { Social.Unbind(); Object.Destroy(Social); }
            if (Design != null) { Design.Unbind(); Object.Destroy(Design); }
        }
        private string CollectionText() { return UiText.Join(RenderedText.Read(_collection.stickerNameText), RenderedText.Read(_collection.stickerGetConditionText)); }
        /// <summary>
        /// Searches every root object of the manager's scene, including inactive children. Zero or
        /// several matches are logged with the count and give null, for example "SocialMediaPanel
        /// count=2".
        /// </summary>
        private T FindOne<T>() where T : Component
        {
            var matches = new List<T>();
            foreach (var root in _manager.gameObject.scene.GetRootGameObjects()) matches.AddRange(root.GetComponentsInChildren<T>(true));
            if (matches.Count == 1) return matches[0];
            UiText.Missing(_manager, typeof(T).Name + " count=" + matches.Count);
            return null;
        }
        private void OnDestroy() { Unbind(); if (_owner != null) _owner.Release(this); }
    }
}
