using RhythmAnimalCafeAccess.Core;
using TitleScreen;
using TMPro;
using UnityEngine;

namespace RhythmAnimalCafeAccess.Handlers;

public sealed class TitleMenuAnnouncementHandler : MonoBehaviour
{
    private UiAccessibilityHandler? _owner;
    private TMP_Text? _copyright;
    private TitleScreenManager? _manager;
    private bool _copyrightPending;

    /// <summary>
    /// False until BindManager has supplied a manager.
    /// </summary>
    internal bool IsMenuActive =>
        _manager != null && _manager.CurrentState == TitleScreenManager.TitleScreenState.MenuButtons;

    public void Initialize(TitleScreenMenuButtonGroup menu, UiAccessibilityHandler owner)
    {
        _owner = owner;
        var root = menu.transform.parent;
        if (root == null)
        {
            UiText.Missing(menu, "UI Root");
            return;
        }

        // The path is relative to the menu's parent; if any step is missing, the error is logged
        // through UiText.Missing and _copyright stays null.
        var copyright = root.Find("Left Container/Copyright Text");
        if (copyright == null)
        {
            UiText.Missing(menu, "Left Container/Copyright Text");
            return;
        }

        _copyright = copyright.GetComponent<TMP_Text>();
        if (_copyright == null)
        {
            UiText.Missing(menu, "TMP_Text");
        }
    }

    public void BindManager(TitleScreenManager manager)
    {
        _manager = manager;
    }

    public void ArmCopyright()
    {
        _copyrightPending = true;
    }

    public void CancelCopyright()
    {
        _copyrightPending = false;
    }

    public string WithCopyright(string description)
    {
        if (!_copyrightPending)
        {
            return description;
        }

        // Clearing the flag first makes it one-shot, so later calls return the description
        // unchanged until ArmCopyright runs again.
        _copyrightPending = false;
        return UiText.Join(description, UiText.Read(_copyright!));
    }

    private void OnDestroy()
    {
        // _owner is set only by Initialize, so a component that was never initialized skips
        // Release.
        if (_owner is not null)
        {
            _owner.Release(this);
        }
    }
}
