/*
 * Makes the social media page speakable. It gathers header texts once, tracks which post has focus
 * and which post's detail view is open, and routes speech through the lobby tabs handler only
 * while the Info tab can speak. The page announcement needs both PageEntered and the first
 * show-type NativeTotalUpdated after BeginShow. PageEntered returns the content if already ready,
 * otherwise NativeTotalUpdated speaks it. Focusing a post's like button outside its open detail
 * parks the text until DetailSelected speaks it with the comment-reading hint and enables comment
 * keys.
 */
using GameLobbyV2;
using RhythmAnimalCafeAccess.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RhythmAnimalCafeAccess.Handlers;

public sealed class SocialMediaAccessibilityHandler : MonoBehaviour
{
    private readonly List<TMP_Text> _header = [];
    private LobbyTabsAccessibilityHandler? _tabs;
    private SocialMediaPanel? _panel;
    private CommentReadingInputHandler? _input;
    private PostAnnouncementHandler? _focusedPost, _detailPost, _pendingDetailPost;
    private string? _pendingDetailText;
    private bool _likeChanging;
    private bool _showPending;
    private bool _ready;
    private bool _pageAnnounced;

    internal bool CanSpeak => _ready && _tabs!.CanSpeak(LobbyV2Manager.Mode.Info);

    public void Initialize(LobbyTabsAccessibilityHandler tabs, SocialMediaPanel panel)
    {
        _tabs = tabs;
        _panel = panel;
        // A missing header key ends Initialize here with a partial header, leaving _input null, so
        // DetailSelected later reports it instead of enabling comment reading.
        foreach (var key in new[]
        {
            "Id_SocialMedia_OfficialAccount", "Id_SocialMedia_Profile", "Id_SocialMedia_OnlineState_Online",
            "Id_CurrentTotalPopularity"
        })
        {
            var text = UiText.FindLocalized(panel, key);
            if (text == null)
            {
                return;
            }

            _header.Add(text);
        }

        if (panel.totalLikeCountText == null)
        {
            UiText.Missing(panel, "totalLikeCountText");
            return;
        }

        _header.Add(panel.totalLikeCountText);
        var newest = UiText.FindLocalized(panel, "Id_SocialMedia_Newest");
        if (newest == null)
        {
            return;
        }

        _header.Add(newest);
        _input = new CommentReadingInputHandler(this);
    }

    public void BeginShow()
    {
        ClearDetail();
        _ready = false;
        _showPending = true;
        _pageAnnounced = false;
        _focusedPost = null;
    }

    public void NativeTotalUpdated(bool isShow)
    {
        // Only the first show-type update after BeginShow counts. Later updates and hide updates
        // are ignored because _showPending is cleared.
        if (!isShow || !_showPending)
        {
            return;
        }

        _showPending = false;
        _ready = true;
        if (_pageAnnounced && CanSpeak)
        {
            Speak(PageContent());
        }
    }

    public string PageContent()
    {
        var lines = new List<string>();
        foreach (var text in _header)
            if (text == null)
            {
                UiText.Missing(_panel!, "Destroyed social header");
            }
            else if (text.gameObject.activeInHierarchy && !string.IsNullOrWhiteSpace(text.text))
            {
                lines.Add(RenderedText.Read(text));
            }

        // The focused post's full description follows the header lines.
        if (_focusedPost != null)
        {
            lines.Add(_focusedPost.Describe());
        }

        return UiText.Join([.. lines]);
    }

    public string PageEntered()
    {
        _pageAnnounced = true;
        return _ready ? PageContent() : string.Empty;
    }

    public void PostFocused(PostAnnouncementHandler post, Button button)
    {
        _focusedPost = post;
        // The focused post is recorded even when speech is suppressed, including during a like
        // change, so later PageContent calls still include it.
        if (!CanSpeak || _likeChanging)
        {
            return;
        }

        // A null button reads the whole post, the like button reads the like state and count, and
        // any other button reads the comment count.
        var text = button == null
            ? post.Describe()
            : button == post.LikeButton
                ? post.DescribeLike()
                : post.DescribeComments();
        // Focusing the like button of a post that is not the open detail post is stored rather
        // than spoken. DetailSelected speaks the stored text together with the hint once that
        // post's detail opens.
        if (button == post.LikeButton && _detailPost != post)
        {
            _pendingDetailPost = post;
            _pendingDetailText = text;
        }
        else
        {
            Speak(text);
        }
    }

    public void DetailSelected(PostAnnouncementHandler post)
    {
        if (post == null)
        {
            UiText.Missing(_panel!, "Native selected post observer");
            return;
        }

        // opened is true only when a different post becomes the detail post. Selecting the same
        // post again keeps its comment position and speaks nothing.
        var opened = _detailPost != post;
        if (opened)
        {
            post.ResetComments();
        }

        _detailPost = post;
        if (_input is null)
        {
            UiText.Missing(_panel!, "CommentReadingInputHandler");
            return;
        }

        _input.Enable();
        if (opened && CanSpeak)
        {
            // If no matching pending text was stored for this post, the opening is reported and
            // nothing is spoken, though the comment input stays enabled.
            if (_pendingDetailPost != post)
            {
                UiText.Missing(_panel!, "Native post detail focus announcement");
                return;
            }

            var text = UiText.Join(_pendingDetailText!, Loc.Get(ModMessage.CommentReadingHint));
            _pendingDetailPost = null;
            _pendingDetailText = null;
            Speak(text);
        }
    }

    public void ClearDetail()
    {
        if (_input is not null)
        {
            _input.Disable();
        }

        // Resetting the comment position means the next opening of this post starts again from its
        // first or last comment.
        if (_detailPost != null)
        {
            _detailPost.ResetComments();
        }

        _detailPost = _pendingDetailPost = null;
        _pendingDetailText = null;
    }

    public void Hidden()
    {
        ClearDetail();
        _ready = false;
        _showPending = false;
        _pageAnnounced = false;
    }

    public void ReadComment(int direction)
    {
        // Comment keys act only while speech is allowed, the panel has a selection and a detail
        // post is open. They are also ignored whenever the selected object lies inside a
        // TMP_InputField.
        if (!CanSpeak || !_panel!.HasSelection || _detailPost == null)
        {
            return;
        }

        var controlObject = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
        if (controlObject != null && controlObject.GetComponentInParent<TMP_InputField>() != null)
        {
            return;
        }

        _detailPost.ReadComment(direction);
    }

    public void BeginLikeChange()
    {
        // BeginLikeChange and LikeChanged bracket a like toggle. Focus announcements are muted in
        // between, then the new like state is spoken.
        _likeChanging = true;
    }

    public void LikeChanged(PostAnnouncementHandler post)
    {
        _likeChanging = false;
        if (CanSpeak)
        {
            Speak(post.DescribeLike());
        }
    }

    public void Speak(string text)
    {
        if (CanSpeak)
        {
            _tabs!.Speak(text);
        }
    }

    public void Unbind()
    {
        // Once _input is disposed and set to null, DetailSelected reports it missing instead of
        // enabling it.
        if (_input is not null)
        {
            _input.Dispose();
            _input = null;
        }
    }

    private void OnDestroy()
    {
        Unbind();
    }
}
