// Stand-in for the game's own assembly (Rhythm Animal Cafe): tutorial types (TutorialManager, demonstration mode, LobbyTutorialSystem); just enough for the plugin to run outside the game.
using System.Runtime.CompilerServices;
using Febucci.UI.Core;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;

#pragma warning disable CS0169, CS0414, CS0649 // private fields are set by the scene (serialized) and read by Harmony patches

// The message handlers take the message system's payload (string[] for dialogs, JSONObject for turns).
public static class TutorialManager
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LoadTutorial() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void UnloadTutorial() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void OnShowTutorialDialog(object message) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void OnShowTutorialCountTime(object message) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void OnTurnComplete(object message) { }
}

public enum TutorialState { None, DemonstrationMode }

public class TutorialMono : MonoBehaviour
{
    public bool autoPlay;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Play() { }
}

public class TutorialMonoHandler : MonoBehaviour
{
    public static TutorialMonoHandler instance;
    public bool active;
    public TutorialState playState;

    private void Awake() => instance = this;
}

namespace LobbyTutorialSystem
{
    public class TutorialDialogueLineView : MonoBehaviour
    {
        public TypewriterCore typewriter;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RunLine(string text)
        {
            if (typewriter != null) typewriter.ShowText(text);
        }
    }

    public class TutorialCountdownText : MonoBehaviour
    {
        private TextMeshProUGUI _text;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Awake()
        {
            if (_text == null) _text = GetComponent<TextMeshProUGUI>();
        }
    }

    public class TutorialTipsText : MonoBehaviour
    {
        public string demoModeText;
        private TextMeshProUGUI _text;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowTimesLeftText(string text) => _text.text = text;
    }

    public class TutorialSystem : MMSingleton<TutorialSystem>
    {
        public TutorialTipsText tipsText;
    }

    public class SkipTutorial : MonoBehaviour
    {
        public bool isShow;
        private TextMeshProUGUI m_SkipText;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show() => isShow = true;
    }
}
