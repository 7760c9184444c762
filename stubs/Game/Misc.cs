// Stand-in for the game's own assembly (Rhythm Animal Cafe): Salt (UI input handler, resume countdown, UI button and slider), Dialogue and PauseMenu; just enough for the plugin to run outside the game.
using System.Runtime.CompilerServices;
using Febucci.UI.Core;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

#pragma warning disable CS0169, CS0414, CS0649 // private fields are set by the scene (serialized) and read by Harmony patches

namespace Salt
{
    public class UI_MainHandler : MonoBehaviour
    {
        private InputActionReference m_Submit;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Init() { }
    }

    public class UI_CountTime : MonoBehaviour
    {
        private TextMeshProUGUI m_Text;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowText(string text) => m_Text.text = text;
    }

    public class UIButton : Button { }

    public class UISlider : Slider { }
}

namespace Dialogue
{
    public class DialogueBubbleLineView : MonoBehaviour
    {
        public TypewriterCore typewriter;
        public TMP_Text characterNameText;
        public GameObject characterNameContainer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RunLine(string text)
        {
            if (typewriter != null) typewriter.ShowText(text);
        }
    }
}

namespace PauseMenu
{
    public class PauseMenu : MonoBehaviour
    {
        public TMP_Text levelNameText;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Awake() { }
    }
}
