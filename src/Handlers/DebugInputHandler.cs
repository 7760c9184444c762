/*
 * Lets Ctrl+D toggle diagnostic logging and announces the new state through the screen reader. It
 * follows the current game state by subscribing to the lobby state object's change event, and it
 * can also hold a title screen manager. With these, the toggle acts only on the title and
 * single-player screens. It is ignored during the title's BeatThrough state and while a text field
 * has focus. Unlike the reading handlers, its action is enabled at construction and stays on until
 * Dispose.
 */
using System;
using RhythmAnimalCafeAccess.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace RhythmAnimalCafeAccess.Handlers;

public sealed class DebugInputHandler : IDisposable
{
    private readonly InputAction _toggle;
    private GameLobbyState _gameState;
    private GameStateType? _state;
    private TitleScreenManager _title;

    public DebugInputHandler()
    {
        _toggle = new InputAction(
            "ToggleAccessibilityDiagnostics",
            InputActionType.Button,
            "<Keyboard>/d"
        );
        _toggle.performed += Performed;
        _toggle.Enable();
    }

    public void ObserveGameState(GameLobbyState state)
    {
        if (state == null) throw new ArgumentNullException(nameof(state));
        // Observing the same object again does nothing, and switching to a new object moves the
        // subscription, so StateChanged is registered on at most one state object.
        if (_gameState == state) return;
        if (_gameState != null) _gameState.RemoveListenerOnStateChange(StateChanged);
        _gameState = state;
        // The state is seeded from the static CurrState so the filter has a value before any
        // change event arrives.
        _state = GameLobbyState.CurrState;
        _gameState.AddListenerOnStateChange(StateChanged);
    }

    public void ObserveTitle(TitleScreenManager title)
    {
        _title = title;
    }

    public void Dispose()
    {
        _toggle.Disable();
        _toggle.performed -= Performed;
        _toggle.Dispose();
        if (_gameState != null) _gameState.RemoveListenerOnStateChange(StateChanged);
        _gameState = null;
    }

    private void StateChanged(GameStateType state)
    {
        _state = state;
    }

    private void Performed(InputAction.CallbackContext context)
    {
        var keyboard = context.control.device as Keyboard;
        // The binding is only the D key, and this check is what makes the shortcut Ctrl+D. Before
        // any state is observed, _state is null, fails every comparison below, and the key does
        // nothing.
        if (keyboard == null || !keyboard.ctrlKey.isPressed) return;
        if (_state != GameStateType.Title && _state != GameStateType.SingPlayer && _state != GameStateType.SingPlayerAdventure)
            return;
        if (_title != null && _title.CurrentState == TitleScreenManager.TitleScreenState.BeatThrough) return;
        var focused = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
        if (focused != null && (focused.GetComponentInParent<TMP_InputField>() != null
                                || focused.GetComponentInParent<InputField>() != null)) return;

        ScreenReader.Say(Loc.Get(DebugLogger.Toggle()
            ? ModMessage.DiagnosticsEnabled : ModMessage.DiagnosticsDisabled));
    }
}
