/*
 * Lets a screen reader user step through the credits screen line by line. Initialize collects each
 * CreditsGroup under the container together with the TMP_Text of every single and double name
 * list. It fails if a required text is missing or if no group exists. Bind hooks the panel's
 * open-complete and close-start events, so the reading keys are live only while the panel is open,
 * and the line position resets each time. ReadLine rebuilds the visible text through Content on
 * every key press, splits it into non-blank lines and speaks the line at the clamped position.
 */
using System;
using System.Collections.Generic;
using Credits;
using RhythmAnimalCafeAccess.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RhythmAnimalCafeAccess.Handlers;

public sealed class CreditsAccessibilityHandler : MonoBehaviour
{
    private readonly List<GroupText> _groups = new List<GroupText>();
    private TMP_Text _acknowledgment;
    private UiAccessibilityHandler _owner;
    private NativePanelHandler _panel;
    private CreditsReadingInputHandler _input;
    /// <summary>
    /// A value of -1 means no line has been read since the panel opened, so the next key press
    /// picks the first or the last line.
    /// </summary>
    private int _lineIndex = -1;

    private sealed class GroupText
    {
        internal CreditsGroup Group;
        internal readonly List<TMP_Text> Names = new List<TMP_Text>();
    }

    public bool Initialize(CreditsContainer container, TMP_Text acknowledgment)
    {
        _acknowledgment = acknowledgment;

        foreach (var group in container.GetComponentsInChildren<CreditsGroup>(true))
        {
            // Any missing piece stops initialization with false, but groups that were already
            // collected stay in the list.
            if (group.groupNameText == null) { UiText.Missing(group, "groupNameText"); return false; }
            var text = new GroupText { Group = group };

            foreach (var single in group.GetComponentsInChildren<CreditsSingleNameList>(true))
            {
                var name = single.GetComponent<TMP_Text>();
                if (name == null) { UiText.Missing(single, "TMP_Text"); return false; }
                text.Names.Add(name);
            }

            // Single-name lists are added before double-name lists, so within a group every single
            // list is read ahead of the double lists.
            foreach (var pair in group.GetComponentsInChildren<CreditsDoubleNameList>(true))
            {
                var name = pair.GetComponent<TMP_Text>();
                if (name == null) { UiText.Missing(pair, "TMP_Text"); return false; }
                text.Names.Add(name);
            }

            _groups.Add(text);
        }

        if (_groups.Count == 0) { UiText.Missing(container, "CreditsGroup"); return false; }
        return true;
    }

    public void Bind(UiAccessibilityHandler owner, NativePanelHandler panel)
    {
        _owner = owner; _panel = panel;
        // If either event is missing, no input handler is created, and Unbind later finds nothing
        // to undo.
        if (panel.Panel.onOpenComplete == null || panel.Panel.onCloseStart == null)
        {
            UiText.Missing(panel.Panel, "Credits reading lifecycle events");
            return;
        }
        _input = new CreditsReadingInputHandler(this);
        panel.Panel.onOpenComplete.AddListener(BeginReading);
        panel.Panel.onCloseStart.AddListener(EndReading);
    }

    public void ReadLine(int direction)
    {
        if (_panel == null || !_panel.CanSpeak) return;
        var focused = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
        // Bracket keys pressed while a text field has focus are ignored, so typing in the field
        // does not trigger reading.
        if (focused != null && focused.GetComponentInParent<TMP_InputField>() != null) return;
        var lines = Content().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        var content = new List<string>();
        foreach (var line in lines) if (!string.IsNullOrWhiteSpace(line)) content.Add(line.Trim());
        if (content.Count == 0) { UiText.Missing(this, "Native credits reading lines"); return; }
        // Example: with 5 lines and no prior read, +1 gives index 0 and -1 gives index 4. After
        // that, 4 plus 1 stays at 4 and 0 minus 1 stays at 0, so reading stops at the ends instead
        // of wrapping. Clamping against the current count also covers content that has shrunk.
        _lineIndex = _lineIndex < 0
            ? (direction > 0 ? 0 : content.Count - 1)
            : Math.Max(0, Math.Min(content.Count - 1, _lineIndex + direction));
        _owner.SpeakText(content[_lineIndex]);
    }

    public void Unbind()
    {
        if (_input == null) return;
        if (_panel != null && _panel.Panel != null)
        {
            _panel.Panel.onOpenComplete.RemoveListener(BeginReading);
            _panel.Panel.onCloseStart.RemoveListener(EndReading);
        }
        _input.Dispose();
        _input = null;
    }

    private void BeginReading()
    {
        _lineIndex = -1;
        _input.Enable();
    }

    private void EndReading()
    {
        _input.Disable();
        _lineIndex = -1;
    }

    private void OnDestroy()
    {
        Unbind();
        if (_owner != null) _owner.Release(this);
    }

    public string Content()
    {
        var lines = new List<string>();
        if (_acknowledgment == null) return UiText.Read(_acknowledgment);
        if (_acknowledgment.isActiveAndEnabled) lines.Add(RenderedText.Read(_acknowledgment));

        foreach (var text in _groups)
        {
            var group = text.Group;
            if (group == null)
            {
                DebugLogger.Error("Native credits group was destroyed before panel announcement.");
                ScreenReader.Say(Loc.Get("CreditsGroup"));
                continue;
            }
            // Inactive groups and inactive name texts are skipped, so the lines reflect only what
            // is currently shown.
            if (!group.isActiveAndEnabled) continue;
            if (group.groupNameText == null)
            {
                UiText.Missing(group, "groupNameText");
                continue;
            }
            if (group.groupNameText.isActiveAndEnabled) lines.Add(RenderedText.Read(group.groupNameText));
            foreach (var name in text.Names)
            {
                if (name == null) UiText.Missing(group, "TMP_Text");
                else if (name.isActiveAndEnabled) lines.Add(RenderedText.Read(name));
            }
        }
        return Loc.Get(string.Join("\n", lines));
    }
}
