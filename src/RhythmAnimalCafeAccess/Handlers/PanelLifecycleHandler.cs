/*
 * Listens to a lobby panel's open-start, open-complete, close-complete and become-current events
 * and forwards each transition to the shared UI layer (Main.Ui) and to the PageLifecycleHandler's
 * record. Initialize captures the four event objects and subscribes to them. Unbind removes the
 * same listeners from those captured references. OnDestroy unbinds and then releases the handler
 * from its GamePageHandler owner, if there is one.
 */
using RhythmAnimalCafeAccess.Core;
using UnityEngine;
using UnityEngine.Events;

namespace RhythmAnimalCafeAccess.Handlers;

public sealed class PanelLifecycleHandler : MonoBehaviour
{
    private LobbyPanel? _panel;
    private PageLifecycleHandler? _pages;
    private GamePageHandler? _owner;
    private UnityEvent? _openStart;
    private UnityEvent? _openComplete;
    private UnityEvent? _closeComplete;
    private UnityEvent? _becomeCurrent;
    /// <summary>
    /// Guards against double subscription: a second Initialize returns early, so listeners are
    /// never added twice. Unbind clears the flag so the handler can be initialized again.
    /// </summary>
    private bool _initialized;

    public void Initialize(LobbyPanel panel, PageLifecycleHandler pages, GamePageHandler? owner)
    {
        if (_initialized)
        {
            return;
        }

        _panel = panel;
        _pages = pages;
        _owner = owner;
        // The event references are kept rather than read from the panel again later, so Unbind
        // removes listeners from exactly the objects they were added to.
        _openStart = panel.onOpenStart;
        _openComplete = panel.onOpenComplete;
        _closeComplete = panel.onCloseComplete;
        _becomeCurrent = panel.onBecomeCurrentPanelAgain;

        Bind(_openStart, OnOpenStart, "onOpenStart");
        Bind(_openComplete, OnOpenComplete, "onOpenComplete");
        Bind(_closeComplete, OnCloseComplete, "onCloseComplete");
        Bind(_becomeCurrent, OnBecomeCurrent, "onBecomeCurrentPanelAgain");
        _initialized = true;
    }

    public void Unbind()
    {
        if (!_initialized)
        {
            return;
        }

        _openStart?.RemoveListener(OnOpenStart);
        _openComplete?.RemoveListener(OnOpenComplete);
        _closeComplete?.RemoveListener(OnCloseComplete);
        _becomeCurrent?.RemoveListener(OnBecomeCurrent);
        _initialized = false;
    }

    private void Bind(UnityEvent? gameEvent, UnityAction listener, string fieldName)
    {
        if (gameEvent is null)
        {
            // A missing event is logged and its field name is spoken through Loc. The remaining
            // events are still bound and _initialized still becomes true.
            DebugLogger.Error($"Game event is missing: object={_panel!.gameObject.name} field={fieldName}");
            ScreenReader.Say(Loc.Get(fieldName));
            return;
        }

        gameEvent.AddListener(listener);
    }

    private void OnOpenStart()
    {
        Main.Ui.TitleMenuCovered();
    }

    private void OnOpenComplete()
    {
        // The fourth argument is true when Main.Ui does not support this panel. OnCloseComplete
        // always passes false here.
        _pages!.RecordObject("PanelOpened", _panel!, _panel!.CurrentTransitionMode.ToString(),
            !Main.Ui.Supports(_panel!), null);
        Main.Ui.PanelOpened(_panel!, false);
    }

    private void OnCloseComplete()
    {
        _pages!.RecordObject("PanelClosed", _panel!, _panel!.CurrentTransitionMode.ToString(), false, null);
    }

    private void OnBecomeCurrent()
    {
        _pages!.RecordObject("PanelBecameCurrent", _panel!, _panel!.CurrentTransitionMode.ToString(),
            !Main.Ui.Supports(_panel!), null);
        // Passing true marks a return to a panel that is already open, in contrast to the false
        // sent by OnOpenComplete.
        Main.Ui.PanelOpened(_panel!, true);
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
