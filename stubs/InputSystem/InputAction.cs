// Stand-in for Unity's Input System actions (InputAction, InputActionType, InputActionReference): bindings resolved to the stand-in devices' controls, and the performed callback.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem;

public enum InputActionType { Value, Button, PassThrough }

public class InputAction : IDisposable
{
    static readonly List<InputAction> s_enabled = new List<InputAction>();
    readonly List<string> m_bindings = new List<string>();

    /// <summary>
    /// The name, type, interactions and processors are ignored in this stub, unlike Unity, where an
    /// action keeps its name and type.
    /// </summary>
    public InputAction(string name = null, InputActionType type = default, string binding = null,
        string interactions = null, string processors = null, string expectedControlType = null)
    {
        if (binding != null) m_bindings.Add(binding);
    }

    public event Action<CallbackContext> performed;
    public bool enabled { get; private set; }
    public IReadOnlyList<InputControl> controls => Controls();

    public void AddBinding(string path) => m_bindings.Add(path);

    public void Enable()
    {
        if (!enabled) s_enabled.Add(this);
        enabled = true;
    }

    public void Disable()
    {
        enabled = false;
        s_enabled.Remove(this);
    }

    public void Dispose() => Disable();

    List<InputControl> Controls()
    {
        var found = new List<InputControl>();
        foreach (var binding in m_bindings)
        {
            // Only "<Keyboard>/" and "<Gamepad>/" bindings resolve in this stub, while Unity
            // resolves any layout.
            var split = binding.IndexOf(">/", StringComparison.Ordinal);
            var key = binding.Substring(split + 2);
            var layout = binding.Substring(0, split + 1);
            if (layout == "<Keyboard>") found.Add(Keyboard.current.Control(key));
            else if (layout == "<Gamepad>") found.Add(Gamepad.current.Control(key));
        }
        return found;
    }

    internal static void Perform(InputControl control)
    {
        foreach (var action in s_enabled.ToArray())
            if (action.enabled && action.Controls().Contains(control))
                action.performed?.Invoke(new CallbackContext { control = control, action = action });
    }

    public struct CallbackContext
    {
        public InputControl control { get; internal set; }
        public InputAction action { get; internal set; }
    }
}

public class InputActionReference : Object
{
    public InputAction action { get; private set; }

    public static InputActionReference Create(InputAction action) => new InputActionReference { action = action };
}
