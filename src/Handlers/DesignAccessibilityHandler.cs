/*
 * Voices the lobby design mode: decoration items with their locked, placed or unplaced status, and
 * design points with the name of the decoration shown at them. Initialize indexes the design
 * database's categories by id and subscribes to the manager's active-object change. ObjectShown
 * records which object id each category displays. BeginCategory and CategoryPrepared bracket a
 * category rebuild: speech is held back while preparing, then each decoration button's Lock
 * Overlay is cached and the focused item is spoken. The lock cache also tells PageContent whether
 * the focused button is an item or a point.
 */
using System.Collections.Generic;
using GameLobbyV2;
using RhythmAnimalCafeAccess.Core;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RhythmAnimalCafeAccess.Handlers;

public sealed class DesignAccessibilityHandler : MonoBehaviour
{
    /// <summary>
    /// Keyed by categoryId; Dictionary.Add throws if the database contains the same id twice.
    /// </summary>
    private readonly Dictionary<string, LobbyDesignDatabase.CategoryItem> _categories =
        new Dictionary<string, LobbyDesignDatabase.CategoryItem>();
    /// <summary>
    /// Maps a category id to the object id last reported as shown for it; later reports overwrite
    /// earlier ones.
    /// </summary>
    private readonly Dictionary<string, string> _shownObjects = new Dictionary<string, string>();
    /// <summary>
    /// Rebuilt on each CategoryPrepared. A button's presence here marks it as a decoration item
    /// rather than a design point.
    /// </summary>
    private readonly Dictionary<CheckableButton, GameObject> _locks =
        new Dictionary<CheckableButton, GameObject>();
    private LobbyTabsAccessibilityHandler _tabs;
    private LobbyDesignManager _manager;
    private LobbyDesignSelectionUI _ui;
    private bool _preparing;
    private bool _bound;

    public void Initialize(LobbyTabsAccessibilityHandler tabs, LobbyDesignManager manager,
        LobbyDesignSelectionUI ui)
    {
        _tabs = tabs; _manager = manager; _ui = ui;
        // If any native field is missing, nothing is indexed or subscribed and _bound stays false,
        // so Unbind then does nothing.
        if (manager.designDatabase == null || ui.itemNameText == null || ui.itemGetConditionText == null)
        {
            UiText.Missing(manager, "Native design database/text");
            return;
        }
        foreach (var category in manager.designDatabase.categories) _categories.Add(category.categoryId, category);
        manager.OnActiveObjectChange += ActiveObjectChanged;
        _bound = true;
    }

    public void ObjectShown(string category, string objectId)
    {
        _shownObjects[category] = objectId;
    }

    public void ObservePoints(LobbyDesignPointsSelection points)
    {
        var group = points.GetComponent<CheckableButtonGroup>();
        if (group == null) { UiText.Missing(points, "CheckableButtonGroup"); return; }
        foreach (var point in group.Buttons)
        {
            if (point == null) { UiText.Missing(points, "Native design point"); continue; }
            var announcer = point.GetComponent<DesignPointAnnouncementHandler>();
            // An existing announcer is reused so repeated calls do not stack components;
            // Initialize only refreshes its owner and point.
            if (announcer == null) announcer = point.gameObject.AddComponent<DesignPointAnnouncementHandler>();
            announcer.Initialize(this, point);
        }
    }

    public void BeginCategory()
    {
        _preparing = true;
    }

    public void CategoryPrepared(string category)
    {
        _preparing = false;
        // Cleared even for an empty category, so buttons from the previous category no longer
        // count as items.
        _locks.Clear();
        if (string.IsNullOrEmpty(category)) return;

        foreach (var item in _ui.checkableButtonGroup.Buttons)
        {
            if (item == null) { UiText.Missing(_ui, "Native decoration button"); continue; }
            var overlay = item.transform.Find("Lock Overlay");
            if (overlay == null) { UiText.Missing(item, "Lock Overlay"); continue; }
            _locks.Add(item, overlay.gameObject);
        }
        if (CanSpeak())
        {
            var selected = SelectedItem();
            if (!string.IsNullOrWhiteSpace(selected)) _tabs.Speak(selected);
        }
    }

    public void ItemFocused(CheckableButton button)
    {
        if (!_preparing && button != null && CanSpeak()) _tabs.Speak(ItemText(button));
    }

    public void PointFocused(CheckableButton point)
    {
        if (!_preparing && CanSpeak()) _tabs.Speak(PointText(point));
    }

    public string PageContent()
    {
        var focused = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
        if (focused == null) return string.Empty;
        var button = focused.GetComponent<CheckableButton>();
        if (button == null) return string.Empty;
        // Any focused button that is not in the lock cache is treated as a design point.
        if (_locks.ContainsKey(button)) return ItemText(button);
        return PointText(button);
    }

    public void Unbind()
    {
        if (_bound && _manager != null) _manager.OnActiveObjectChange -= ActiveObjectChanged;
        _bound = false;
    }

    private bool CanSpeak()
    {
        return _tabs.CanSpeak(LobbyV2Manager.Mode.Design);
    }

    private string PointText(CheckableButton point)
    {
        LobbyDesignDatabase.CategoryItem category;
        // The point's Value serves as the category id, both for the database lookup and for the
        // shown-object lookup.
        if (point == null || !_categories.TryGetValue(point.Value, out category))
        {
            UiText.Missing(_manager, "Native focused design category");
            return string.Empty;
        }
        string objectId;
        if (!_shownObjects.TryGetValue(point.Value, out objectId))
        {
            UiText.Missing(_manager, "Native installed design object");
            return string.Empty;
        }
        var item = category.objects.Find(candidate => candidate.objectId == objectId);
        if (item == null)
        {
            UiText.Missing(_manager, "Native displayed decoration entry");
            return string.Empty;
        }
        return Loc.Get(item.displayName);
    }

    private string ItemText(CheckableButton button)
    {
        GameObject locked;
        if (!_locks.TryGetValue(button, out locked))
        {
            UiText.Missing(button, "Cached native decoration lock graphic");
            return string.Empty;
        }
        // Example: an active overlay reads as locked whatever the checked state; otherwise a
        // checked button reads as placed and an unchecked one as unplaced.
        var state = locked.activeSelf ? Loc.Get(ImageDescription.Locked)
            : Loc.Get(button.IsChecked ? ImageDescription.Placed : ImageDescription.Unplaced);
        // The name and get-condition come from the selection UI's item texts, not from the button
        // itself.
        return UiText.Join(RenderedText.Read(_ui.itemNameText), state, RenderedText.Read(_ui.itemGetConditionText));
    }

    private string SelectedItem()
    {
        var focused = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
        if (focused == null) return string.Empty;
        var button = focused.GetComponent<CheckableButton>();
        return button != null && _locks.ContainsKey(button) ? ItemText(button) : string.Empty;
    }

    private void ActiveObjectChanged(string objectId)
    {
        // Ignored during a rebuild, because CategoryPrepared speaks the selection itself once
        // preparing ends.
        if (_preparing || !CanSpeak()) return;
        var selected = SelectedItem();
        if (!string.IsNullOrWhiteSpace(selected)) _tabs.Speak(selected);
    }

    private void OnDestroy()
    {
        Unbind();
    }
}

/// <summary>
/// Added to each design point by ObservePoints; it forwards selection of its point to the design
/// handler, which decides whether to speak.
/// </summary>
public sealed class DesignPointAnnouncementHandler : MonoBehaviour, ISelectHandler
{
    private DesignAccessibilityHandler _owner;
    private CheckableButton _point;

    public void Initialize(DesignAccessibilityHandler owner, CheckableButton point)
    {
        _owner = owner;
        _point = point;
    }

    public void OnSelect(BaseEventData eventData)
    {
        _owner.PointFocused(_point);
    }
}
