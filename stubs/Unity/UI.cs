// Stand-in for Unity's UnityEngine.UI: Selectable and its controls (Button, Slider, Toggle, InputField) and the graphics (Graphic, MaskableGraphic, Image).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI;

public class Selectable : MonoBehaviour
{
    public bool interactable { get; set; } = true;
    public bool IsActive() => isActiveAndEnabled;
    /// <summary>
    /// Unity also returns false when a parent CanvasGroup is not interactable; this stub reads only
    /// its own flag.
    /// </summary>
    public bool IsInteractable() => interactable;
}

public class Button : Selectable
{
    public class ButtonClickedEvent : UnityEvent { }

    public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
}

public class Slider : Selectable
{
    public class SliderEvent : UnityEvent<float> { }

    float m_Value;

    public float minValue { get; set; }
    public float maxValue { get; set; } = 1;
    public SliderEvent onValueChanged { get; set; } = new SliderEvent();
    public float normalizedValue => maxValue == minValue ? 0 : (m_Value - minValue) / (maxValue - minValue);

    public float value
    {
        get => m_Value;
        set
        {
            value = Math.Max(minValue, Math.Min(maxValue, value));
            if (value == m_Value) return;
            m_Value = value;
            onValueChanged.Invoke(value);
        }
    }
}

public class Toggle : Selectable
{
    public class ToggleEvent : UnityEvent<bool> { }

    bool m_IsOn;

    public ToggleEvent onValueChanged = new ToggleEvent();

    public bool isOn
    {
        get => m_IsOn;
        set
        {
            if (value == m_IsOn) return;
            m_IsOn = value;
            onValueChanged.Invoke(value);
        }
    }
}

public class InputField : Selectable { }

public class Graphic : MonoBehaviour { }

public class MaskableGraphic : Graphic { }

public class Image : MaskableGraphic
{
    public Sprite sprite { get; set; }
}
