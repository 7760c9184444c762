/*
 * Maps the left and right bracket keys to stepping backward and forward through comments by
 * passing -1 or +1 to the owning social media handler's ReadComment. The constructor creates and
 * wires the actions, but they do nothing until Enable is called. Disable suspends them, and
 * Dispose detaches the callbacks and frees the actions.
 */
using System;
using UnityEngine.InputSystem;

namespace RhythmAnimalCafeAccess.Handlers;

public sealed class CommentReadingInputHandler : IDisposable
{
    private readonly SocialMediaAccessibilityHandler _owner;
    private readonly InputAction _previous;
    private readonly InputAction _next;

    public CommentReadingInputHandler(SocialMediaAccessibilityHandler owner)
    {
        _owner = owner;
        _previous = new InputAction(
            name: "ReadPreviousComment",
            type: InputActionType.Button,
            binding: "<Keyboard>/leftBracket"
        );
        _next = new InputAction(
            name: "ReadNextComment",
            type: InputActionType.Button,
            binding: "<Keyboard>/rightBracket"
        );
        // Callbacks are hooked once here, so Enable and Disable only switch whether the bindings
        // are listened to.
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
        // Disabling comes before unhooking and disposing, so key presses stop reaching ReadComment
        // from this point on.
        Disable();
        _previous.performed -= Previous;
        _next.performed -= Next;
        _previous.Dispose();
        _next.Dispose();
    }

    private void Previous(InputAction.CallbackContext context)
    {
        _owner.ReadComment(-1);
    }

    private void Next(InputAction.CallbackContext context)
    {
        _owner.ReadComment(1);
    }
}
