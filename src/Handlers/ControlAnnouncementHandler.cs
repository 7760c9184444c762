/*
 * Sits on a selectable UI object and turns focus and value changes into speech through the owning
 * UiAccessibilityHandler. Initialize supplies delegates that read the label, value, hint and
 * availability lazily, so each announcement reflects the control's current state. Selecting the
 * control speaks the full description with the hint. A native value change speaks it without the
 * hint, but only while this object is still the focused one. Deselecting reports lost focus.
 * Cleanup actions added through AddCleanup run on Unbind and on destruction, before the owner
 * releases this handler.
 */
using System;
using System.Collections.Generic;
using RhythmAnimalCafeAccess.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RhythmAnimalCafeAccess.Handlers;

public sealed class ControlAnnouncementHandler : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    private readonly List<Action> _unbind = new List<Action>();
    private UiAccessibilityHandler _owner;
    private Func<string> _label;
    private Func<string> _value;
    private Func<string> _hint;
    private Func<bool> _available;
    internal NativePanelHandler Panel { get; private set; }
    internal TMP_Text SectionTitle { get; private set; }
    internal TitleMenuAnnouncementHandler Menu { get; private set; }
    internal bool IsInitialized => _owner != null;
    /// <summary>
    /// This property reads both the owner and the availability delegate, so it is only meaningful
    /// after Initialize.
    /// </summary>
    internal bool CanSpeak => _owner.IsActive && _available();

    public void Initialize(UiAccessibilityHandler owner, Func<string> label, Func<string> value,
        Func<string> hint, Func<bool> available, NativePanelHandler panel, TMP_Text sectionTitle,
        TitleMenuAnnouncementHandler menu)
    {
        _owner = owner;
        _label = label;
        _value = value;
        _hint = hint;
        _available = available;
        Panel = panel;
        SectionTitle = sectionTitle;
        Menu = menu;
    }

    public string Describe(bool includeHint)
    {
        // Value and hint are optional: a null delegate, or includeHint set to false, passes null
        // to UiText.Join for that part.
        return UiText.Join(_label(), _value == null ? null : _value(), includeHint && _hint != null ? _hint() : null);
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (IsInitialized && CanSpeak) _owner.SpeakControl(this, Describe(true));
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (IsInitialized) _owner.FocusLost(this);
    }

    public void OnNativeValueChanged()
    {
        if (CanSpeak && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
            _owner.SpeakControl(this, Describe(false));
    }

    public void AddCleanup(Action unbind)
    {
        _unbind.Add(unbind);
    }

    public void Unbind()
    {
        foreach (var unbind in _unbind) unbind();
        // Clearing the list means each cleanup runs once, even when Unbind is called again from
        // OnDestroy.
        _unbind.Clear();
    }

    private void OnDestroy()
    {
        Unbind();
        if (_owner != null) _owner.Release(this);
    }
}
