// Stand-in for the game's own assembly (Rhythm Animal Cafe): TitleScreen (menu buttons, language selector, opening video); just enough for the plugin to run outside the game.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Salt;
using UnityEngine;
using UnityEngine.Video;

#pragma warning disable CS0169, CS0414, CS0649 // private fields are set by the scene (serialized) and read by Harmony patches

namespace TitleScreen
{
    public class TitleScreenMenuButtonGroup : MonoBehaviour
    {
        public List<UIButton> menuButtons = new List<UIButton>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Awake() { }
    }

    public class TitleScreenLanguageSelector : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start() { }
    }

    public class TitleScreenOpeningVideo : MonoBehaviour
    {
        private VideoPlayer m_VideoPlayer;
        private bool m_SkipPV;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayVideo()
        {
            if (m_SkipPV) { OpenCalibrationPanel(); return; }
            m_VideoPlayer.enabled = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OpenCalibrationPanel()
        {
            if (m_VideoPlayer != null) m_VideoPlayer.enabled = false;
        }
    }
}
