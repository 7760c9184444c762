/*
 * Announces the level result screen once its presentation finishes. Initialize collects the title,
 * chapter and level names, scores, judgement badges with their labels, and the description into
 * TextSource entries, each with its parent CanvasGroups and Canvas. It then listens to the
 * screen's data event and to completion of the last show feedback. BeginPresentation clears both
 * flags and DataApplied sets _hasData. PresentationComplete then marks the handler ready and
 * speaks the rank, every visible non-blank text and, when possible, the selected control's
 * description.
 */
using MoreMountains.Feedbacks;
using RhythmAnimalCafeAccess.Core;
using Settlement;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace RhythmAnimalCafeAccess.Handlers;

public sealed class SettlementAccessibilityHandler : MonoBehaviour
{
    private readonly List<TextSource> _texts = [];
    private UiAccessibilityHandler? _owner;
    private SettlementUI? _ui;
    private SettlementRightPanel? _right;
    private MMF_Player? _lastFeedback;
    /// <summary>
    /// _ready stays false from BeginPresentation until PresentationComplete runs after data
    /// arrived, so CanSpeak is false while results are still animating.
    /// </summary>
    private bool _ready;
    private bool _hasData;

    /// <summary>
    /// Speech also requires the settlement panel's canvas group to be interactable, besides an
    /// active owner and a completed presentation.
    /// </summary>
    internal bool CanSpeak => _owner!.IsActive && _ready && _ui!.panelCanvasGroup.interactable;

    public void Initialize(UiAccessibilityHandler owner, SettlementUI ui, SettlementTopBar top,
        SettlementLeftPanel left, SettlementRightPanel right)
    {
        _owner = owner;
        _ui = ui;
        _right = right;
        var title = UiText.FindLocalized(ui, "Id_SettlementUI_Title");
        // The order of the Add calls is the spoken order: title, chapter, level, scores, badge
        // label and value pairs, then description. The rank is inserted in front later.
        Add(title);
        Add(top.chapterNameText);
        Add(top.levelNameText);
        Add(right.scoreText);
        Add(right.bestScoreLabelText);
        Add(right.bestScoreText);
        AddBadge(right.perfectText);
        AddBadge(right.goodText);
        AddBadge(right.missText);
        AddBadge(right.lateText);
        Add(left.descriptionText);
        // On this early return the texts are already registered but no listeners exist, so
        // PresentationComplete never runs and nothing is announced.
        if (ui.showFeedbacks is null || ui.showFeedbacks.Count == 0 || ui.onReceiveData is null)
        {
            UiText.Missing(ui, "Settlement feedback/data events");
            return;
        }

        // Only the last entry of showFeedbacks is watched. Its OnComplete is what triggers the
        // announcement.
        _lastFeedback = ui.showFeedbacks[ui.showFeedbacks.Count - 1];
        if (_lastFeedback == null || _lastFeedback.Events?.OnComplete is null)
        {
            UiText.Missing(ui, "Settlement presentation completion");
            return;
        }

        ui.onReceiveData.AddListener(DataApplied);
        _lastFeedback.Events.OnComplete.AddListener(PresentationComplete);
    }

    public void BeginPresentation()
    {
        _ready = false;
        _hasData = false;
    }

    public void Unbind()
    {
        if (_ui != null && _ui.onReceiveData is not null)
        {
            _ui.onReceiveData.RemoveListener(DataApplied);
        }

        if (_lastFeedback != null && _lastFeedback.Events?.OnComplete is not null)
        {
            _lastFeedback.Events.OnComplete.RemoveListener(PresentationComplete);
        }
    }

    private void Add(TMP_Text? text)
    {
        if (text == null)
        {
            UiText.Missing(_ui!, "TMP_Text");
            return;
        }

        // GetComponentsInParent with true includes inactive ancestors and lists groups from the
        // text upward. Visible relies on that order when it stops at ignoreParentGroups.
        _texts.Add(new TextSource
        {
            Text = text,
            Groups = text.GetComponentsInParent<CanvasGroup>(true),
            Canvas = text.GetComponentInParent<Canvas>()
        });
    }

    private void AddBadge(TMP_Text? value)
    {
        if (value == null || value.transform.parent == null)
        {
            UiText.Missing(_ui!, "Settlement badge value/parent");
            return;
        }

        // A badge's label is the sibling named "Title Text" under the value's parent. It is added
        // before the value, so the label is read first.
        var label = value.transform.parent.Find("Title Text");
        if (label == null)
        {
            UiText.Missing(value, "Title Text");
            return;
        }

        Add(label.GetComponent<TMP_Text>());
        Add(value);
    }

    private void DataApplied(SettlementUI.Data data)
    {
        _hasData = true;
    }

    /// <summary>
    /// A text counts as visible only when it is active and enabled, its nearest Canvas is enabled,
    /// and each CanvasGroup from the text up to the first one ignoring parent groups has alpha
    /// above zero. A destroyed text, a missing canvas or a destroyed group is reported and treated
    /// as hidden.
    /// </summary>
    private bool Visible(TextSource source)
    {
        if (source.Text == null)
        {
            UiText.Missing(_ui!, "Destroyed result text");
            return false;
        }

        if (!source.Text.gameObject.activeInHierarchy || !source.Text.enabled)
        {
            return false;
        }

        if (source.Canvas == null)
        {
            UiText.Missing(source.Text, "Canvas");
            return false;
        }

        if (!source.Canvas.enabled)
        {
            return false;
        }

        foreach (var group in source.Groups)
        {
            if (group == null)
            {
                UiText.Missing(source.Text, "CanvasGroup");
                return false;
            }

            if (group.alpha <= 0)
            {
                return false;
            }

            if (group.ignoreParentGroups)
            {
                break;
            }
        }

        return true;
    }

    /// <summary>
    /// Maps the displayed rank sprite back to a rank name. The normal triple-S sprite and any
    /// database entry with rank NONE both read as "SSS". Other matches use the enum name as the Loc
    /// key, and an unmatched sprite yields an empty string.
    /// </summary>
    private string Rank()
    {
        if (_right!.rankIcon == null || _right.rankIconDatabase == null || _right.rankIcon.sprite == null)
        {
            UiText.Missing(_right, "Settlement rank sprite/database");
            return string.Empty;
        }

        var icon = _right.rankIcon.sprite;
        if (icon == _right.rankIconDatabase.normalTripleSIcon)
        {
            return Loc.Get("SSS");
        }

        foreach (var entry in _right.rankIconDatabase.rankIcons)
            if (icon == entry.icon)
            {
                return Loc.Get(entry.rank == SettlementData.Rank.NONE ? "SSS" : entry.rank.ToString());
            }

        UiText.Missing(_right, "Unmatched native result rank sprite");
        return string.Empty;
    }

    private void PresentationComplete()
    {
        // A completion without a DataApplied since BeginPresentation is ignored, and _ready stays
        // false.
        if (!_owner!.IsActive || !_hasData)
        {
            return;
        }

        _ready = true;
        var lines = new List<string>();
        foreach (var source in _texts)
            if (Visible(source) && !string.IsNullOrWhiteSpace(source.Text.text))
            {
                lines.Add(RenderedText.Read(source.Text));
            }

        // The rank is placed before all texts, even when Rank returned an empty string.
        lines.Insert(0, Rank());
        var controlObject = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
        var control = controlObject == null ? null : controlObject.GetComponent<ControlAnnouncementHandler>();
        // A selected control is appended only when it has a ControlAnnouncementHandler that can
        // speak, so the result ends with the current focus.
        if (control != null && control.CanSpeak)
        {
            lines.Add(control.Describe(true));
        }

        _owner.SpeakText(UiText.Join([.. lines]));
    }

    private void OnDestroy()
    {
        Unbind();
        if (_owner is not null)
        {
            _owner.Release(this);
        }
    }

    private sealed class TextSource
    {
        internal TMP_Text? Text;
        internal CanvasGroup[]? Groups;
        internal Canvas? Canvas;
    }
}
