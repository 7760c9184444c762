// Stand-in for the game's own assembly (Rhythm Animal Cafe): global-namespace types (panels, title screen, UI groups, comics opening, game state, JSON); just enough for the plugin to run outside the game.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

#pragma warning disable CS0169, CS0414, CS0649 // private fields are set by the scene (serialized) and read by Harmony patches

public class LobbyPanel : MonoBehaviour
{
    public enum TransitionMode { None, Open, Close }

    public static LobbyPanel CurrentPanel { get; set; }
    public bool IsOpen { get; set; }
    public TransitionMode CurrentTransitionMode { get; set; }
    public GameObject focalObject;
    public UnityEvent onOpenStart = new UnityEvent();
    public UnityEvent onOpenComplete = new UnityEvent();
    public UnityEvent onCloseStart = new UnityEvent();
    public UnityEvent onCloseComplete = new UnityEvent();
    public UnityEvent onBecomeCurrentPanelAgain = new UnityEvent();
    private LobbyPanel _previousPanel;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() { }

    // The open/close transitions finish at once here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Task OpenAsync()
    {
        if (CurrentPanel != this) _previousPanel = CurrentPanel;
        CurrentPanel = this;
        IsOpen = true;
        CurrentTransitionMode = TransitionMode.Open;
        onOpenStart.Invoke();
        CurrentTransitionMode = TransitionMode.None;
        onOpenComplete.Invoke();
        return Task.CompletedTask;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Task CloseAsync()
    {
        CurrentTransitionMode = TransitionMode.Close;
        onCloseStart.Invoke();
        IsOpen = false;
        LobbyPanel restored = _previousPanel;
        _previousPanel = null;
        if (CurrentPanel == this) CurrentPanel = restored;
        CurrentTransitionMode = TransitionMode.None;
        onCloseComplete.Invoke();
        if (restored != null && CurrentPanel == restored) restored.onBecomeCurrentPanelAgain.Invoke();
        return Task.CompletedTask;
    }

    // The persistent-call target of the title menu buttons.
    public void Open() => OpenAsync();
}

public class TitleScreenManager : MonoBehaviour
{
    public enum TitleScreenState { None, Start, BeatThrough, MenuButtons }

    public TitleScreenState CurrentState { get; set; }
    public MMF_Player toCoverFeedbacks;
    private bool _firstShowComplete;
    private bool _inTransition;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() => CurrentState = TitleScreenState.Start;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ToMenu()
    {
        if (_inTransition) return;
        CurrentState = TitleScreenState.MenuButtons;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ToCover()
    {
        CurrentState = TitleScreenState.Start;
        if (toCoverFeedbacks != null) toCoverFeedbacks.PlayFeedbacks();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnFirstShowComplete() => _firstShowComplete = true;
}

public class HidableUIGroup : MonoBehaviour
{
    public bool IsShown { get; set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show() => IsShown = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide() => IsShown = false;
}

public class ComicsManager : MonoBehaviour
{
    public PanelDirector panelDirector;
    public TMP_Text levelCodeText;
    public TMP_Text levelNameText;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLevelInfo(string levelCode, string levelName)
    {
        levelCodeText.text = levelCode;
        levelNameText.text = levelName;
    }
}

public class PanelDirector : MonoBehaviour
{
    public UnityEvent onPlayComplete = new UnityEvent();

    // Plays the comic panels (nothing to animate here), then reports completion.
    public void Play() => onPlayComplete.Invoke();
}

public enum GameStateType { None, Title, SingPlayer, SingPlayerAdventure }

public class GameLobbyState
{
    public static GameStateType CurrState { get; set; }
    private Action<GameStateType> _onStateChange;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Init() { }

    public void AddListenerOnStateChange(Action<GameStateType> listener) => _onStateChange += listener;
    public void RemoveListenerOnStateChange(Action<GameStateType> listener) => _onStateChange -= listener;

    public void ChangeState(GameStateType state)
    {
        CurrState = state;
        _onStateChange?.Invoke(state);
    }
}

public class JSONObject
{
    public bool boolValue;
    private readonly Dictionary<string, JSONObject> _fields = new Dictionary<string, JSONObject>();

    public JSONObject() { }
    public JSONObject(bool value) { boolValue = value; }

    public bool HasField(string name) => _fields.ContainsKey(name);
    public JSONObject GetField(string name) => _fields.TryGetValue(name, out JSONObject value) ? value : null;
    public void AddField(string name, bool value) => _fields[name] = new JSONObject(value);
}
