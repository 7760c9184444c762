/*
 * Adds screen-reader output to the game's own UI. It attaches handler components to native panels,
 * controls, dialogue typewriters, tutorial texts, cafe tabs and result screens, and routes
 * everything they describe through one speech path. Observe methods find the native parts, then
 * attach or reuse one NativePanelHandler per panel and one ControlAnnouncementHandler per control,
 * and record each handler in a per-kind set or a per-scene dictionary. Handlers speak through
 * SpeakControl, SpeakPanel and SpeakText, which share the last spoken control and description to
 * drop repeats. Release methods forget single handlers, SceneUnloaded drops per-scene caches, and
 * Dispose clears IsActive before unbinding and destroying every tracked handler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Credits;
using Febucci.UI.Core;
using GameLobbyV2;
using HarmonyLib;
using MoreMountains.Tools;
using Panda;
using Panels;
using Panels.Calibration;
using Panels.Settings;
using RhythmAnimalCafeAccess.Core;
using Salt;
using Settlement;
using TitleScreen;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace RhythmAnimalCafeAccess.Handlers
{
	/// <summary>
	/// Central registry and speech router for the accessibility handlers. It owns the collections
	/// that Dispose walks and the dedupe and tutorial state that the speech methods share.
	/// </summary>
	public sealed class UiAccessibilityHandler : IDisposable
	{
		/// <summary>
		/// Starts true and is set false only by Dispose. Tutorial and countdown speech checks it so
		/// nothing is spoken during teardown.
		/// </summary>
		internal bool IsActive { get; private set; } = true;
		private readonly HashSet<CalibrationAccessibilityHandler> _calibrations = new HashSet<CalibrationAccessibilityHandler>();
		private readonly HashSet<LevelSelectionHandler> _chapters = new HashSet<LevelSelectionHandler>();
		private readonly HashSet<CreditsAccessibilityHandler> _credits = new HashSet<CreditsAccessibilityHandler>();
		private readonly HashSet<ControlAnnouncementHandler> _controls = new HashSet<ControlAnnouncementHandler>();
		private readonly HashSet<TitleCompletionHandler> _titles = new HashSet<TitleCompletionHandler>();
		private readonly HashSet<CafeAccessibilityHandler> _cafes = new HashSet<CafeAccessibilityHandler>();
		private readonly HashSet<NativePanelHandler> _panels = new HashSet<NativePanelHandler>();
		/// <summary>
		/// Cover notice texts, keyed by scene handle. An entry is stored only after all three
		/// localized keys resolve, so a failed lookup is retried on the next CoverReady.
		/// </summary>
		private readonly Dictionary<int, TMP_Text[]> _coverTexts = new Dictionary<int, TMP_Text[]>();
		/// <summary>
		/// Language selection title per scene handle. Filled lazily by LanguageTitle.
		/// </summary>
		private readonly Dictionary<int, TMP_Text> _languageTitles = new Dictionary<int, TMP_Text>();
		/// <summary>
		/// At most one title menu announcer per scene handle. ObserveTitleMenu adds it, and
		/// Release(TitleMenuAnnouncementHandler), SceneUnloaded and Dispose remove it.
		/// </summary>
		private readonly Dictionary<int, TitleMenuAnnouncementHandler> _menus = new Dictionary<int, TitleMenuAnnouncementHandler>();
		private readonly HashSet<DialogueAnnouncementHandler> _dialogueTexts = new HashSet<DialogueAnnouncementHandler>();
		private readonly HashSet<OpeningVideoAccessibilityHandler> _openingVideos = new HashSet<OpeningVideoAccessibilityHandler>();
		/// <summary>
		/// Keyed by the watched TMP_Text rather than by the handler, so NativeTextWritten can go
		/// straight from a written text to its handler.
		/// </summary>
		private readonly Dictionary<TMP_Text, NativeTextWriteHandler> _nativeWrites = new Dictionary<TMP_Text, NativeTextWriteHandler>();
		private readonly HashSet<OpeningTitleHandler> _openings = new HashSet<OpeningTitleHandler>();
		private readonly HashSet<SettlementAccessibilityHandler> _results = new HashSet<SettlementAccessibilityHandler>();
		/// <summary>
		/// One tab handler per lobby scene handle, filled by ObserveTabs and read by NativeTabs.
		/// </summary>
		private readonly Dictionary<int, LobbyTabsAccessibilityHandler> _tabs = new Dictionary<int, LobbyTabsAccessibilityHandler>();
		/// <summary>
		/// The last control and description passed to SpeakControl or SpeakPanel. They suppress an
		/// identical repeat and are cleared by FocusLost and Release.
		/// </summary>
		private ControlAnnouncementHandler? _lastControl;
		private string? _lastDescription;
		/// <summary>
		/// Set by ObserveSubmitAction and read by KeyboardSubmitKeys.
		/// </summary>
		private InputActionReference? _submitAction;
		/// <summary>
		/// Tutorial gating flags. TutorialLoaded and TutorialUnloaded reset all three, and only
		/// TutorialRemainingTextShown acts on the latter two together.
		/// </summary>
		private bool _tutorialActive;
		private bool _tutorialCountdownPending;
		private bool _tutorialPlayerStatusExpected;

		/// <summary>
		/// Reuses an observer already on the panel and builds one only when none exists. BeginRun
		/// is skipped when the build fails and returns null.
		/// </summary>
		public void CalibrationStarting(CalibrationPanel calibration)
		{
			CalibrationAccessibilityHandler? observer = calibration.GetComponent<CalibrationAccessibilityHandler>();
			if (observer == null)
				observer = ObserveCalibration(calibration);
			if (observer != null)
				observer.BeginRun();
		}

		/// <summary>
		/// Finds the observer through GetComponentInParent, so sampling, result and tips events do
		/// nothing until ObserveCalibration has attached an observer on an ancestor.
		/// </summary>
		public void CalibrationSamplingStarted(Component controller)
		{
			CalibrationAccessibilityHandler? observer = controller.GetComponentInParent<CalibrationAccessibilityHandler>();
			if (observer != null)
				observer.SamplingStarted(controller);
		}

		public void CalibrationResultShown(CalibrationResult result)
		{
			CalibrationAccessibilityHandler? observer = result.GetComponentInParent<CalibrationAccessibilityHandler>();
			if (observer != null)
				observer.ResultShown();
		}

		public void CalibrationTipsChanged(CalibrationTipsText tips)
		{
			CalibrationAccessibilityHandler? observer = tips.GetComponentInParent<CalibrationAccessibilityHandler>();
			if (observer != null)
				observer.TipsChanged();
		}

		public void Release(CalibrationAccessibilityHandler observer) => _calibrations.Remove(observer);

		/// <summary>
		/// Checks every native reference the calibration flow needs before adding any component. On
		/// any gap it reports through UiText.Missing and returns null without attaching anything.
		/// </summary>
		private CalibrationAccessibilityHandler? ObserveCalibration(CalibrationPanel calibration)
		{
			LobbyPanel? panel = calibration.GetComponent<LobbyPanel>();
			if (panel == null || calibration.defaultPanel == null || calibration.result == null ||
				calibration.result.resultText == null ||
				calibration.textScriptPlayer == null || calibration.textScriptPlayer.typewriter == null ||
				calibration.textScriptCanvasGroup == null || calibration.waitingCanvasGroup == null)
			{
				UiText.Missing(calibration, "Native calibration panel/script/result controls");
				return null;
			}
			// commands and labelKeys are index-aligned: key i names the localized label inside
			// button i. Index 2 is therefore the cancel button, which is why labels[2] is passed
			// to Initialize.
			Button[] commands = { calibration.skipButton, calibration.continueButton,
				calibration.cancelButton, calibration.finishButton };
			string[] labelKeys = { "Id_RecentlyStarted", "Id_AndThen", "Id_CalibrationCancel", "Id_Complete" };
			List<TMP_Text> labels = new List<TMP_Text>();
			for (int i = 0; i < commands.Length; i++)
			{
				Button? command = commands[i];
				if (command == null)
				{
					UiText.Missing(calibration, "Native calibration button");
					return null;
				}
				TMP_Text? label = UiText.FindLocalized(command, labelKeys[i]);
				if (label == null) return null;
				labels.Add(label);
			}
			CalibrationTimesCounter[] counters =
				calibration.GetComponentsInChildren<CalibrationTimesCounter>(true);
			CalibrationTipsText[] tips = calibration.GetComponentsInChildren<CalibrationTipsText>(true);
			// Counts include inactive children. Anything other than exactly one counter and
			// exactly one tips text aborts the build.
			if (counters.Length != 1 || tips.Length != 1)
			{
				UiText.Missing(calibration,
					"Native calibration counter/tips count=" + counters.Length + "/" + tips.Length);
				return null;
			}
			TMP_Text? waiting = UiText.FindLocalized(calibration.waitingCanvasGroup, "Id_Waiting");
			if (waiting == null) return null;
			// Runs before the lookup below because ObserveTypewriter is what adds the
			// DialogueAnnouncementHandler to the typewriter, unless one is already there.
			ObserveTextScript(calibration.textScriptPlayer);
			DialogueAnnouncementHandler? dialogueReader =
				calibration.textScriptPlayer.typewriter.GetComponent<DialogueAnnouncementHandler>();
			if (dialogueReader == null) { UiText.Missing(calibration, "DialogueAnnouncementHandler"); return null; }

			CalibrationAccessibilityHandler observer = calibration.gameObject.AddComponent<CalibrationAccessibilityHandler>();
			// RegisterPanel hands back an existing panel handler if one exists. The title and
			// PageContent callbacks are only used when a new handler is created.
			NativePanelHandler native = RegisterPanel(panel,
				() => Loc.GetGameKey("Id_CalibrationPanel"), observer.PageContent);
			if (!observer.Initialize(this, calibration, native, counters[0], tips[0], waiting, labels[2],
				dialogueReader))
			{
				// When Initialize fails, the observer and the panel handler created above are
				// unbound and destroyed, so no half-built observer stays on the panel.
				observer.Unbind();
				UnityEngine.Object.Destroy(observer);
				UnityEngine.Object.Destroy(native);
				return null;
			}
			_calibrations.Add(observer);
			for (int i = 0; i < commands.Length; i++)
			{
				Button control = commands[i];
				TMP_Text label = labels[i];
				// These locals are declared inside the loop, so each lambda captures the flags and
				// label of its own button.
				bool isFinish = control == calibration.finishButton;
				bool isCancel = control == calibration.cancelButton;
				// The finish and cancel buttons get descriptions built by the observer. The other
				// buttons read their rendered label. Every button is silent unless the panel can
				// speak and the button is active and interactable.
				ControlAnnouncementHandler handler = Attach(control,
					() => isFinish ? observer.FinishDescription(label) :
						isCancel ? observer.CancelDescription() : RenderedText.Read(label),
					null, null, () => native.CanSpeak && control.IsActive() && control.IsInteractable(), native);
				if (isFinish) observer.BindFinish(handler);
			}
			ObserveClose(calibration.defaultPanel, native);
			DebugLogger.Info("[Calibration] Native controls observed; instance=" +
				calibration.GetInstanceID());
			return observer;
		}

		/// <summary>
		/// Unbinds and destroys each live calibration observer. The loop walks a copy so the set
		/// can change while it runs, and the set is cleared afterwards.
		/// </summary>
		private void DisposeCalibrationObservers()
		{
			foreach (CalibrationAccessibilityHandler handler in
				new List<CalibrationAccessibilityHandler>(_calibrations))
			{
				if (handler != null)
				{
					handler.Unbind();
					UnityEngine.Object.Destroy(handler);
				}
			}
			_calibrations.Clear();
		}

		/// <summary>
		/// Idempotent: it returns the chapter handler already on the UI. A new one needs a settings
		/// panel, a difficulty selector and exactly one top bar title.
		/// </summary>
		public LevelSelectionHandler? ObserveLevelSelection(LobbyLevelSelectionUI ui)
		{
			LevelSelectionHandler? existing = ui.GetComponent<LevelSelectionHandler>();
			if (existing != null) return existing;
			LobbyPanel? panel = ui.GetComponent<LobbyPanel>();
			if (panel == null || ui.levelSettingsPanelRoot == null)
			{
				UiText.Missing(ui, "Chapter panel/detail root"); return null;
			}
			LobbyLevelSettingsPanel? settings = ui.levelSettingsPanelRoot.GetComponent<LobbyLevelSettingsPanel>();
			LobbyLevelDifficultySelector? selector =
				ui.levelSettingsPanelRoot.GetComponentInChildren<LobbyLevelDifficultySelector>(true);
			List<LobbyTopBarTitle> titles = new();
			// Searches every root object of the scene, inactive ones included, and the count must
			// be exactly one.
			foreach (GameObject root in ui.gameObject.scene.GetRootGameObjects())
				titles.AddRange(root.GetComponentsInChildren<LobbyTopBarTitle>(true));
			if (settings == null || selector == null || titles.Count != 1)
			{
				UiText.Missing(ui, "Chapter settings/difficulty/top title count=" + titles.Count);
				return null;
			}
			CheckableButtonGroup? group = selector.GetComponent<CheckableButtonGroup>();
			if (group == null || settings.startLevelButton == null)
			{ UiText.Missing(ui, "Chapter difficulty group/start button"); return null; }
			LevelSelectionHandler chapter = ui.gameObject.AddComponent<LevelSelectionHandler>();
			NativePanelHandler native = RegisterPanel(panel, chapter.Title, chapter.Introduction);
			chapter.Initialize(this, ui, native, titles[0], settings, selector);
			_chapters.Add(chapter);
			// The start button is attached only when its label is found. Its value text comes from
			// chapter.Details.
			TMP_Text? startLabel = UiText.ButtonLabel(settings.startLevelButton);
			if (startLabel != null)
				Attach(settings.startLevelButton, () => UiText.Read(startLabel), chapter.Details, null,
					() => chapter.CanSpeak && settings.IsVisible, native);
			// A null entry in the difficulty group is reported and skipped. A button without a
			// label is skipped silently. Each difficulty is spoken as its label plus a checked or
			// unchecked state, with DifficultyTitle as its section.
			foreach (CheckableButton check in group.Buttons)
			{
				if (check == null) { UiText.Missing(group, "Buttons"); continue; }
				Button? control = check.GetComponent<Button>();
				TMP_Text? label = UiText.ButtonLabel(control);
				if (control == null || label == null) continue;
				Attach(control, () => UiText.Read(label),
					() => Loc.Get(check.IsChecked ? ImageDescription.Checked : ImageDescription.Unchecked),
					chapter.DifficultyHint,
					() => chapter.CanSpeak && settings.IsVisible, native, chapter.DifficultyTitle);
			}
			return chapter;
		}

		/// <summary>
		/// Does nothing for level buttons outside an observed chapter. The chapter decides whether
		/// the button may speak and what its state text is.
		/// </summary>
		public void ObserveLevelButton(LobbyLevelButton button)
		{
			LevelSelectionHandler? chapter = button.GetComponentInParent<LevelSelectionHandler>();
			if (chapter == null) return;
			if (button.Button == null || button.text == null) { UiText.Missing(button, "Level button/text"); return; }
			NativePanelHandler? native = chapter.GetComponent<NativePanelHandler>();
			if (native == null) { UiText.Missing(chapter, "NativePanelHandler"); return; }
			Attach(button.Button, () => UiText.Read(button.text), () => chapter.LevelState(button),
				null, () => chapter.CanSpeak, native);
		}

		public void Release(LevelSelectionHandler observer) => _chapters.Remove(observer);

		/// <summary>
		/// Returns early when the panel already has a NativePanelHandler, so later calls for the
		/// same credits panel change nothing.
		/// </summary>
		public void ObserveCredits(CreditsContainer container, TMP_Text pageTitle)
		{
			LobbyPanel? panel = container.GetComponentInParent<LobbyPanel>();
			if (panel == null) { UiText.Missing(container, "LobbyPanel"); return; }
			if (panel.GetComponent<NativePanelHandler>() != null) return;
			if (pageTitle == null) { UiText.Missing(container, "TMP_Text"); return; }
			Transform? topBar = panel.transform.Find("Top Bar");
			if (topBar == null) { UiText.Missing(panel, "Top Bar"); return; }
			TMP_Text? menuLabel = UiText.FindLocalized(topBar, "Id_Acknowledgments");
			if (menuLabel == null) return;
			if (panel.focalObject == null) { UiText.Missing(panel, "focalObject"); return; }
			Button? close = panel.focalObject.GetComponent<Button>();
			if (close == null) { UiText.Missing(panel, "Button"); return; }
			CreditsAccessibilityHandler handler = container.gameObject.AddComponent<CreditsAccessibilityHandler>();
			// A handler that fails Initialize is destroyed before any panel is registered, leaving
			// the panel unobserved.
			if (!handler.Initialize(container, menuLabel)) { UnityEngine.Object.Destroy(handler); return; }
			NativePanelHandler native = RegisterPanel(panel, () => RenderedText.Read(pageTitle),
				handler.Content, () => Loc.Get(ModMessage.CreditsReadingHint));
			handler.Bind(this, native);
			_credits.Add(handler);
			Attach(close, () => Loc.Get(ImageDescription.Close), null, null, () => native.CanSpeak, native);
		}

		public void Release(CreditsAccessibilityHandler observer) => _credits.Remove(observer);

		private void DisposeCreditsObservers()
		{
			foreach (CreditsAccessibilityHandler handler in new List<CreditsAccessibilityHandler>(_credits))
			{
				if (handler != null)
				{
					handler.Unbind();
					UnityEngine.Object.Destroy(handler);
				}
			}
			_credits.Clear();
		}

		/// <summary>
		/// Delegates to UiText.Initialize.
		/// </summary>
		public void Initialize() => UiText.Initialize();

		/// <summary>
		/// Reuses or adds the completion handler and initializes it only once. A title menu must
		/// already be observed in the same scene, or the menu binding is reported as missing.
		/// </summary>
		public void ObserveTitleCompletion(TitleScreenManager manager)
		{
			TitleCompletionHandler? handler = manager.GetComponent<TitleCompletionHandler>();
			if (handler == null) handler = manager.gameObject.AddComponent<TitleCompletionHandler>();
			if (!handler.IsInitialized) handler.Initialize(manager, this);
			_titles.Add(handler);
			if (_menus.TryGetValue(manager.gameObject.scene.handle, out TitleMenuAnnouncementHandler? menu))
				menu.BindManager(manager);
			else UiText.Missing(manager, "TitleScreenMenuButtonGroup");
		}

		/// <summary>
		/// Adds and registers the announcer only on first call, then attaches each menu button.
		/// Buttons that already have an initialized handler keep their first setup, because Attach
		/// does not reinitialize.
		/// </summary>
		public void ObserveTitleMenu(TitleScreenMenuButtonGroup menu)
		{
			TitleMenuAnnouncementHandler? announcer = menu.GetComponent<TitleMenuAnnouncementHandler>();
			if (announcer == null)
			{
				announcer = menu.gameObject.AddComponent<TitleMenuAnnouncementHandler>();
				announcer.Initialize(menu, this);
				_menus.Add(menu.gameObject.scene.handle, announcer);
			}
			foreach (UIButton? button in menu.menuButtons)
			{
				if (button == null) { UiText.Missing(menu, "menuButtons"); continue; }
				LobbyPanel? panel = null;
				// Looks through the button's persistent onClick entries for a method named Open
				// targeting a LobbyPanel. If several match, the last one wins.
				for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
				{
					if (button.onClick.GetPersistentMethodName(i) == "Open" &&
						button.onClick.GetPersistentTarget(i) is LobbyPanel candidate) panel = candidate;
				}
				if (panel != null)
				{
					CreditsContainer? container = panel.GetComponentInChildren<CreditsContainer>(true);
					// A credits panel opened by this button is observed here, using the button
					// label as the page title.
					if (container != null) ObserveCredits(container, UiText.ButtonLabel(button));
				}
				// Buttons that open a panel containing a language selector are announced with the
				// cached language title instead of their own label.
				TMP_Text? label = panel != null && panel.GetComponentInChildren<TitleScreenLanguageSelector>(true) != null
					? LanguageTitle(panel) : UiText.ButtonLabel(button);
				if (label != null)
					Attach(button, () => UiText.Read(label), null, null,
						() => LobbyPanel.CurrentPanel == null && button.IsActive() && button.IsInteractable(),
						null, null, announcer);
			}
		}

		/// <summary>
		/// Exit promotion panels are observed for every root even when no lobby manager exists.
		/// Cafe and tab setup need exactly one LobbyV2Manager in the scene.
		/// </summary>
		public void ObserveLobbyScene(Scene scene)
		{
			List<LobbyV2Manager> managers = new List<LobbyV2Manager>();
			foreach (GameObject root in scene.GetRootGameObjects())
			{
				managers.AddRange(root.GetComponentsInChildren<LobbyV2Manager>(true));
				foreach (ExitGamePromotionPanel promotion in root.GetComponentsInChildren<ExitGamePromotionPanel>(true))
					ObserveExitPromotion(promotion);
			}
			if (managers.Count == 0) return;
			if (managers.Count != 1)
			{
				UiText.Missing(managers[0], "LobbyV2Manager count=" + managers.Count);
				return;
			}
			LobbyV2Manager manager = managers[0];
			CafeAccessibilityHandler? handler = manager.GetComponent<CafeAccessibilityHandler>();
			// An existing cafe handler means the scene was already set up, so tabs are not
			// observed again either.
			if (handler != null) return;
			handler = manager.gameObject.AddComponent<CafeAccessibilityHandler>();
			_cafes.Add(handler);
			// Tabs are registered in _tabs before handler.Initialize runs.
			ObserveTabs(managers[0]);
			handler.Initialize(manager, this);
		}

		public void ObserveLanguageSelector(TitleScreenLanguageSelector selector)
		{
			LobbyPanel? panel = selector.GetComponentInParent<LobbyPanel>();
			CheckableButtonGroup? group = selector.GetComponent<CheckableButtonGroup>();
			if (panel == null || group == null) { UiText.Missing(selector, "LobbyPanel/CheckableButtonGroup"); return; }
			// The panel title is read through LanguageTitle each time, so it follows the per-scene
			// cache.
			NativePanelHandler native = RegisterPanel(panel, () => UiText.Read(LanguageTitle(panel)), null);
			foreach (CheckableButton check in group.Buttons)
			{
				if (check == null) { UiText.Missing(selector, "Buttons"); continue; }
				Button? button = check.GetComponent<Button>();
				TMP_Text? label = UiText.ButtonLabel(button);
				if (label == null) continue;
				ControlAnnouncementHandler handler = Attach(button, () => UiText.Read(label),
					() => Loc.Get(check.IsChecked ? ImageDescription.Checked : ImageDescription.Unchecked),
					null, () => native.CanSpeak, native);
				// Speaks the button again when the group selects it, as long as it may speak. The
				// speech goes through SpeakControl, so an unchanged description is not repeated.
				UnityAction<CheckableButton?> listener = selected =>
				{
					if (selected == check && handler.CanSpeak) SpeakControl(handler, handler.Describe(false));
				};
				group.onSelectionChanged.AddListener(listener);
				// Removes the listener when the handler cleans up, guarded by Unity's null check
				// in case the group is already destroyed.
				handler.AddCleanup(() => { if (group != null) group.onSelectionChanged.RemoveListener(listener); });
			}
		}

		/// <summary>
		/// Builds announcements for every setting row. The panel is registered before the field
		/// checks, so a missing field leaves a titled panel with no row controls.
		/// </summary>
		public void ObserveSettings(SettingsPanel settings)
		{
			LobbyPanel? panel = settings.GetComponent<LobbyPanel>();
			LobbyDefaultPanel? frame = settings.GetComponent<LobbyDefaultPanel>();
			if (panel == null || frame == null) { UiText.Missing(settings, "LobbyPanel/LobbyDefaultPanel"); return; }
			NativePanelHandler native = RegisterPanel(panel, () => UiText.Read(frame.titleTextComponent), null);
			// ReadField pulls non-public fields through Harmony. A failed access throws out of
			// this method, and a null result is reported and then stops the setup below.
			TMP_Text offsetText = ReadField<TextMeshProUGUI>(settings, "sliderValueText");
			TMP_Text stepHint = ReadField<TextMeshProUGUI>(settings, "adjustStepSizeTips");
			Slider offsetSlider = ReadField<Slider>(settings, "offsetSlider");
			Slider musicSlider = ReadField<UISlider>(settings, "musicVolumeSlider");
			Slider effectSlider = ReadField<UISlider>(settings, "soundVolumeSlider");
			if (offsetText == null || stepHint == null || offsetSlider == null ||
				musicSlider == null || effectSlider == null) return;
			TMP_Text[] sections = {
				UiText.FindLocalized(settings, "Id_Display"),
				UiText.FindLocalized(settings, "Id_Sound"),
				UiText.FindLocalized(settings, "Id_Gameplay")
			};
			// All three section titles are required. A single missing one stops setup before any
			// row is attached.
			foreach (TMP_Text section in sections) if (section == null) return;
			foreach (SettingItemUI? item in settings.settingItemUIs)
			{
				if (item == null) { UiText.Missing(settings, "settingItemUIs"); continue; }
				Selectable? control = item.selectableComponent;
				if (control == null || item.labelTextComponent == null)
				{ UiText.Missing(item, "selectableComponent/labelTextComponent"); continue; }
				TMP_Text? sectionTitle = null;
				// A row belongs to a section when the row's parent is the grandparent of that
				// section's title text.
				foreach (TMP_Text section in sections)
					if (item.transform.parent == section.transform.parent.parent) sectionTitle = section;
				if (sectionTitle == null) { UiText.Missing(item, "Section title ancestor"); continue; }
				Func<string> value;
				Func<string>? hint = null;
				// The value text depends on the control type. Dropdowns read their caption,
				// toggles read checked or unchecked, the offset slider reads the game's own value
				// text, and the volume sliders are formatted as percentages.
				if (control is TMP_Dropdown dropdown)
					value = () => UiText.Read(dropdown.captionText);
				else if (control is Toggle toggle)
					value = () => Loc.Get(toggle.isOn ? ImageDescription.Checked : ImageDescription.Unchecked);
				else if (control == offsetSlider) value = () => UiText.Read(offsetText);
				else if (control == musicSlider || control == effectSlider)
				{
					Slider slider = (Slider)control;
					// "P1" gives one decimal in the current culture. For example, a
					// normalizedValue of 0.755 reads as 75.5% under en-US formatting.
					value = () => slider.normalizedValue.ToString("P1", CultureInfo.CurrentCulture);
					// The step hint is spoken only while the game shows it. Otherwise the hint is
					// an empty string.
					hint = () => stepHint.gameObject.activeInHierarchy ? UiText.Read(stepHint) : string.Empty;
				}
				else { UiText.Missing(control, control.GetType().FullName!); continue; }
				ControlAnnouncementHandler observer = Attach(control,
					() => UiText.Read(item.labelTextComponent), value, hint,
					() => native.CanSpeak, native, sectionTitle);
				// Value-change listeners keep the spoken value in step with the native control.
				BindValues(control, observer);
			}
			foreach (Button button in settings.buttons) ObserveButton(button, native);
			ObserveClose(frame, native);
		}

		/// <summary>
		/// The title is read from the raw text property. When the frame has no title component it
		/// falls back to MissingTitle, which reports the gap and returns an empty string.
		/// </summary>
		public void ObservePopup(LobbyPopup popup)
		{
			LobbyPanel? panel = popup.GetComponent<LobbyPanel>();
			LobbyDefaultPanel? frame = popup.GetComponent<LobbyDefaultPanel>();
			if (panel == null || frame == null) { UiText.Missing(popup, "LobbyPanel/LobbyDefaultPanel"); return; }
			NativePanelHandler native = RegisterPanel(panel,
				() => frame.titleTextComponent == null ? MissingTitle(frame)
					: frame.titleTextComponent.text,
				() => UiText.Read(popup.contentTextComponent));
			ObserveButton(popup.confirmButton, native);
			ObserveButton(popup.cancelButton, native);
			ObserveClose(frame, native);
		}

		public void ObservePauseMenu(PauseMenu.PauseMenu pauseMenu)
		{
			LobbyPanel? panel = pauseMenu.GetComponent<LobbyPanel>();
			if (panel == null || pauseMenu.levelNameText == null)
			{ UiText.Missing(pauseMenu, "LobbyPanel/levelNameText"); return; }
			TMP_Text? title = UiText.FindLocalized(panel, "Id_GamePause");
			if (title == null) return;
			NativePanelHandler native = RegisterPanel(panel, () => RenderedText.Read(title),
				() => RenderedText.Read(pauseMenu.levelNameText));
			// Buttons are matched by game object name. Each name maps to the localized key used to
			// find that button's label.
			Dictionary<string, string> commands = new Dictionary<string, string>
			{
				{ "Continue Button", "Id_ContinueGame" }, { "Restart Button", "Id_Restart" },
				{ "Quit Button", "Id_Quit" }
			};
			HashSet<string> observed = new HashSet<string>();
			foreach (Button? button in panel.GetComponentsInChildren<Button>(true))
			{
				if (button == null || !commands.TryGetValue(button.gameObject.name, out string id)) continue;
				// Falls back to the button's generic label when the keyed label is not found.
				TMP_Text? label = UiText.FindLocalized(button, id) ?? UiText.ButtonLabel(button);
				if (label == null) continue;
				Attach(button, () => RenderedText.Read(label), null, null, () => native.CanSpeak, native);
				observed.Add(button.gameObject.name);
			}
			// Reports every expected button name that no button in the panel matched.
			foreach (string name in commands.Keys) if (!observed.Contains(name))
				UiText.Missing(pauseMenu, name);
		}

		/// <summary>
		/// Acts only when the dropdown itself already has an initialized announcer. Each item
		/// toggle then inherits that announcer's panel, section title and speak condition.
		/// </summary>
		public void ObserveDropdownItem(TMP_Dropdown dropdown, Component item)
		{
			ControlAnnouncementHandler? parent = dropdown.GetComponent<ControlAnnouncementHandler>();
			if (parent == null || !parent.IsInitialized) return;
			Toggle? toggle = item.GetComponent<Toggle>();
			TMP_Text[] labels = item.GetComponentsInChildren<TMP_Text>();
			if (toggle == null || labels.Length != 1) { UiText.Missing(item, "Toggle/TMP_Text"); return; }
			TMP_Text label = labels[0];
			Attach(toggle, () => UiText.Read(label),
				() => Loc.Get(toggle.isOn ? ImageDescription.Checked : ImageDescription.Unchecked),
				null, () => parent.CanSpeak, parent.Panel, parent.SectionTitle);
		}

		/// <summary>
		/// Acts only in the Start state of the title screen. The three cover texts are looked up
		/// once per scene and cached only after all three are found.
		/// </summary>
		public void CoverReady(TitleScreenManager manager)
		{
			if (manager.CurrentState != TitleScreenManager.TitleScreenState.Start) return;
			int sceneHandle = manager.gameObject.scene.handle;
			if (!_coverTexts.TryGetValue(sceneHandle, out TMP_Text[]? cache))
			{
				string[] keys = {
					"Id_TitleScene_AnyKeyTips", "Id_Health_Game_Announcement_Title",
					"Id_Health_Game_Announcement_Content"
				};
				cache = new TMP_Text[keys.Length];
				for (int i = 0; i < keys.Length; i++)
				{
					cache[i] = UiText.FindLocalized(manager.gameObject.scene, keys[i]);
					if (cache[i] == null) return;
				}
				_coverTexts.Add(sceneHandle, cache);
			}
			// The first text is always included. The notice title and content are added only while
			// they are active and enabled.
			List<string> parts = new List<string> { UiText.Read(cache[0]) };
			for (int i = 1; i < cache.Length; i++)
			{
				TMP_Text? text = cache[i];
				if (text == null) UiText.Missing(manager, "Native cover notice text");
				else if (text.isActiveAndEnabled) parts.Add(RenderedText.Read(text));
			}
			SpeakText(UiText.Join(parts.ToArray()));
		}

		/// <summary>
		/// A panel counts as supported once RegisterPanel has attached a NativePanelHandler to it.
		/// </summary>
		public bool Supports(LobbyPanel panel) => panel.GetComponent<NativePanelHandler>() != null;

		/// <summary>
		/// A level selection panel announces itself through its chapter handler. Any other panel
		/// uses its NativePanelHandler, and a panel with neither stays silent.
		/// </summary>
		public void PanelOpened(LobbyPanel panel, bool restored)
		{
			NativePanelHandler? native = panel.GetComponent<NativePanelHandler>();
			LevelSelectionHandler? chapter = panel.GetComponent<LevelSelectionHandler>();
			if (chapter != null) chapter.PanelOpened(restored);
			else if (native != null) native.Announce(restored);
		}

		/// <summary>
		/// Skips speech when the same control sends the same description twice in a row. For
		/// example, the same focused toggle reporting "Checked" again is not repeated, but a change
		/// to "Unchecked" is spoken.
		/// </summary>
		public void SpeakControl(ControlAnnouncementHandler control, string description)
		{
			if (_lastControl == control && _lastDescription == description) return;
			_lastControl = control;
			_lastDescription = description;
			string text = control.Panel != null ? control.Panel.WithSection(control, description) : description;
			if (control.Menu != null) text = control.Menu.WithCopyright(text);
			SpeakText(text);
		}

		/// <summary>
		/// Clears the dedupe pair so the next focus on this control is spoken even with an
		/// unchanged description.
		/// </summary>
		public void FocusLost(ControlAnnouncementHandler observer)
		{
			if (_lastControl == observer)
			{
				_lastControl = null;
				_lastDescription = null;
			}
		}

		/// <summary>
		/// Dedupes only when a panel is restored. A fresh open always speaks. The spoken text is
		/// the page text, then the control description with its section, then the footer, and
		/// control.Panel must be set.
		/// </summary>
		public void SpeakPanel(ControlAnnouncementHandler control, string description,
			string? pageText, bool restored, string? footer = null)
		{
			if (restored && _lastControl == control && _lastDescription == description) return;
			_lastControl = control;
			_lastDescription = description;
			SpeakText(UiText.Join(pageText, control.Panel.WithSection(control, description), footer));
		}

		public void SpeakText(string? text)
		{
			// Empty or whitespace text is logged as an error and a localized fallback is spoken in
			// its place.
			if (string.IsNullOrWhiteSpace(text))
			{
				DebugLogger.Error("Native UI event produced no readable text.");
				ScreenReader.Say(Loc.Get("text"));
				return;
			}
			if (DebugLogger.Enabled)
			{
				// Line breaks are escaped so each spoken string stays on one log line.
				DebugLogger.Info("[Speech] " + text.Replace("\r", "\\r").Replace("\n", "\\n"));
			}
			ScreenReader.Say(Loc.Get(text));
		}

		/// <summary>
		/// Only the per-scene dictionaries are trimmed here. The handler sets keep their entries
		/// until Release or Dispose.
		/// </summary>
		public void SceneUnloaded(Scene scene)
		{
			_coverTexts.Remove(scene.handle);
			_languageTitles.Remove(scene.handle);
			_menus.Remove(scene.handle);
			_tabs.Remove(scene.handle);
		}

		public void MenuEntering(TitleScreenManager manager)
		{
			if (_menus.TryGetValue(manager.gameObject.scene.handle, out TitleMenuAnnouncementHandler? menu))
				menu.ArmCopyright();
			else UiText.Missing(manager, "TitleScreenMenuButtonGroup");
		}

		public void TitleMenuCovered()
		{
			foreach (TitleMenuAnnouncementHandler menu in _menus.Values)
				if (menu != null && menu.IsMenuActive) menu.ArmCopyright();
		}

		public void MenuLeft(TitleScreenManager manager)
		{
			if (_menus.TryGetValue(manager.gameObject.scene.handle, out TitleMenuAnnouncementHandler? menu))
				menu.CancelCopyright();
			else UiText.Missing(manager, "TitleScreenMenuButtonGroup");
		}

		/// <summary>
		/// Removes the entry only when it is this exact observer, so a newer announcer stored under
		/// the same scene handle stays.
		/// </summary>
		public void Release(TitleMenuAnnouncementHandler observer)
		{
			int sceneHandle = observer.gameObject.scene.handle;
			if (_menus.TryGetValue(sceneHandle, out TitleMenuAnnouncementHandler? menu) && menu == observer)
				_menus.Remove(sceneHandle);
		}

		/// <summary>
		/// Also clears the dedupe pair when it points at this control, so a destroyed control is
		/// not kept in it.
		/// </summary>
		public void Release(ControlAnnouncementHandler observer)
		{
			_controls.Remove(observer);
			if (_lastControl == observer)
			{
				_lastControl = null;
				_lastDescription = null;
			}
		}

		public void Release(CafeAccessibilityHandler observer) => _cafes.Remove(observer);
		public void Release(TitleCompletionHandler observer) => _titles.Remove(observer);
		public void Release(NativePanelHandler observer) => _panels.Remove(observer);

		/// <summary>
		/// IsActive is cleared first so tutorial speech stops before the handlers go away. Every
		/// loop walks a copy, so a Release call made during Unbind or Destroy cannot change the
		/// collection being enumerated.
		/// </summary>
		public void Dispose()
		{
			IsActive = false;
			DisposeCalibrationObservers();
			DisposeOpeningVideoObservers();
			DisposeCreditsObservers();
			DisposePlayObservers();
			DisposeTabObservers();
			foreach (ControlAnnouncementHandler handler in new List<ControlAnnouncementHandler>(_controls))
			{
				if (handler != null)
				{
					handler.Unbind();
					UnityEngine.Object.Destroy(handler);
				}
			}
			// Panel handlers are destroyed without an Unbind call.
			foreach (NativePanelHandler panel in new List<NativePanelHandler>(_panels))
				if (panel != null) UnityEngine.Object.Destroy(panel);
			foreach (TitleCompletionHandler title in new List<TitleCompletionHandler>(_titles))
			{
				if (title != null)
				{
					title.Unbind();
					UnityEngine.Object.Destroy(title);
				}
			}
			foreach (CafeAccessibilityHandler cafe in new List<CafeAccessibilityHandler>(_cafes))
			{
				if (cafe != null)
				{
					cafe.Unbind();
					UnityEngine.Object.Destroy(cafe);
				}
			}
			_cafes.Clear();
			foreach (LevelSelectionHandler chapter in new List<LevelSelectionHandler>(_chapters))
				if (chapter != null) UnityEngine.Object.Destroy(chapter);
			_chapters.Clear();
			foreach (DialogueAnnouncementHandler text in new List<DialogueAnnouncementHandler>(_dialogueTexts))
				if (text != null) UnityEngine.Object.Destroy(text);
			_dialogueTexts.Clear();
			foreach (TitleMenuAnnouncementHandler menu in new List<TitleMenuAnnouncementHandler>(_menus.Values))
				if (menu != null) UnityEngine.Object.Destroy(menu);
			_menus.Clear();
			_titles.Clear();
			_controls.Clear();
			_panels.Clear();
			_coverTexts.Clear();
			_languageTitles.Clear();
		}

		/// <summary>
		/// Caches the localized title per scene handle. A failed lookup is not cached, so it is
		/// retried on the next call.
		/// </summary>
		private TMP_Text? LanguageTitle(LobbyPanel panel)
		{
			int sceneHandle = panel.gameObject.scene.handle;
			if (!_languageTitles.TryGetValue(sceneHandle, out TMP_Text? title))
			{
				title = UiText.FindLocalized(panel, "Id_TitleScene_LanguageSelectTitle");
				if (title == null) return null;
				_languageTitles.Add(sceneHandle, title);
			}
			return title;
		}

		/// <summary>
		/// Reuses an existing handler unchanged. The title, content and footer callbacks take
		/// effect only for the call that creates it.
		/// </summary>
		private NativePanelHandler RegisterPanel(LobbyPanel panel, Func<string?> title,
			Func<string?>? content, Func<string?>? footer = null)
		{
			NativePanelHandler? handler = panel.GetComponent<NativePanelHandler>();
			if (handler == null)
			{
				handler = panel.gameObject.AddComponent<NativePanelHandler>();
				handler.Initialize(this, panel, title, content, footer);
				_panels.Add(handler);
			}
			return handler;
		}

		/// <summary>
		/// Adds the announcer if absent and initializes it only once. Later calls for the same
		/// selectable keep the first label, value, hint, availability, panel, section and menu.
		/// </summary>
		private ControlAnnouncementHandler Attach(Selectable selectable, Func<string?> label, Func<string?>? value,
			Func<string?>? hint, Func<bool> available, NativePanelHandler? panel,
			TMP_Text? sectionTitle = null, TitleMenuAnnouncementHandler? menu = null)
		{
			ControlAnnouncementHandler? handler = selectable.GetComponent<ControlAnnouncementHandler>();
			if (handler == null)
				handler = selectable.gameObject.AddComponent<ControlAnnouncementHandler>();
			if (!handler.IsInitialized)
			{
				handler.Initialize(this, label, value, hint, available, panel, sectionTitle, menu);
				_controls.Add(handler);
			}
			return handler;
		}

		private void ObserveButton(Button button, NativePanelHandler panel)
		{
			TMP_Text? label = UiText.ButtonLabel(button);
			// Buttons without a findable label are skipped without being reported.
			if (label != null) Attach(button, () => UiText.Read(label), null, null, () => panel.CanSpeak, panel);
		}

		private void ObserveClose(LobbyDefaultPanel frame, NativePanelHandler panel)
		{
			// The close control is announced with the localized close image description rather
			// than any text it contains.
			if (frame.closeButton == null) { UiText.Missing(frame, "closeButton"); return; }
			Button? close = frame.closeButton.GetComponent<Button>();
			if (close == null) { UiText.Missing(frame, "Button"); return; }
			Attach(close, () => Loc.Get(ImageDescription.Close), null, null, () => panel.CanSpeak, panel);
		}

		/// <summary>
		/// Each supported control notifies the observer on any value change. A matching cleanup
		/// removes the listener, guarded by Unity's null check for a destroyed control.
		/// </summary>
		private static void BindValues(Selectable control, ControlAnnouncementHandler observer)
		{
			if (control is TMP_Dropdown dropdown)
			{
				UnityAction<int> listener = value => observer.OnNativeValueChanged();
				dropdown.onValueChanged.AddListener(listener);
				observer.AddCleanup(() =>
				{
					if (dropdown != null) dropdown.onValueChanged.RemoveListener(listener);
				});
			}
			else if (control is Slider slider)
			{
				UnityAction<float> listener = value => observer.OnNativeValueChanged();
				slider.onValueChanged.AddListener(listener);
				observer.AddCleanup(() =>
				{
					if (slider != null) slider.onValueChanged.RemoveListener(listener);
				});
			}
			else if (control is Toggle toggle)
			{
				UnityAction<bool> listener = value => observer.OnNativeValueChanged();
				toggle.onValueChanged.AddListener(listener);
				observer.AddCleanup(() => { if (toggle != null) toggle.onValueChanged.RemoveListener(listener); });
			}
		}

		/// <summary>
		/// Reads a non-public SettingsPanel field by name. A null value is reported but still
		/// returned. An exception is logged, its message is spoken, and it is then rethrown to the
		/// caller.
		/// </summary>
		private static T ReadField<T>(SettingsPanel settings, string member) where T : UnityEngine.Object
		{
			try
			{
				T value = AccessTools.FieldRefAccess<SettingsPanel, T>(member).Invoke(settings);
				if (value == null) UiText.Missing(settings, member);
				return value;
			}
			catch (Exception exception)
			{
				DebugLogger.Error("Native settings field access failed: " + member + " " + exception);
				ScreenReader.Say(Loc.Get(exception.Message));
				throw;
			}
		}

		private static string MissingTitle(LobbyDefaultPanel frame)
		{
			UiText.Missing(frame, "titleTextComponent");
			return string.Empty;
		}

		/// <summary>
		/// The speaker callback returns no name when the bubble has no name text, when its
		/// container is missing, or while the container is hidden.
		/// </summary>
		public void ObserveDialogue(Dialogue.DialogueBubbleLineView view)
			=> ObserveTypewriter(view, view.typewriter, () =>
			{
				if (view.characterNameText == null) return null;
				if (view.characterNameContainer == null)
				{
					UiText.Missing(view, "characterNameContainer");
					return null;
				}
				return view.characterNameContainer.activeInHierarchy
					? UiText.Read(view.characterNameText) : null;
			});

		public void ObserveDialogue(LobbyTutorialSystem.TutorialDialogueLineView view)
			=> ObserveTypewriter(view, view.typewriter, null);

		public void ObserveTextScript(LobbyTextScriptPlayer player)
			=> ObserveTypewriter(player, player.typewriter, null);

		public void Release(DialogueAnnouncementHandler observer) => _dialogueTexts.Remove(observer);

		/// <summary>
		/// Keeps at most one reader per typewriter. A second call for the same typewriter returns
		/// before anything is added or registered.
		/// </summary>
		private void ObserveTypewriter(Component source, TypewriterCore typewriter, Func<string?>? speaker)
		{
			if (typewriter == null) { UiText.Missing(source, "TypewriterCore"); return; }
			DialogueAnnouncementHandler? reader =
				typewriter.GetComponent<DialogueAnnouncementHandler>();
			if (reader != null) return;
			reader = typewriter.gameObject.AddComponent<DialogueAnnouncementHandler>();
			reader.Initialize(this, source, typewriter, speaker);
			_dialogueTexts.Add(reader);
		}

		/// <summary>
		/// Keeps the most recent valid submit action and ignores a reference with no action.
		/// </summary>
		public void ObserveSubmitAction(UI_MainHandler source, InputActionReference? action)
		{
			if (action == null || action.action == null)
			{
				UiText.Missing(source, "Native UI submit action");
				return;
			}
			_submitAction = action;
		}

		/// <summary>
		/// Lists the distinct display names of the submit action's keyboard controls. Controls of
		/// other devices and controls without names are skipped. For example, bindings named Enter,
		/// Space and Enter read as "Enter, Space".
		/// </summary>
		public string KeyboardSubmitKeys(InputPromptIcon source)
		{
			if (_submitAction == null || _submitAction.action == null)
			{
				UiText.Missing(source, "Native UI submit action");
				return string.Empty;
			}
			List<string> keys = new List<string>();
			foreach (InputControl control in _submitAction.action.controls)
			{
				if (control.device is not Keyboard) continue;
				string displayName = control.displayName;
				if (string.IsNullOrWhiteSpace(displayName))
				{
					UiText.Missing(source, "Native submit control name: " + control.path);
					continue;
				}
				if (!keys.Contains(displayName)) keys.Add(displayName);
			}
			if (keys.Count == 0) UiText.Missing(source, "Native keyboard submit controls");
			return Loc.Get(string.Join(", ", keys));
		}

		/// <summary>
		/// A button named "Lobby Menu Button" takes its label from a sibling "Label Text" object.
		/// Any other button needs exactly one text among its descendants.
		/// </summary>
		public void ObserveLobbyMenu(LobbyPanel panel)
		{
			TMP_Text? title = UiText.FindLocalized(panel, "Id_HiddenMenu");
			if (title == null) return;
			NativePanelHandler native = RegisterPanel(panel, () => UiText.Read(title), null);
			foreach (Button? button in panel.GetComponentsInChildren<Button>(true))
			{
				TMP_Text? label;
				if (button.transform.name == "Lobby Menu Button")
				{
					Transform? parent = button.transform.parent;
					if (parent == null) { UiText.Missing(button, "Label parent"); continue; }
					Transform? labelObject = parent.Find("Label Text");
					if (labelObject == null) { UiText.Missing(button, "Label Text"); continue; }
					label = labelObject.GetComponent<TMP_Text>();
					if (label == null) { UiText.Missing(button, "TMP_Text"); continue; }
				}
				else
				{
					TMP_Text[] candidates = button.GetComponentsInChildren<TMP_Text>(true);
					if (candidates.Length != 1)
					{
						UiText.Missing(button, "Native menu label count=" + candidates.Length);
						continue;
					}
					label = candidates[0];
				}
				Attach(button, () => UiText.Read(label), null, null, () => native.CanSpeak, native);
			}
		}

		public void ObserveFeedback(GameFeedbackPanel feedback)
		{
			LobbyPanel? panel = feedback.GetComponent<LobbyPanel>();
			LobbyDefaultPanel? frame = feedback.GetComponent<LobbyDefaultPanel>();
			if (panel == null || frame == null) { UiText.Missing(feedback, "Feedback frame/panel"); return; }
			if (feedback.resultPanel == null || feedback.resultTitle == null || feedback.resultText == null)
			{ UiText.Missing(feedback, "Feedback result sources"); return; }
			// The result text is added as page content only while the result panel is active.
			NativePanelHandler native = RegisterPanel(panel, () => UiText.Read(frame.titleTextComponent),
				() => feedback.resultPanel.activeInHierarchy ? FeedbackResultText(feedback) : null);
			// A label that cannot be found is passed as null and reported inside
			// ObserveFeedbackField.
			ObserveFeedbackField(feedback.contentField, UiText.FindLocalized(feedback, "Id_FeedbackContent"), native);
			ObserveFeedbackField(feedback.emailField, UiText.FindLocalized(feedback, "Id_YouEmail"), native);
			ObserveButton(feedback.button, native);
			ObserveClose(frame, native);
		}

		/// <summary>
		/// Speaks the new result only when the panel is observed and may speak.
		/// </summary>
		public void FeedbackResultChanged(GameFeedbackPanel feedback)
		{
			NativePanelHandler? native = feedback.GetComponent<NativePanelHandler>();
			if (native != null && native.CanSpeak) SpeakText(FeedbackResultText(feedback));
		}

		/// <summary>
		/// Skipped when the panel is already registered. The content texts are collected once here,
		/// but each read filters them live, leaving out the title and any inactive text.
		/// </summary>
		public void ObserveExitPromotion(ExitGamePromotionPanel promotion)
		{
			LobbyPanel? panel = promotion.GetComponent<LobbyPanel>();
			if (panel == null) { UiText.Missing(promotion, "LobbyPanel"); return; }
			if (panel.GetComponent<NativePanelHandler>() != null) return;
			TMP_Text? title = UiText.FindLocalized(promotion, "Id_Thank_Play");
			Transform? body = promotion.transform.Find("Content Container/Promotion Illustration");
			if (title == null || body == null) { UiText.Missing(promotion, "Promotion title/content"); return; }
			TMP_Text[] content = body.GetComponentsInChildren<TMP_Text>(true);
			NativePanelHandler native = RegisterPanel(panel, () => UiText.Read(title),
				() =>
				{
					List<string> parts = new List<string>();
					foreach (TMP_Text text in content)
						if (text != title && text.gameObject.activeInHierarchy) parts.Add(UiText.Read(text));
					return UiText.Join(parts.ToArray());
				});
			// Buttons without exactly one descendant text are reported and skipped.
			foreach (Button? button in panel.GetComponentsInChildren<Button>(true))
			{
				TMP_Text[] labels = button.GetComponentsInChildren<TMP_Text>(true);
				if (labels.Length != 1)
				{
					UiText.Missing(button, "Promotion label count=" + labels.Length);
					continue;
				}
				TMP_Text label = labels[0];
				Attach(button, () => UiText.Read(label), null, null, () => native.CanSpeak, native);
			}
		}

		/// <summary>
		/// The value is the typed text, or the placeholder while the field is empty. Every edit
		/// notifies the observer, and cleanup removes the listener.
		/// </summary>
		private void ObserveFeedbackField(TMP_InputField field, TMP_Text? label, NativePanelHandler panel)
		{
			if (field == null || label == null) { UiText.Missing(panel, "Feedback field/label"); return; }
			TMP_Text? placeholder = field.placeholder as TMP_Text;
			if (placeholder == null) { UiText.Missing(field, "placeholder"); return; }
			ControlAnnouncementHandler observer = Attach(field, () => UiText.Read(label),
				() => string.IsNullOrEmpty(field.text) ? UiText.Read(placeholder) : field.text,
				null, () => panel.CanSpeak, panel);
			UnityAction<string> listener = value => observer.OnNativeValueChanged();
			field.onValueChanged.AddListener(listener);
			observer.AddCleanup(() => { if (field != null) field.onValueChanged.RemoveListener(listener); });
		}

		/// <summary>
		/// Joins the result title and body, turning the body's &lt;br&gt; tags into line breaks.
		/// </summary>
		private static string FeedbackResultText(GameFeedbackPanel feedback)
			=> UiText.Join(UiText.Read(feedback.resultTitle),
				UiText.Read(feedback.resultText).Replace("<br>", "\n"));

		/// <summary>
		/// One handler per opening video object. A repeat call returns before anything is added.
		/// </summary>
		public void ObserveOpeningVideo(TitleScreenOpeningVideo opening, UnityEngine.Video.VideoPlayer player)
		{
			if (player == null) { UiText.Missing(opening, "m_VideoPlayer"); return; }
			OpeningVideoAccessibilityHandler? handler =
				opening.GetComponent<OpeningVideoAccessibilityHandler>();
			if (handler != null) return;
			handler = opening.gameObject.AddComponent<OpeningVideoAccessibilityHandler>();
			handler.Initialize(this, player);
			_openingVideos.Add(handler);
		}

		/// <summary>
		/// Only unbinds. The component and its entry in _openingVideos stay until Release or
		/// Dispose.
		/// </summary>
		public void OpeningVideoStopped(TitleScreenOpeningVideo opening)
		{
			OpeningVideoAccessibilityHandler? handler =
				opening.GetComponent<OpeningVideoAccessibilityHandler>();
			if (handler != null) handler.Unbind();
		}

		public void Release(OpeningVideoAccessibilityHandler observer) => _openingVideos.Remove(observer);

		private void DisposeOpeningVideoObservers()
		{
			foreach (OpeningVideoAccessibilityHandler handler in
				new List<OpeningVideoAccessibilityHandler>(_openingVideos))
			{
				if (handler != null)
				{
					handler.Unbind();
					UnityEngine.Object.Destroy(handler);
				}
			}
			_openingVideos.Clear();
		}

		public void ObserveOpening(ComicsManager manager)
		{
			// Each ComicsManager gets a single opening handler.
			if (manager.GetComponent<OpeningTitleHandler>() != null) return;
			OpeningTitleHandler handler = manager.gameObject.AddComponent<OpeningTitleHandler>();
			handler.Initialize(this, manager);
			_openings.Add(handler);
		}

		public void ObserveCountdown(LobbyTutorialSystem.TutorialCountdownText countdown, TMP_Text text)
		{
			if (text == null)
			{
				UiText.Missing(countdown, "TMP_Text");
				return;
			}
			// Each text is watched once. A second countdown call for the same text is ignored.
			if (_nativeWrites.ContainsKey(text)) return;
			NativeTextWriteHandler handler = countdown.gameObject.AddComponent<NativeTextWriteHandler>();
			handler.Initialize(this, text);
			_nativeWrites.Add(text, handler);
		}

		public void TutorialLoaded()
		{
			_tutorialActive = true;
			_tutorialCountdownPending = false;
			_tutorialPlayerStatusExpected = false;
		}

		public void TutorialUnloaded()
		{
			_tutorialActive = false;
			_tutorialCountdownPending = false;
			_tutorialPlayerStatusExpected = false;
		}

		/// <summary>
		/// A new dialog cancels any expected player-status announcement. When the message is a
		/// non-empty line array, its count and last line are logged.
		/// </summary>
		public void TutorialDialogStarted(object message)
		{
			if (!_tutorialActive) return;
			_tutorialPlayerStatusExpected = false;
			if (message is string[] lines && lines.Length > 0)
				DebugLogger.Info("[Tutorial] DialogStart count=" + lines.Length +
					" last=\"" + lines[lines.Length - 1] + "\"");
		}

		public void TutorialCountStarted() => _tutorialCountdownPending = true;

		/// <summary>
		/// A turn message with an autoPlay field sets the expectation: leaving auto play (false)
		/// expects the player-status text, entering it (true) does not.
		/// </summary>
		public void TutorialTurnObserved(object message)
		{
			if (!_tutorialActive || message is not JSONObject body || !body.HasField("autoPlay")) return;
			bool enteringAutoPlay = body.GetField("autoPlay").boolValue;
			_tutorialPlayerStatusExpected = !enteringAutoPlay;
		}

		public void NativeTextWritten(TMP_Text text)
		{
			if (_nativeWrites.TryGetValue(text, out NativeTextWriteHandler? handler))
			{
				handler.TextWritten();
				// A pending countdown ends when the watched text reads exactly 1. For example,
				// writes of "3", "2" and "1" clear the flag on "1", and text that is not a number
				// leaves it set.
				if (_tutorialCountdownPending && int.TryParse(text.text, out int count) && count == 1)
					_tutorialCountdownPending = false;
			}
		}

		public void TutorialTextShown(TMP_Text text)
		{
			if (IsActive) SpeakText(RenderedText.Read(text));
		}

		/// <summary>
		/// Speaks the demo-mode tip only during an active tutorial, while this handler is active,
		/// and while the tutorial handler is in demonstration mode for an auto-play mono.
		/// </summary>
		public void TutorialDemoStarted(TutorialMono mono)
		{
			if (!_tutorialActive || !IsActive || !mono.autoPlay) return;
			TutorialMonoHandler? handler = TutorialMonoHandler.instance;
			if (handler == null) { UiText.Missing(mono, "instance"); return; }
			if (!handler.active || handler.playState != TutorialState.DemonstrationMode) return;
			LobbyTutorialSystem.TutorialSystem? system = MMSingleton<LobbyTutorialSystem.TutorialSystem>.Current;
			if (system == null) { UiText.Missing(mono, "TutorialSystem"); return; }
			if (system.tipsText == null) { UiText.Missing(system, "tipsText"); return; }
			DebugLogger.Info("[Tutorial] DemoStart mono=" + mono.gameObject.name +
				" autoPlay=" + mono.autoPlay + " state=" + handler.playState);
			SpeakText(Loc.Get(system.tipsText.demoModeText));
		}

		public void TutorialRemainingTextShown(LobbyTutorialSystem.TutorialTipsText tips, TMP_Text text)
		{
			// One-shot: it speaks only while a player status is expected and no countdown is
			// pending, and it clears the expectation even if IsActive is false.
			if (!_tutorialActive || !_tutorialPlayerStatusExpected || _tutorialCountdownPending) return;
			_tutorialPlayerStatusExpected = false;
			if (IsActive) SpeakText(RenderedText.Read(text));
		}

		public void ResumeCountdownTextShown(TMP_Text text)
		{
			if (IsActive) SpeakText(UiText.Read(text));
		}

		/// <summary>
		/// Returns the existing result handler if there is one. Otherwise it needs exactly one top
		/// bar, left panel, right panel and button group, counting inactive objects.
		/// </summary>
		public SettlementAccessibilityHandler? ObserveSettlement(SettlementUI ui)
		{
			SettlementAccessibilityHandler? existing = ui.GetComponent<SettlementAccessibilityHandler>();
			if (existing != null) return existing;
			SettlementTopBar[] tops = ui.GetComponentsInChildren<SettlementTopBar>(true);
			SettlementLeftPanel[] lefts = ui.GetComponentsInChildren<SettlementLeftPanel>(true);
			SettlementRightPanel[] rights = ui.GetComponentsInChildren<SettlementRightPanel>(true);
			SettlementButtonGroup[] groups = ui.GetComponentsInChildren<SettlementButtonGroup>(true);
			if (tops.Length != 1 || lefts.Length != 1 || rights.Length != 1 || groups.Length != 1)
			{
				UiText.Missing(ui, "Native result component counts");
				return null;
			}
			SettlementAccessibilityHandler observer = ui.gameObject.AddComponent<SettlementAccessibilityHandler>();
			observer.Initialize(this, ui, tops[0], lefts[0], rights[0]);
			_results.Add(observer);
			// The retry and continue buttons have no panel, so their speech is gated by the result
			// handler's CanSpeak only.
			foreach (UIButton? command in new[] { groups[0].retryButton, groups[0].continueButton })
			{
				TMP_Text? label = UiText.ButtonLabel(command);
				if (command != null && label != null)
					Attach(command, () => RenderedText.Read(label), null, null, () => observer.CanSpeak, null);
			}
			return observer;
		}

		/// <summary>
		/// Removes the entry only when the stored handler for this text is this observer.
		/// </summary>
		public void Release(NativeTextWriteHandler observer, TMP_Text text)
		{
			if (_nativeWrites.TryGetValue(text, out NativeTextWriteHandler? handler) && handler == observer)
				_nativeWrites.Remove(text);
		}

		public void Release(OpeningTitleHandler observer) => _openings.Remove(observer);
		public void Release(SettlementAccessibilityHandler observer) => _results.Remove(observer);

		/// <summary>
		/// Destroys text-write, opening and result handlers, then resets the tutorial flags through
		/// TutorialUnloaded.
		/// </summary>
		private void DisposePlayObservers()
		{
			foreach (NativeTextWriteHandler writer in new List<NativeTextWriteHandler>(_nativeWrites.Values))
				if (writer != null) UnityEngine.Object.Destroy(writer);
			_nativeWrites.Clear();
			foreach (OpeningTitleHandler opening in new List<OpeningTitleHandler>(_openings))
				if (opening != null)
				{
					opening.Unbind();
					UnityEngine.Object.Destroy(opening);
				}
			_openings.Clear();
			foreach (SettlementAccessibilityHandler result in new List<SettlementAccessibilityHandler>(_results))
				if (result != null)
				{
					result.Unbind();
					UnityEngine.Object.Destroy(result);
				}
			_results.Clear();
			TutorialUnloaded();
		}

		public void ObserveTabs(LobbyV2Manager manager)
		{
			int sceneHandle = manager.gameObject.scene.handle;
			// A scene handle already present means the tabs are observed. The handler is stored
			// before Initialize runs.
			if (_tabs.ContainsKey(sceneHandle)) return;
			LobbyTabsAccessibilityHandler handler = manager.gameObject.AddComponent<LobbyTabsAccessibilityHandler>();
			_tabs.Add(sceneHandle, handler);
			handler.Initialize(this, manager);
		}

		public LobbyTabsAccessibilityHandler? NativeTabs(Component source)
			=> _tabs.TryGetValue(source.gameObject.scene.handle, out LobbyTabsAccessibilityHandler? handler)
				? handler : null;

		public string NativeTabPageText(LobbyV2Manager manager)
		{
			// With no mode active there is no tab page, so the result is an empty string rather
			// than a missing-handler report.
			if (manager.CurrentMode == LobbyV2Manager.Mode.None) return string.Empty;
			LobbyTabsAccessibilityHandler? handler = NativeTabs(manager);
			if (handler == null)
			{
				UiText.Missing(manager, "LobbyTabsAccessibilityHandler");
				return string.Empty;
			}
			return handler.PageContent(manager.CurrentMode);
		}

		/// <summary>
		/// Needs the scene's tab handler and its Social part. Unlike most observers, Initialize
		/// runs on every call, even when the post handler already exists.
		/// </summary>
		public void ObservePost(PostView view, TMP_Text? user, TMP_Text? body, TMP_Text? likes,
			TMP_Text? comments, Button? likeButton, Button? commentButton,
			PostRunData data, List<CommentView> commentViews)
		{
			LobbyTabsAccessibilityHandler? tabs = NativeTabs(view);
			if (tabs == null || tabs.Social == null)
			{
				UiText.Missing(view, "Native social observer");
				return;
			}
			PostAnnouncementHandler? handler = view.GetComponent<PostAnnouncementHandler>();
			if (handler == null) handler = view.gameObject.AddComponent<PostAnnouncementHandler>();
			handler.Initialize(tabs.Social, user, body, likes, comments, likeButton, commentButton,
				data, commentViews);
		}

		/// <summary>
		/// Both the comment text and the reply button are required. The reply button is spoken with
		/// the comment's description as its value.
		/// </summary>
		public void ObserveComment(CommentView view, TMP_Text? text, Button? reply)
		{
			LobbyTabsAccessibilityHandler? tabs = NativeTabs(view);
			if (tabs == null || tabs.Social == null)
			{
				UiText.Missing(view, "Native social observer");
				return;
			}
			if (text == null || reply == null) { UiText.Missing(view, "Native comment text/reply"); return; }
			CommentAnnouncementHandler? handler = view.GetComponent<CommentAnnouncementHandler>();
			if (handler == null) handler = view.gameObject.AddComponent<CommentAnnouncementHandler>();
			handler.Initialize(text);
			TMP_Text? label = UiText.ButtonLabel(reply);
			if (label == null) return;
			Attach(reply, () => RenderedText.Read(label), handler.Describe, null,
				() => tabs.Social.CanSpeak, null);
		}

		/// <summary>
		/// Removes the stored handler only when it is this observer, keyed by the observer's own
		/// scene handle.
		/// </summary>
		public void Release(LobbyTabsAccessibilityHandler observer)
		{
			int sceneHandle = observer.gameObject.scene.handle;
			if (_tabs.TryGetValue(sceneHandle, out LobbyTabsAccessibilityHandler? handler) && handler == observer)
				_tabs.Remove(sceneHandle);
		}

		/// <summary>
		/// Unbinds and destroys every live tab handler, then clears the per-scene map.
		/// </summary>
		private void DisposeTabObservers()
		{
			foreach (LobbyTabsAccessibilityHandler handler in new List<LobbyTabsAccessibilityHandler>(_tabs.Values))
			{
				if (handler != null)
				{
					handler.Unbind();
					UnityEngine.Object.Destroy(handler);
				}
			}
			_tabs.Clear();
		}
	}
}
