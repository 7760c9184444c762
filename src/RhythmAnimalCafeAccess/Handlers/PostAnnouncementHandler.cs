/*
 * Holds one social-media post's texts, like and comment buttons, run data and comment sources, and
 * builds spoken descriptions from them for the owning SocialMediaAccessibilityHandler. Initialize
 * resets all state and, only if every control is present, collects the CommentAnnouncementHandler
 * of each comment view. ReadComment steps through the comments that are active in the hierarchy
 * and remembers its position in _commentIndex until ResetComments. Focus changes are passed up to
 * the owner, which decides what gets spoken.
 */
using GameLobbyV2;
using RhythmAnimalCafeAccess.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RhythmAnimalCafeAccess.Handlers;

public sealed class PostAnnouncementHandler : MonoBehaviour
{
    private readonly List<CommentAnnouncementHandler> _comments = [];
    private SocialMediaAccessibilityHandler? _owner;
    private TMP_Text? _user, _body, _likeCount, _commentCount;
    private PostRunData? _data;
    /// <summary>
    /// -1 means no comment has been read yet, so ReadComment starts at the first or last visible
    /// comment depending on direction.
    /// </summary>
    private int _commentIndex = -1;

    internal Button? LikeButton { get; private set; }
    internal Button? CommentButton { get; private set; }

    public void Initialize(SocialMediaAccessibilityHandler owner, TMP_Text? user, TMP_Text? body, TMP_Text? likeCount,
        TMP_Text? commentCount, Button? like, Button? comment, PostRunData? data, List<CommentView> comments)
    {
        _owner = owner;
        _user = user;
        _body = body;
        _likeCount = likeCount;
        _commentCount = commentCount;
        LikeButton = like;
        CommentButton = comment;
        _data = data;
        _commentIndex = -1;
        _comments.Clear();
        // If any control, the data or the list is missing, the comment list stays empty and
        // ReadComment only speaks the comment count.
        if (user == null || body == null || likeCount == null || commentCount == null || like == null ||
            comment == null || data is null || comments is null)
        {
            UiText.Missing(this, "Native post controls/data/comments");
            return;
        }

        // Null views and views without a CommentAnnouncementHandler are reported and skipped, so
        // indices in _comments need not match indices in the native list.
        foreach (var native in comments)
            if (native == null)
                UiText.Missing(this, "Native comment view");
            else
            {
                var source = native.GetComponent<CommentAnnouncementHandler>();
                if (source == null)
                    UiText.Missing(native, "CommentAnnouncementHandler");
                else
                    _comments.Add(source);
            }
    }

    public string Describe()
    {
        return UiText.Join(RenderedText.Read(_user), RenderedText.Read(_body), DescribeLike(), DescribeComments());
    }

    public string DescribeLike()
    {
        if (_data is null)
        {
            UiText.Missing(this, "PostRunData");
            return string.Empty;
        }

        // The Unlike label is used only when the post is liked and IsUnlike is false; otherwise
        // the Like label is used. Either label is followed by the like count.
        return UiText.Join(Loc.Get(_data.IsLiked && !_data.IsUnlike ? ImageDescription.Unlike : ImageDescription.Like),
            UiText.Read(_likeCount));
    }

    public string DescribeComments()
    {
        return UiText.Join(Loc.Get(ImageDescription.Comments), UiText.Read(_commentCount));
    }

    public void Focused(Button button)
    {
        _owner!.PostFocused(this, button);
    }

    public void ReadComment(int direction)
    {
        if (_comments.Count == 0)
        {
            _owner!.Speak(DescribeComments());
            return;
        }

        // first and last bound the range of live, active comments. Inactive comments between them
        // are skipped by the stepping loop below.
        var first = -1;
        var last = -1;
        for (var i = 0; i < _comments.Count; i++)
        {
            var source = _comments[i];
            if (source == null)
            {
                UiText.Missing(this, "Destroyed comment source");
                continue;
            }

            if (!source.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (first < 0)
            {
                first = i;
            }

            last = i;
        }

        if (first < 0)
        {
            _owner!.Speak(DescribeComments());
            return;
        }

        // Example: comments 0 to 3 with 1 inactive, _commentIndex 0 and direction +1. Then first=0
        // and last=3, current starts at 0, the loop skips 1 and picks 2. At index 3 with +1
        // nothing is found and comment 3 is repeated. With _commentIndex -1, direction 0 or below
        // starts at last.
        var current = _commentIndex >= first && _commentIndex <= last ? _commentIndex : direction > 0 ? first : last;
        if (_commentIndex >= first && _commentIndex <= last)
            for (var next = _commentIndex + direction; next >= first && next <= last; next += direction)
                if (_comments[next] != null && _comments[next].gameObject.activeInHierarchy)
                {
                    current = next;
                    break;
                }

        _commentIndex = current;
        _owner!.Speak(_comments[current].Describe());
    }

    public void ResetComments()
    {
        _commentIndex = -1;
    }
}
