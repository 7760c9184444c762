/*
 * Waits for the title screen's cover feedback to finish, then tells Main.Ui that the cover is
 * ready for this manager. Initialize subscribes to that feedback's OnComplete, reporting and
 * returning if the feedback or event is missing. OnDestroy removes the listener and releases the
 * handler from its owner.
 */
using RhythmAnimalCafeAccess.Core;
using UnityEngine;
using UnityEngine.Events;

namespace RhythmAnimalCafeAccess.Handlers;

public sealed class TitleCompletionHandler : MonoBehaviour
{
    private TitleScreenManager? _manager;
    private UiAccessibilityHandler? _owner;
    private UnityEvent? _complete;

    /// <summary>
    /// True once a manager is set, even when subscribing failed because the feedback or its event
    /// was missing.
    /// </summary>
    internal bool IsInitialized => _manager != null;

    public void Initialize(TitleScreenManager manager, UiAccessibilityHandler owner)
    {
        _manager = manager;
        _owner = owner;
        if (manager.toCoverFeedbacks == null)
        {
            UiText.Missing(manager, "toCoverFeedbacks");
            return;
        }

        _complete = manager.toCoverFeedbacks.Events.OnComplete;
        if (_complete == null)
        {
            UiText.Missing(manager, "MMF_Player.Events.OnComplete");
            return;
        }

        _complete.AddListener(OnComplete);
    }

    public void Unbind()
    {
        if (_complete is not null)
        {
            _complete.RemoveListener(OnComplete);
        }
    }

    private void OnComplete()
    {
        Main.Ui.CoverReady(_manager!);
    }

    private void OnDestroy()
    {
        Unbind();
        if (_owner is not null)
        {
            _owner.Release(this);
        }
    }
}
