/*
 * Holds a TMP text from Initialize and returns its rendered content through RenderedText.Read in
 * Describe.
 */
using RhythmAnimalCafeAccess.Core;
using TMPro;
using UnityEngine;

namespace RhythmAnimalCafeAccess.Handlers
{
    public sealed class CommentAnnouncementHandler : MonoBehaviour
    {
        private TMP_Text _text;

        public void Initialize(TMP_Text text) { _text = text; }
        public string Describe() { return RenderedText.Read(_text); }
    }
}
