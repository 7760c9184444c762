// Stand-in for the game's own assembly (Rhythm Animal Cafe): GameLobbyV2 (lobby modes, cafe characters, design, social media, collection, level selection); just enough for the plugin to run outside the game.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Febucci.UI.Core;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

#pragma warning disable CS0169, CS0414, CS0649 // private fields are set by the scene (serialized) and read by Harmony patches

namespace GameLobbyV2
{
    public class LobbyV2Manager : MonoBehaviour
    {
        public enum Mode { None, Cafe, Info, Design, Collection }

        public Mode CurrentMode { get; set; }
        public UnityEvent<Mode> onModeChange = new UnityEvent<Mode>();

        public void ChangeMode(Mode mode)
        {
            CurrentMode = mode;
            onModeChange.Invoke(mode);
        }
    }

    public class LobbyModeCanvasManager : MonoBehaviour
    {
        public List<LobbyModeCanvas> modeCanvases = new List<LobbyModeCanvas>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleModeChange(LobbyV2Manager.Mode mode)
        {
            foreach (LobbyModeCanvas canvas in modeCanvases)
            {
                if (canvas == null) continue;
                if (canvas.mode == mode) canvas.Show(); else canvas.Hide();
            }
        }
    }

    public class LobbyModeCanvas : MonoBehaviour
    {
        public LobbyV2Manager.Mode mode;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show() => SetCanvas(true);

        public void Hide() => SetCanvas(false);

        private void SetCanvas(bool shown)
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null) canvas.enabled = shown;
        }
    }

    public class LobbyCharacterData
    {
        public string CharacterName;
    }

    public class LobbyCharacter : MonoBehaviour
    {
        public event Action<LobbyCharacter> OnHover;
        public bool IsHovered { get; set; }
        public LobbyCharacterData CharacterData { get; set; }

        public void SetHovered(bool hovered)
        {
            IsHovered = hovered;
            if (hovered) OnHover?.Invoke(this);
        }
    }

    public class LobbyCharacterManager : MonoBehaviour
    {
        public List<LobbyCharacter> lobbyCharacters = new List<LobbyCharacter>();
    }

    public class LobbyControllerNavigationSelectable : MonoBehaviour { }

    public class LobbySelectionManager : MonoBehaviour
    {
        public LobbyCharacter SelectedCharacter { get; set; }
    }

    public class LobbyDialogueManager : MonoBehaviour
    {
        public bool InDialogue { get; set; }
    }

    public class LobbyTopBarTitle : MonoBehaviour
    {
        public class TitleTextSet
        {
            public string defaultTitle;
            public string characterSelectedTitle;
        }

        public TitleTextSet TitleTexts = new TitleTextSet();
    }

    public class LobbyV2ShortcutManager : MonoBehaviour
    {
        public LobbyPanel menuPanel;
    }

    public class LobbyV2InputDeviceManager : MMSingleton<LobbyV2InputDeviceManager>
    {
        public enum InputDevice { Keyboard, Controller }

        public InputDevice CurrentDevice { get; set; }
    }

    public class InputPromptIcon : MonoBehaviour
    {
        public Image iconImage;
    }

    public class InputPromptIconText : InputPromptIcon
    {
        public TMP_Text promptTextComponent;
    }

    public class LobbyDesignDatabase
    {
        public class ObjectItem
        {
            public string objectId;
            public string displayName;
        }

        public class CategoryItem
        {
            public string categoryId;
            public List<ObjectItem> objects = new List<ObjectItem>();
        }

        public List<CategoryItem> categories = new List<CategoryItem>();
    }

    public class LobbyDesignManager : MonoBehaviour
    {
        public LobbyDesignDatabase designDatabase;
        public event Action<string> OnActiveObjectChange;

        public void SetActiveObject(string objectId) => OnActiveObjectChange?.Invoke(objectId);
    }

    public class LobbyDesignSelectionUI : MonoBehaviour
    {
        public TMP_Text itemNameText;
        public TMP_Text itemGetConditionText;
        public CheckableButtonGroup checkableButtonGroup;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleActiveCategoryChange(string newCategoryId) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelectedButtonChanged(CheckableButton selectedButton) { }
    }

    public class LobbyDesignPointsSelection : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start() { }
    }

    public class LobbyDesignSceneObjectGroup : MonoBehaviour
    {
        public string categoryId;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowCategoryByObjectId(string objectId) { }
    }

    public class CheckableButton : MonoBehaviour
    {
        public bool IsChecked { get; set; }
        public string Value { get; set; }
    }

    public class CheckableButtonGroup : MonoBehaviour
    {
        public List<CheckableButton> Buttons { get; set; } = new List<CheckableButton>();
        public UnityEvent<CheckableButton> onSelectionChanged = new UnityEvent<CheckableButton>();

        public void Select(CheckableButton button)
        {
            foreach (CheckableButton item in Buttons)
                if (item != null) item.IsChecked = item == button;
            onSelectionChanged.Invoke(button);
        }
    }

    public class SocialMediaPanel : MonoBehaviour
    {
        public TMP_Text totalLikeCountText;
        public bool HasSelection { get; set; }
        private bool _isShow;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnShow() => _isShow = true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnHide()
        {
            _isShow = false;
            HasSelection = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateTotalLikeCount(int totalLikeCount) => totalLikeCountText.text = totalLikeCount.ToString();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnItemSelect(object message) => HasSelection = true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelectPostSubcomponent(object message) { }
    }

    public class PostRunData
    {
        public bool IsLiked { get; set; }
        public bool IsUnlike { get; set; }
    }

    public class PostView : MonoBehaviour
    {
        private TextMeshProUGUI userText, postContentText, likeCountText, commentCountText;
        private Button likeButton, commentButton;
        private PostRunData _postData;
        private List<CommentView> _commentViews = new List<CommentView>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPostData(PostRunData postData) => _postData = postData;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelectButton(Button button) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnLikeButtonClicked()
        {
            if (_postData.IsLiked && !_postData.IsUnlike) _postData.IsUnlike = true;
            else { _postData.IsLiked = true; _postData.IsUnlike = false; }
        }
    }

    public class CommentView : MonoBehaviour
    {
        private TextMeshProUGUI commentText;
        private Button replyButton;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetData(string comment) => commentText.text = comment;
    }

    public class CollectionLeftPanel : MonoBehaviour
    {
        public TMP_Text stickerNameText;
        public TMP_Text stickerGetConditionText;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnCollectionItemSelect(CollectionItemUI itemUI) { }
    }

    public class CollectionItemUI : MonoBehaviour
    {
        public bool IsHasDialogue { get; set; }
    }

    public class LobbyLevelSelectionUI : MonoBehaviour
    {
        public GameObject levelSettingsPanelRoot;
        public TMP_Text chapterNameText, characterNameText, characterDescriptionText;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelectCharacter(LobbyCharacter character) { }
    }

    public class LobbyLevelSettingsPanel : MonoBehaviour
    {
        public Button startLevelButton;
        public bool IsVisible { get; set; }
        public TMP_Text levelNameText, unlockConditionsText, bestScoreText, rankText;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelectLevelButton(LobbyLevelButton levelButton) => IsVisible = true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleLevelButtonClick() { }
    }

    public class LobbyLevelDifficultySelector : MonoBehaviour
    {
        public TMP_Text difficultyLabel;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDifficultySelectionChanged(CheckableButton selectedButton) { }
    }

    public class LobbyLevelButton : MonoBehaviour
    {
        public Button Button { get; set; }
        public TMP_Text text;
        public Image lockIcon;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup() { }
    }

    public class LobbyTextScriptPlayer : MonoBehaviour
    {
        public TypewriterCore typewriter;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Awake() { }
    }
}
