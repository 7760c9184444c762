// Stand-in for Unity's Input System devices and controls (InputControl, InputDevice, Keyboard, Gamepad, ButtonControl), with a key press driven by the host's part.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public InputDevice device { get; internal set; }
        public string name { get; internal set; }
        public string displayName { get; internal set; }
        public string shortDisplayName { get; internal set; }
        public string path { get; internal set; }
    }

    public class InputDevice : InputControl
    {
        readonly Dictionary<string, ButtonControl> m_controls = new Dictionary<string, ButtonControl>(StringComparer.OrdinalIgnoreCase);

        internal InputDevice(string layout)
        {
            device = this;
            name = displayName = shortDisplayName = layout;
            path = "/" + layout;
        }

        // The control named key, e.g. "leftBracket": path "/Keyboard/leftBracket", display name "Left Bracket".
        internal ButtonControl Control(string key)
        {
            if (!m_controls.TryGetValue(key, out var control))
            {
                var display = char.ToUpperInvariant(key[0]) + Regex.Replace(key.Substring(1), "(?<=[a-z0-9])([A-Z])", " $1");
                control = new ButtonControl { device = this, name = key, displayName = display, shortDisplayName = display, path = path + "/" + key };
                m_controls[key] = control;
            }
            return control;
        }
    }

    public class Keyboard : InputDevice
    {
        static Keyboard s_current;

        Keyboard() : base("Keyboard") { ctrlKey = Control("ctrl"); }

        public static Keyboard current => s_current ?? (s_current = new Keyboard());
        public ButtonControl ctrlKey { get; }

        // Host driving: presses key (holding ctrl when asked), which performs every enabled action bound to "<Keyboard>/key".
        public void Press(string key, bool ctrl = false)
        {
            var control = Control(key);
            ctrlKey.isPressed = ctrl;
            control.isPressed = true;
            InputAction.Perform(control);
            control.isPressed = false;
            ctrlKey.isPressed = false;
        }
    }

    public class Gamepad : InputDevice
    {
        static Gamepad s_current;

        Gamepad() : base("Gamepad") { }

        public static Gamepad current => s_current ?? (s_current = new Gamepad());
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        public bool isPressed { get; internal set; }
    }
}
