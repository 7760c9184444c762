// Stand-in for the game's own assembly (Rhythm Animal Cafe): Panels and Panels.Settings (settings, popup, feedback, default frame, exit promotion); just enough for the plugin to run outside the game.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Panels.Settings;
using Salt;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS0169, CS0414, CS0649 // private fields are set by the scene (serialized) and read by the plugin through Harmony

namespace Panels
{
    public class SettingsPanel : MonoBehaviour
    {
        public List<SettingItemUI> settingItemUIs = new List<SettingItemUI>();
        public List<Button> buttons = new List<Button>();
        private TextMeshProUGUI sliderValueText;
        private TextMeshProUGUI adjustStepSizeTips;
        private Slider offsetSlider;
        private UISlider musicVolumeSlider;
        private UISlider soundVolumeSlider;

        // The offset slider writes its value into the offset text.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start() => offsetSlider.onValueChanged.AddListener(value => sliderValueText.text = value + "ms");
    }

    public class LobbyPopup : MonoBehaviour
    {
        public TMP_Text contentTextComponent;
        public Button confirmButton, cancelButton;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Awake() { }
    }

    public class GameFeedbackPanel : MonoBehaviour
    {
        public GameObject resultPanel;
        public TMP_Text resultTitle, resultText;
        public TMP_InputField contentField, emailField;
        public Button button;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetResultDisplay(string title, string message)
        {
            resultPanel.SetActive(true);
            resultTitle.text = title;
            resultText.text = message;
        }
    }

    public class LobbyDefaultPanel : MonoBehaviour
    {
        public TMP_Text titleTextComponent;
        public Button closeButton;
    }

    public class ExitGamePromotionPanel : MonoBehaviour { }
}

namespace Panels.Settings
{
    public class SettingItemUI : MonoBehaviour
    {
        public Selectable selectableComponent;
        public TMP_Text labelTextComponent;
    }
}
