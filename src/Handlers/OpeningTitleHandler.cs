/*
 * Announces the opening level's code and name through the owning accessibility handler once the
 * panel director reports that its play is complete. Initialize subscribes TitleDisplayed to that
 * completion event, and Unbind, which OnDestroy also runs, removes it before the handler releases
 * itself from its owner.
 */
using RhythmAnimalCafeAccess.Core;
using UnityEngine;

namespace RhythmAnimalCafeAccess.Handlers
{
    public sealed class OpeningTitleHandler : MonoBehaviour
    {
        private UiAccessibilityHandler _owner;
        private ComicsManager _manager;
        private PanelDirector _director;
        public void Initialize(UiAccessibilityHandler owner, ComicsManager manager)
        {
            _owner = owner; _manager = manager; _director = manager.panelDirector;
            // Without the director or its event, a missing-element note is logged and no listener
            // is attached, so the title is never spoken.
            if (_director == null || _director.onPlayComplete == null) { UiText.Missing(manager, "Opening director/completion event"); return; }
            _director.onPlayComplete.AddListener(TitleDisplayed);
        }
        public void Unbind()
        {
            if (_director != null && _director.onPlayComplete != null) _director.onPlayComplete.RemoveListener(TitleDisplayed);
        }
        private void TitleDisplayed()
        {
            if (!_owner.IsActive) return;
            if (_manager.levelCodeText == null || _manager.levelNameText == null) { UiText.Missing(_manager, "Opening code/name text"); return; }
            // A name text that is not shown in the hierarchy is treated as no title yet, so
            // nothing is spoken.
            if (!_manager.levelNameText.gameObject.activeInHierarchy) return;
            _owner.SpeakText(UiText.Join(RenderedText.Read(_manager.levelCodeText), RenderedText.Read(_manager.levelNameText)));
        }
        /// <summary>
        /// Unbinding first stops the completion event from calling into a destroyed component.
        /// </summary>
        private void OnDestroy() { Unbind(); if (_owner != null) _owner.Release(this); }
    }
}
