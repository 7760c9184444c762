// Stand-in for the game's own assembly (Rhythm Animal Cafe): Panels.Calibration (calibration panel, scroll and beat controllers, result, tips, progress, floating sample text); just enough for the plugin to run outside the game.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GameLobbyV2;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Panels.Calibration
{
    public interface ICalibrationController
    {
        bool IsCalibrating { get; }
        bool LastCalibrationSuccessful { get; }
    }

    public class CalibrationPanel : MonoBehaviour
    {
        public LobbyDefaultPanel defaultPanel;
        public CalibrationResult result;
        public LobbyTextScriptPlayer textScriptPlayer;
        public CanvasGroup textScriptCanvasGroup;
        public CanvasGroup waitingCanvasGroup;
        public Button skipButton, continueButton, cancelButton, finishButton;
        public CalibrationController calibrationController;
        public BeatCalibrationController beatController;
        public bool useBeatMode;
        public InputActionReference cancelInputActionRef;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartCalibration() { }
    }

    // Each sample invokes onCalibrate; the last one first marks the run successful, then invokes onCalibrateSuccess.
    public abstract class CalibrationSampler : MonoBehaviour, ICalibrationController
    {
        public UnityEvent<int> onCalibrate = new UnityEvent<int>();
        public UnityEvent<int> onCalibrateSuccess = new UnityEvent<int>();
        public bool IsCalibrating { get; set; }
        public bool LastCalibrationSuccessful { get; set; }

        protected Task BeginCalibration()
        {
            IsCalibrating = true;
            LastCalibrationSuccessful = false;
            return Task.CompletedTask;
        }

        public void Sample(int offset, bool last)
        {
            if (last) LastCalibrationSuccessful = true;
            onCalibrate.Invoke(offset);
            if (!last) return;
            IsCalibrating = false;
            onCalibrateSuccess.Invoke(offset);
        }
    }

    public class CalibrationController : CalibrationSampler
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task CalibrateAsync() => BeginCalibration();
    }

    public class BeatCalibrationController : CalibrationSampler
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task CalibrateAsync() => BeginCalibration();
    }

    public class CalibrationResult : MonoBehaviour
    {
        public TMP_Text resultText;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show() => gameObject.SetActive(true);
    }

    public class CalibrationTipsText : MonoBehaviour
    {
        public TMP_Text tipsText;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandledDeviceChanged() { }
    }

    public class CalibrationTimesCounter : MonoBehaviour
    {
        public Transform iconsParent;
        public Sprite fillIcon;

        // A persistent-call target of the controllers' onCalibrate: each sample fills the next dot.
        public void FillNextIcon()
        {
            foreach (Transform child in iconsParent)
            {
                var icon = child.GetComponent<Image>();
                if (icon.sprite == fillIcon) continue;
                icon.sprite = fillIcon;
                return;
            }
        }
    }

    public class CalibrationFloatingText : MonoBehaviour
    {
        public TMP_Text text;

        // A persistent-call target of the controllers' onCalibrate.
        public void OnCalibrate(int offset) => text.text = offset + "ms";
    }
}
