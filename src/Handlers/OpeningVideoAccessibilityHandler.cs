/*
 * Speaks described narration cues during the opening video by listening to the VideoPlayer's
 * frame-ready events. Initialize copies each catalog cue's frame into a NarrationFrameCursor,
 * hooks FrameReady and turns frame-ready events on while saving the player's previous setting.
 * Unbind detaches and restores that setting. Each delivered frame goes to the cursor, and a
 * non-negative index picks the cue whose localized text is spoken.
 */
using RhythmAnimalCafeAccess.Core;
using UnityEngine;
using UnityEngine.Video;

namespace RhythmAnimalCafeAccess.Handlers
{
    public sealed class OpeningVideoAccessibilityHandler : MonoBehaviour
    {
        private UiAccessibilityHandler _owner;
        private VideoPlayer _player;
        private NarrationFrameCursor _cursor;
        private bool _originalFrameEvents;
        private bool _bound;

        public void Initialize(UiAccessibilityHandler owner, VideoPlayer player)
        {
            _owner = owner;
            _player = player;
            // Frames keep catalog order, so an index from the cursor maps straight back into Cues.
            var frames = new long[OpeningNarrationCatalog.Cues.Count];
            for (int i = 0; i < frames.Length; i++) frames[i] = OpeningNarrationCatalog.Cues[i].Frame;
            _cursor = new NarrationFrameCursor(frames);
            // Saved so that Unbind can put the player back as it was.
            _originalFrameEvents = player.sendFrameReadyEvents;
            player.frameReady += FrameReady;
            // Unity raises frameReady only while sendFrameReadyEvents is true.
            player.sendFrameReadyEvents = true;
            _bound = true;
            DebugLogger.Info("[OpeningDescription] Native frame listener attached; cues=" + frames.Length);
            Main.Pages.RecordObject("OpeningDescriptionAttached", player, "FrameReady", false);
        }

        public void Unbind()
        {
            // The flag makes a second call, such as OnDestroy after an explicit Unbind, do
            // nothing.
            if (!_bound) return;
            _bound = false;
            if (_player != null)
            {
                _player.frameReady -= FrameReady;
                _player.sendFrameReadyEvents = _originalFrameEvents;
            }
            DebugLogger.Info("[OpeningDescription] Native frame listener detached.");
        }

        private void FrameReady(VideoPlayer player, long frame)
        {
            // Frames from any other player, or frames arriving after unbinding, are ignored.
            if (!_bound || !_owner.IsActive || player != _player) return;
            var index = _cursor.Advance(frame);
            // A negative index means that no cue is due at this frame.
            if (index < 0) return;
            var cue = OpeningNarrationCatalog.Cues[index];
            var text = Loc.Get(cue);
            // Cues with no usable localized text are skipped without speaking.
            if (string.IsNullOrWhiteSpace(text)) return;
            DebugLogger.Info("[OpeningDescription] cue=" + cue.Id + " authoredFrame=" + cue.Frame + " deliveredFrame=" + frame);
            _owner.SpeakText(text);
        }

        private void OnDestroy() { Unbind(); if (_owner != null) _owner.Release(this); }
    }
}
