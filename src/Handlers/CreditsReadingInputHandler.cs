/*
 * Binds the left and right bracket keys to reading the previous or next credits line, calling the
 * owning credits handler's ReadLine with -1 or +1. The credits handler creates it in Bind, enables
 * it when the panel finishes opening, disables it when closing starts and disposes it on Unbind.
 */
using System;
using UnityEngine.InputSystem;

namespace RhythmAnimalCafeAccess.Handlers;

public sealed class CreditsReadingInputHandler : IDisposable
{
    private readonly CreditsAccessibilityHandler _owner;
    private readonly InputAction _previous;
    private readonly InputAction _next;

    public CreditsReadingInputHandler(CreditsAccessibilityHandler owner)
    {
        _owner = owner;
        _previous = new InputAction(
            "ReadPreviousCreditsLine",
            InputActionType.Button,
            "<Keyboard>/leftBracket"
        );
        _next = new InputAction(
            "ReadNextCreditsLine",
            InputActionType.Button,
            "<Keyboard>/rightBracket"
        );
        _previous.performed += Previous;
        _next.performed += Next;
    }

    public void Enable()
    {
        _previous.Enable();
        _next.Enable();
    }

    public void Disable()
    {
        _previous.Disable();
        _next.Disable();
    }

    public void Dispose()
    {
        // Disabling before removing the callbacks and disposing stops any further key presses from
        // reaching ReadLine.
        Disable();
        _previous.performed -= Previous;
        _next.performed -= Next;
        _previous.Dispose();
        _next.Dispose();
    }

    private void Previous(InputAction.CallbackContext context)
    {
        _owner.ReadLine(-1);
    }

    private void Next(InputAction.CallbackContext context)
    {
        _owner.ReadLine(1);
    }
}
