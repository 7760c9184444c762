/*
 * Speaks each dialogue line once a typewriter shows it, prefixed by the speaker name when a
 * speaker delegate was given. TextShown reads the parsed text from the typewriter's TMP_Text
 * rather than the source string passed in, then localizes it. The result goes to the speech sink
 * set through SetSpeechSink, or to the owner's SpeakText when no sink is set.
 */
using System;
using Febucci.UI.Core;
using RhythmAnimalCafeAccess.Core;
using TMPro;
using UnityEngine;

namespace RhythmAnimalCafeAccess.Handlers;

public sealed class DialogueAnnouncementHandler : MonoBehaviour
{
    private UiAccessibilityHandler _owner;
    private Component _source;
    private Func<string> _speaker;
    private TypewriterCore _typewriter;
    private TMP_Text _text;
    private Action<string> _speechSink;

    public void Initialize(UiAccessibilityHandler owner, Component source, TypewriterCore typewriter, Func<string> speaker)
    {
        _owner = owner;
        _source = source;
        _typewriter = typewriter;
        _text = typewriter.GetComponent<TMP_Text>();
        if (_text == null) UiText.Missing(typewriter, "TMP_Text");
        _speaker = speaker;
    }

    internal void SetSpeechSink(Action<string> speechSink)
    {
        _speechSink = speechSink;
    }

    public void TextShown(string sourceText)
    {
        // The source string only gates the call: empty input, an inactive source object or an
        // inactive owner produce no speech.
        if (!_owner.IsActive || !_source.gameObject.activeInHierarchy || string.IsNullOrEmpty(sourceText)) return;
        var animator = _typewriter.TextAnimator;
        if (animator == null) { UiText.Missing(_typewriter, "TextAnimator"); return; }
        if (_text == null) { UiText.Missing(_typewriter, "TMP_Text"); return; }
        var parsed = RenderedText.ReadParsed(_text);
        if (string.IsNullOrWhiteSpace(parsed)) return;
        var spoken = UiText.Join(_speaker == null ? null : _speaker(), Loc.Get(parsed));
        if (_speechSink != null) _speechSink(spoken); else _owner.SpeakText(spoken);
    }

    private void OnDestroy()
    {
        if (_owner != null) _owner.Release(this);
    }
}
