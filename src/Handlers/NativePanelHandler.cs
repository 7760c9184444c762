/*
 * Speaks one lobby panel, composing the title, an optional content string and an optional footer
 * from delegates given to Initialize. It also remembers the last section heading so that moving
 * between controls in one section does not repeat it. CanSpeak requires the owner to be active and
 * this panel to be current, open and not in transition.
 */
using GameLobbyV2;
using RhythmAnimalCafeAccess.Core;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RhythmAnimalCafeAccess.Handlers
{
    public sealed class NativePanelHandler : MonoBehaviour
    {
        private UiAccessibilityHandler _owner;
        private Func<string> _title, _content, _footer;
        internal LobbyPanel Panel { get; private set; }
        internal bool CanSpeak { get { return _owner.IsActive && Panel != null && LobbyPanel.CurrentPanel == Panel && Panel.IsOpen && Panel.CurrentTransitionMode == LobbyPanel.TransitionMode.None; } }
        private TMP_Text _lastSection;

        /// <summary>
        /// The title delegate is always invoked, so it must be non-null. Content and footer may be
        /// null and are then skipped.
        /// </summary>
        public void Initialize(UiAccessibilityHandler owner, LobbyPanel panel, Func<string> title, Func<string> content, Func<string> footer = null)
        {
            _owner = owner;
            Panel = panel;
            _title = title;
            _content = content;
            _footer = footer;
        }

        public void Announce(bool restored)
        {
            // A fresh open forgets the previous section so the first control's heading is read. A
            // restored panel keeps it.
            if (!restored) _lastSection = null;
            ControlAnnouncementHandler selected = null;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null) selected = EventSystem.current.currentSelectedGameObject.GetComponent<ControlAnnouncementHandler>();
            // Only a focused control that belongs to this panel is spoken together with the page
            // through SpeakPanel. Otherwise the page and footer are spoken as plain text.
            if (selected != null && selected.Panel == this)
            {
                string control = selected.Describe(true);
                string page = UiText.Join(_title(), _content == null ? null : _content());
                _owner.SpeakPanel(selected, control, page, restored, _footer == null ? null : _footer());
            }
            else
            {
                string page = UiText.Join(_title(), _content == null ? null : _content());
                _owner.SpeakText(UiText.Join(page, _footer == null ? null : _footer()));
            }
        }
        internal string WithSection(ControlAnnouncementHandler control, string description)
        {
            var section = control.SectionTitle;
            // Moving between two controls under the same heading gives changed false, and only the
            // description is returned. Entering a new heading prefixes its text. A control without
            // a heading stores null and returns the description unchanged.
            bool changed = section != _lastSection;
            _lastSection = section;
            return changed && section != null ? UiText.Join(UiText.Read(section), description) : description;
        }
        private void OnDestroy() { if (_owner != null) _owner.Release(this); }
    }
}
