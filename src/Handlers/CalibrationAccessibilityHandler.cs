/*
 * Turns the calibration panel's native state into spoken text for an accessibility layer.
 * Initialize collects the progress icons, hooks the sample and success events of each present
 * controller and the panel's close event, and installs a speech sink on the dialogue handler. Each
 * hook adds a removal action to a cleanup list, which Unbind runs. BeginRun, SamplingStarted,
 * ResultShown and Closed set a few flags and held strings, and these decide which events speak and
 * what PageContent and FinishDescription return. Speech goes through the owner only while the
 * native panel allows it, and only for the controller that matches useBeatMode.
 */
using System;
using System.Collections.Generic;
using Panels.Calibration;
using RhythmAnimalCafeAccess.Core;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using GameLobbyV2;
using MoreMountains.Tools;

namespace RhythmAnimalCafeAccess.Handlers
{
    // Native TMP labels remain identity; concrete controller sample/success events provide present state.
    // No public field or method on the panel is changed.
    public sealed class CalibrationAccessibilityHandler : MonoBehaviour
    {
        /// <summary>
        /// Images under the counter's iconsParent, gathered once in Initialize; ReadProgress counts
        /// the ones whose sprite is fillIcon.
        /// </summary>
        private readonly List<Image> _progressIcons = new List<Image>();
        /// <summary>
        /// Removal actions for each listener this handler adds; Unbind runs and clears them, so a
        /// second Unbind only resets state.
        /// </summary>
        private readonly List<Action> _cleanup = new List<Action>();
        private UiAccessibilityHandler _owner;
        private CalibrationPanel _panel;
        private NativePanelHandler _nativePanel;
        private CalibrationTimesCounter _counter;
        private CalibrationTipsText _tips;
        private TMP_Text _waiting, _cancelLabel;
        private DialogueAnnouncementHandler _dialogue;
        private ControlAnnouncementHandler _finish;
        /// <summary>
        /// _instruction holds the latest text from the dialogue sink; _finalSample holds the last
        /// successful sample until Succeeded speaks it.
        /// </summary>
        private string _instruction, _finalSample;
        /// <summary>
        /// _sampling gates sample, tips and success speech and the cancel-key lookup; _resultShown
        /// makes FinishDescription include the result text.
        /// </summary>
        private bool _sampling, _resultShown;

        internal bool CanSpeak => _nativePanel.CanSpeak;

        public bool Initialize(UiAccessibilityHandler owner, CalibrationPanel panel, NativePanelHandler nativePanel,
            CalibrationTimesCounter counter, CalibrationTipsText tips, TMP_Text waiting, TMP_Text cancelLabel,
            DialogueAnnouncementHandler dialogue)
        {
            _owner = owner; _panel = panel; _nativePanel = nativePanel; _counter = counter;
            _tips = tips; _waiting = waiting; _cancelLabel = cancelLabel; _dialogue = dialogue;
            // At each missing piece the gap is reported through UiText.Missing and false is
            // returned.
            if (counter.iconsParent == null || counter.fillIcon == null || tips.tipsText == null) { UiText.Missing(panel, "Native calibration progress or tips controls"); return false; }
            // Iterating a Transform yields only its direct children, and each child must carry an
            // Image.
            foreach (Transform child in counter.iconsParent)
            {
                Image icon = child.GetComponent<Image>();
                if (icon == null) { UiText.Missing(counter, "Native calibration progress Image"); return false; }
                _progressIcons.Add(icon);
            }
            if (_progressIcons.Count == 0) { UiText.Missing(counter, "Native generated progress icons"); return false; }
            // Both controllers are bound when present, so events from either mode arrive;
            // IsActiveController later filters them by useBeatMode.
            if (panel.calibrationController != null)
            {
                CalibrationController controller = panel.calibrationController;
                if (!BindController(controller, controller.onCalibrate, controller.onCalibrateSuccess)) return false;
            }
            if (panel.beatController != null)
            {
                BeatCalibrationController controller = panel.beatController;
                if (!BindController(controller, controller.onCalibrate, controller.onCalibrateSuccess)) return false;
            }
            // Only the controller for the current mode is required, e.g. useBeatMode true with a
            // null beatController fails even if calibrationController exists.
            if (panel.useBeatMode ? panel.beatController == null : panel.calibrationController == null) { UiText.Missing(panel, "Native active calibration controller"); return false; }
            if (nativePanel.Panel.onCloseStart == null) { UiText.Missing(panel, "onCloseStart"); return false; }
            nativePanel.Panel.onCloseStart.AddListener(Closed);
            // The null check skips removal if the native panel is already gone when cleanup runs.
            _cleanup.Add(delegate { if (nativePanel.Panel != null) nativePanel.Panel.onCloseStart.RemoveListener(Closed); });
            // Dialogue text is routed to InstructionShown until Unbind passes null back.
            dialogue.SetSpeechSink(InstructionShown);
            return true;
        }

        public void BindFinish(ControlAnnouncementHandler finish) => _finish = finish;

        public void BeginRun()
        {
            // Clears all run state so nothing from an earlier run is spoken or returned.
            _instruction = null; _finalSample = null; _sampling = false; _resultShown = false;
            DebugLogger.Info("[Calibration] Native run started; beatMode=" + _panel.useBeatMode);
        }

        public string PageContent()
        {
            // While the instruction canvas group is visible (alpha above zero), the stored
            // instruction is the page content; otherwise it is the tips and cancel keys during
            // sampling, or null.
            if (_panel.textScriptCanvasGroup.alpha > 0f) return _instruction;
            return _sampling ? SamplingDescription() : null;
        }

        public string FinishDescription(TMP_Text label) =>
            UiText.Join(_resultShown ? RenderedText.Read(_panel.result.resultText) : null, RenderedText.Read(label));

        public void SamplingStarted(UnityEngine.Component controller)
        {
            // Events from the controller of the inactive mode are ignored.
            if (!IsActiveController(controller)) return;
            // A new sampling phase discards any held sample and any earlier result.
            _sampling = true; _finalSample = null; _resultShown = false;
            DebugLogger.Info("[Calibration] Native sampling started; controller=" + controller.GetType().Name);
            if (CanSpeak) _owner.SpeakText(SamplingDescription());
        }

        /// <summary>
        /// Each tips change re-announces the tips and cancel keys, but only during sampling.
        /// </summary>
        public void TipsChanged() { if (_sampling && CanSpeak) _owner.SpeakText(SamplingDescription()); }

        public void ResultShown()
        {
            // Sampling ends here, so later sample or success events are not voiced.
            _resultShown = true; _sampling = false; _finalSample = null;
            DebugLogger.Info("[Calibration] Native result shown.");
            // _finish comes from BindFinish; without it the result is only reported as missing.
            if (_finish == null) UiText.Missing(_panel, "Native calibration finish observer");
            else _finish.OnNativeValueChanged();
        }

        public void Unbind()
        {
            // Closed runs first so the flags are reset even if no close event fired.
            Closed();
            foreach (Action cleanup in _cleanup) cleanup();
            _cleanup.Clear();
            if (_dialogue != null) _dialogue.SetSpeechSink(null);
        }

        /// <summary>
        /// Shared by both controller types; the component must implement ICalibrationController, or
        /// the cast below throws.
        /// </summary>
        private bool BindController(UnityEngine.Component component, UnityEngine.Events.UnityEvent<int> sampleEvent,
            UnityEngine.Events.UnityEvent<int> successEvent)
        {
            if (sampleEvent == null || successEvent == null) { UiText.Missing(component, "Native calibration sample/success events"); return false; }
            // The single persistent "OnCalibrate" target of the sample event is the floating sample text.
            CalibrationFloatingText source = null;
            // Scans persistent listeners, not ones added at runtime, for an OnCalibrate call on a
            // CalibrationFloatingText.
            for (int i = 0; i < sampleEvent.GetPersistentEventCount(); i++)
            {
                if (sampleEvent.GetPersistentMethodName(i) != "OnCalibrate") continue;
                if (!(sampleEvent.GetPersistentTarget(i) is CalibrationFloatingText target)) continue;
                // Two matching targets are treated as ambiguous and binding fails.
                if (source != null) { UiText.Missing(component, "Duplicate native floating sample target"); return false; }
                source = target;
            }
            if (source == null || source.text == null) { UiText.Missing(component, "CalibrationFloatingText"); return false; }
            ICalibrationController controller = (ICalibrationController)component;
            // The int argument is ignored; the closures capture component, controller and source,
            // so one method serves both controllers.
            UnityAction<int> sampled = delegate { SampleAccepted(component, controller, source); };
            UnityAction<int> succeeded = delegate { Succeeded(component, controller); };
            sampleEvent.AddListener(sampled);
            successEvent.AddListener(succeeded);
            _cleanup.Add(delegate { sampleEvent.RemoveListener(sampled); successEvent.RemoveListener(succeeded); });
            return true;
        }

        private void InstructionShown(string text)
        {
            _instruction = text;
            // Text that arrives while the instruction group is hidden is stored for PageContent
            // but not spoken.
            if (CanSpeak && _panel.textScriptCanvasGroup.alpha > 0f) _owner.SpeakText(text);
        }

        private bool IsActiveController(UnityEngine.Component controller) =>
            _panel.useBeatMode ? controller == _panel.beatController : controller == _panel.calibrationController;

        public string CancelDescription()
        {
            string label = RenderedText.Read(_cancelLabel);
            // Outside sampling only the label is returned; key names are added only while
            // sampling.
            if (!_sampling) return label;
            LobbyV2InputDeviceManager devices = MMSingleton<LobbyV2InputDeviceManager>.Current;
            if (devices == null) { UiText.Missing(_panel, "LobbyV2InputDeviceManager"); return label; }
            if (devices.CurrentDevice == LobbyV2InputDeviceManager.InputDevice.Controller) return label;
            if (_panel.cancelInputActionRef == null || _panel.cancelInputActionRef.action == null) { UiText.Missing(_panel, "cancelInputActionRef"); return label; }
            List<string> keys = new List<string>();
            foreach (InputControl control in _panel.cancelInputActionRef.action.controls)
            {
                // The Keyboard device keeps keyboard bindings, and any other non-Controller device
                // keeps gamepad bindings.
                bool desired = devices.CurrentDevice == LobbyV2InputDeviceManager.InputDevice.Keyboard
                    ? control.device is Keyboard : control.device is Gamepad;
                if (!desired) continue;
                // Keyboard controls use displayName and gamepad controls use shortDisplayName;
                // duplicates are dropped, so two bindings both named Escape yield one entry.
                string name = control.device is Keyboard ? control.displayName : control.shortDisplayName;
                if (string.IsNullOrWhiteSpace(name)) UiText.Missing(_panel, "Native cancel control name: " + control.path);
                else if (!keys.Contains(name)) keys.Add(name);
            }
            if (keys.Count == 0) UiText.Missing(_panel, "Native cancel controls for " + devices.CurrentDevice);
            // Keys are joined with ", " before localization, e.g. Escape and Backspace become
            // "Escape, Backspace", which is then joined with the label.
            return UiText.Join(Loc.Get(string.Join(", ", keys)), label);
        }

        private string SamplingDescription()
        {
            // Tips plus the cancel keys a blind player cannot infer from the visual bottom prompt.
            return UiText.Join(ReadTips(), CancelDescription());
        }

        private string ReadTips()
        {
            // A missing tips component yields an empty string rather than null.
            if (_tips == null || _tips.tipsText == null) { UiText.Missing(_panel, "CalibrationTipsText"); return string.Empty; }
            return RenderedText.Read(_tips.tipsText);
        }

        private string ReadProgress()
        {
            // With 5 icons, 3 of them showing fillIcon, the format arguments are 3 and 5.
            int filled = 0;
            foreach (Image image in _progressIcons)
            {
                // A destroyed icon stops the count and yields an empty string.
                if (image == null) { UiText.Missing(_counter, "Destroyed native progress icon"); return string.Empty; }
                if (image.sprite == _counter.fillIcon) filled++;
            }
            return Loc.Get(string.Format(Loc.Get(ImageDescription.CalibrationProgress), filled, _progressIcons.Count));
        }

        private void SampleAccepted(UnityEngine.Component component, ICalibrationController controller, CalibrationFloatingText floating)
        {
            // IsCalibrating excludes samples that arrive while the controller itself is not
            // calibrating.
            if (!_sampling || !CanSpeak || !IsActiveController(component) || !controller.IsCalibrating) return;
            if (floating == null || floating.text == null) { UiText.Missing(_panel, "Native floating sample text"); return; }
            string sample = UiText.Join(RenderedText.Read(floating.text), ReadProgress());
            // The final successful sample is held and announced together with the waiting text on success.
            if (controller.LastCalibrationSuccessful) _finalSample = sample;
            else _owner.SpeakText(sample);
        }

        private void Succeeded(UnityEngine.Component component, ICalibrationController controller)
        {
            // Speaks only when the controller reports its last sample as successful, and clears
            // the held sample afterwards so it is not repeated.
            if (!_sampling || !CanSpeak || !IsActiveController(component) || !controller.LastCalibrationSuccessful) return;
            if (_waiting == null) { UiText.Missing(_panel, "Native waiting text"); return; }
            _owner.SpeakText(UiText.Join(_finalSample, RenderedText.Read(_waiting)));
            _finalSample = null;
        }

        /// <summary>
        /// Resets run state on close; the listeners stay bound until Unbind.
        /// </summary>
        private void Closed() { _sampling = false; _finalSample = null; _instruction = null; _resultShown = false; }
        /// <summary>
        /// Unbind removes the listeners, and then the owner is told to release this handler.
        /// </summary>
        private void OnDestroy() { Unbind(); if (_owner != null) _owner.Release(this); }
    }
}
