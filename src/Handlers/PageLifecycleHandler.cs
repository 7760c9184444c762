/*
 * Tracks Unity scene loads, unloads and active-scene changes, keeping a name and path per scene
 * handle. It writes sequence-numbered log lines and can speak page names. Initialize subscribes to
 * SceneManager events and then snapshots scenes that are already loaded, raising SceneAvailable
 * for each one. Subscribers must therefore attach before Initialize to see those scenes. Dispose
 * unsubscribes and clears the record, and RecordObject lets other code log a component and
 * optionally speak it.
 */
using System;
using System.Collections.Generic;
using RhythmAnimalCafeAccess.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RhythmAnimalCafeAccess.Handlers
{
    /// <summary>
    /// Records native Unity scene and panel lifecycle identities. Log writes are gated by DebugLogger;
    /// screen announcements and scene callbacks remain active independently of that setting.
    /// </summary>
    public sealed class PageLifecycleHandler : IDisposable
    {
        /// <summary>
        /// When false, Announce returns at once. The error paths that call ScreenReader.Say
        /// directly still speak.
        /// </summary>
        private readonly bool _speakPageNames;
        /// <summary>
        /// Keyed by scene handle. RecordScene adds or refreshes entries and OnSceneUnloaded removes
        /// them, and it needs the entry to be present.
        /// </summary>
        private readonly Dictionary<int, SceneIdentity> _scenes = new Dictionary<int, SceneIdentity>();
        public event Action<Scene> SceneAvailable;
        /// <summary>
        /// Incremented only when a line is actually written, so sequence numbers count logged
        /// lines, not events.
        /// </summary>
        private long _sequence;

        public PageLifecycleHandler(bool speakPageNames)
        {
            _speakPageNames = speakPageNames;
        }

        public void Initialize()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
            var active = SceneManager.GetActiveScene();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (!scene.isLoaded) continue;
                // In the startup snapshot, only the active scene is announced. The other loaded
                // scenes are just recorded.
                RecordScene("SceneSnapshot", scene, "active=" + (scene.handle == active.handle), scene.handle == active.handle);
                // The event is copied to a local before the null check so a handler removed in
                // between cannot cause a null call.
                var available = SceneAvailable;
                if (available != null) available(scene);
            }
        }
        public void RecordObject(string trigger, UnityEngine.Component component, string state, bool announce = false, string spokenIdentifier = null)
        {
            if (component == null)
            {
                DebugLogger.Error("Lifecycle source component is missing for trigger=" + Quote(trigger));
                // With no component, the trigger string itself is used as the localization key for
                // speech.
                ScreenReader.Say(Loc.Get(trigger));
                return;
            }

            var instance = component.gameObject;
            // Checked here as well as in Write so that the transform walk in ObjectPath is skipped
            // when logging is off.
            if (DebugLogger.Enabled)
                Write(trigger, instance.scene, instance.name, ObjectPath(instance.transform), component.GetType().FullName, component.GetInstanceID(), state);
            // spokenIdentifier, when given, replaces the object name as the localization key
            // passed to Announce.
            if (announce) Announce(spokenIdentifier == null ? instance.name : spokenIdentifier);
        }

        public void Dispose()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            _scenes.Clear();
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            RecordScene("SceneLoaded", scene, "mode=" + mode, true);
            var available = SceneAvailable;
            if (available != null) available(scene);
        }

        private void OnSceneUnloaded(Scene scene)
        {
            SceneIdentity identity;
            // A scene that was never recorded, for example one rejected as invalid, is reported
            // and spoken instead of logged.
            if (!_scenes.TryGetValue(scene.handle, out identity))
            {
                DebugLogger.Error("Unloaded scene was not observed: handle=" + scene.handle);
                ScreenReader.Say(Loc.Get("sceneUnloaded"));
                return;
            }
            // The stored identity supplies the name and path for the log line, and the entry is
            // removed only after writing.
            Write("SceneUnloaded", scene.handle, identity.Name, identity.Name, identity.Path, typeof(Scene).FullName, scene.handle, string.Empty);
            _scenes.Remove(scene.handle);
        }

        private void OnActiveSceneChanged(Scene previous, Scene current)
        {
            // Active-scene changes refresh the record without speaking. The previous scene appears
            // only as its handle in the state text.
            RecordScene("ActiveSceneChanged", current, "previousHandle=" + previous.handle, false);
        }

        private sealed class SceneIdentity
        {
            internal readonly string Name;
            internal readonly string Path;

            internal SceneIdentity(Scene scene)
            {
                Name = scene.name;
                Path = scene.path;
            }
        }

        private void RecordScene(string trigger, Scene scene, string state, bool announce)
        {
            // Invalid scenes never enter _scenes, so a later unload of the same handle takes the
            // "not observed" path.
            if (!scene.IsValid())
            {
                DebugLogger.Warning("Native scene event has no valid scene: trigger=" + Quote(trigger) + " handle=" + scene.handle);
                ScreenReader.Say(Loc.Get(trigger));
                return;
            }
            var identity = new SceneIdentity(scene);
            // The indexer overwrites an existing entry, so an active-scene change for an already
            // loaded scene refreshes it instead of throwing.
            _scenes[scene.handle] = identity;
            Write(trigger, scene, identity.Name, identity.Path, typeof(Scene).FullName, scene.handle, state);
            // A scene with an empty name is recorded but not spoken.
            if (announce && !string.IsNullOrEmpty(identity.Name)) Announce(identity.Name);
        }

        private void Write(string trigger, Scene scene, string name, string path, string sourceType, int sourceId, string state)
        {
            Write(trigger, scene.handle, scene.name, name, path, sourceType, sourceId, state);
        }

        private void Write(string trigger, int sceneHandle, string sceneName, string name, string path, string sourceType, int sourceId, string state)
        {
            // Returning before the increment keeps sequence numbers continuous across periods when
            // logging is switched off.
            if (!DebugLogger.Enabled) return;
            _sequence++;
            DebugLogger.Info(
                "[Page] sequence=" + _sequence + " trigger=" + Quote(trigger) +
                " scene=" + Quote(sceneName) + " " +
                "sceneHandle=" + sceneHandle + " name=" + Quote(name) +
                " path=" + Quote(path) + " component=" + Quote(sourceType) +
                " instance=" + sourceId + " state=" + Quote(state));
        }
        private void Announce(string sourceIdentifier)
        {
            if (!_speakPageNames) return;
            if (string.IsNullOrEmpty(sourceIdentifier))
            {
                DebugLogger.Error("The observed lifecycle source has an empty runtime identifier.");
                ScreenReader.Say(Loc.Get("name"));
                return;
            }
            ScreenReader.Say(Loc.Get(sourceIdentifier));
        }

        /// <summary>
        /// Walks from the object up to its root and then reverses, so a Button under Panel under
        /// Canvas gives "Canvas/Panel/Button".
        /// </summary>
        private static string ObjectPath(Transform current)
        {
            var segments = new List<string>();
            while (current != null)
            {
                segments.Add(current.name);
                current = current.parent;
            }
            segments.Reverse();
            return string.Join("/", segments.ToArray());
        }

        private static string Quote(string value)
        {
            // A null value throws, so every field passed to Write must be non-null.
            if (value == null) throw new ArgumentNullException("value");
            // Backslashes are escaped first so the backslashes added for quotes and line breaks
            // are not doubled. For example, a"b becomes "a\"b".
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n") + "\"";
        }
    }
}
