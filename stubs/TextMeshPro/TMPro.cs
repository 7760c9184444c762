// Stand-in for TextMeshPro (TMP_Text, TextMeshProUGUI, TMP_Dropdown, TMP_InputField): text holders whose text setter and dropdown item creation the plugin patches.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro;

public class TMP_Text : MaskableGraphic
{
    public string text { get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    // The text without its rich-text tags.
    public string GetParsedText() => Regex.Replace(text ?? "", "<[^>]*>", "");
}

public class TextMeshProUGUI : TMP_Text { }

public class TMP_Dropdown : Selectable
{
    public class DropdownEvent : UnityEvent<int> { }

    public class DropdownItem : MonoBehaviour
    {
        public TMP_Text text { get; set; }
        public Toggle toggle { get; set; }
    }

    public class OptionData
    {
        public string text { get; set; }
    }

    int m_Value;

    public TMP_Text captionText { get; set; }
    public List<OptionData> options { get; set; } = new List<OptionData>();
    public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

    public int value
    {
        get => m_Value;
        set
        {
            if (value == m_Value) return;
            m_Value = value;
            // The caption shows the chosen option before the change is raised.
            if (value < options.Count) captionText.text = options[value].text;
            onValueChanged.Invoke(value);
        }
    }

    // Builds one row of the open list: "Item: label" (DropdownItem, Toggle) with a child "Item Label" (the text).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public DropdownItem AddItem(string label, bool selected)
    {
        var row = new GameObject("Item: " + label);
        row.transform.SetParent(transform, false);
        var item = row.AddComponent<DropdownItem>();
        item.toggle = row.AddComponent<Toggle>();
        item.toggle.isOn = selected;
        var labelObject = new GameObject("Item Label");
        labelObject.transform.SetParent(row.transform, false);
        item.text = labelObject.AddComponent<TextMeshProUGUI>();
        item.text.text = label;
        return item;
    }
}

public class TMP_InputField : Selectable
{
    public class OnChangeEvent : UnityEvent<string> { }

    string m_Text = "";

    public Graphic placeholder { get; set; }
    public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

    public string text
    {
        get => m_Text;
        set
        {
            if (value == m_Text) return;
            m_Text = value;
            onValueChanged.Invoke(value);
        }
    }
}
