/*
 * Speaks one TMP label's full text whenever TextWritten is called while the owner and the label's
 * object are active, and releases it on destroy.
 */
using RhythmAnimalCafeAccess.Core;
using TMPro;
using UnityEngine;

namespace RhythmAnimalCafeAccess.Handlers
{
    public sealed class NativeTextWriteHandler : MonoBehaviour
    {
        private UiAccessibilityHandler _owner;
        private TMP_Text _text;
        public void Initialize(UiAccessibilityHandler owner, TMP_Text text) { _owner = owner; _text = text; }
        public void TextWritten() { if (_owner.IsActive && gameObject.activeInHierarchy) _owner.SpeakText(UiText.Read(_text)); }
        private void OnDestroy() { if (_owner != null) _owner.Release(this, _text); }
    }
}
