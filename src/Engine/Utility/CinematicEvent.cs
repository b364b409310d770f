/*
 * Plays a scripted cutscene. A text script has its map_text phrases replaced, is parsed into a
 * queue of tagged events with string attributes, and is then run one event at a time by a
 * component placed on its own GameObject, which persists across scene loads. Update keeps taking
 * events while _readyForNextEvent is set. Each handler either sets that flag itself for instant
 * actions, or leaves it clear until a timer, dialog, HUD message or Next call sets it. The
 * observer set by PlayCinematicEvent receives progress messages and finally OnDone, after which
 * the object destroys itself. PlayCinematicEvent must set _observer and _events before the first
 * Update, since both are dereferenced there.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Engine.Dialog;
using Engine.Audio;
using Engine.Messaging;
using Engine.Utility;
using Engine.Cameras;

namespace Engine.Utility {
    public class CinematicEvent : MonoBehaviour, IMessageReceiver {
        /// <summary>
        /// Receives every outgoing message, including forwarded dialog messages and OnDone. It is
        /// assigned only in PlayCinematicEvent.
        /// </summary>
        IMessageReceiver _observer;
        /// <summary>
        /// Events still to play, in order, with index 0 next. SkipEntireEvent trims or clears it,
        /// and _OnTruncatedText inserts pages at the front.
        /// </summary>
        List<EventData> _events = new List<EventData>();
        /// <summary>
        /// The event taken most recently by _NextEvent. Next, _SpeedUp and _OnTruncatedText read
        /// its tag and attributes, and it stays set after the queue empties.
        /// </summary>
        EventData _currEvent;
        /// <summary>
        /// Dialog that chat events write into. It can still refer to a dialog that was closed,
        /// until a chat without an id opens a new box because this one is no longer in
        /// _openDialogs.
        /// </summary>
        ChatDialog _currentDialog;
        /// <summary>
        /// Open dialogs keyed by the chat id attribute. A chat with the close attribute or a call
        /// to CloseDialogs removes entries.
        /// </summary>
        Dictionary<int, ChatDialog> _openDialogs = new Dictionary<int, ChatDialog>();
        /// <summary>
        /// -1 means no default dialog type yet. The first chat's dialog_type or a dialog_type tag
        /// sets it, and chats without their own dialog_type use it when a box must be opened.
        /// </summary>
        int _defaultDialogType = -1;
        /// <summary>
        /// Timer started by _Wait. It is cancelled when a new wait replaces it or a speed-up cuts
        /// it short, and it is set back to null when OnWaitDone arrives.
        /// </summary>
        TimerManager.Timer _waitTimer;
        /// <summary>
        /// Audio started here. Entries are removed when their controller reports OnClipDone.
        /// </summary>
        List<AudioController> _playingAudio = new List<AudioController>();
        /// <summary>
        /// Set by each _Wait from its disableSkip argument. _SpeedUp cancels the wait timer only
        /// while this is true.
        /// </summary>
        bool _canSkip = true;
        /// <summary>
        /// Handshake between handlers and Update. True means the current event is finished, and
        /// Update then takes the next one in the same frame.
        /// </summary>
        bool _readyForNextEvent = true;
        /// <summary>
        /// True after a chat end or an input wait. Next then advances the queue instead of speeding
        /// up.
        /// </summary>
        bool _isWaitingForInput;
        /// <summary>
        /// Set when the player presses Next during a skippable chat or wait. While it is set, every
        /// later skippable wait finishes at once. Opening a dialog or passing an end text clears
        /// it.
        /// </summary>
        bool _isSpeedingUp;
        /// <summary>
        /// Set by a full skip. It blocks a second skip and is reported to the observer in OnDone.
        /// </summary>
        bool _skippedEntireEvent;
        bool _canSkipEntireEvent = true;
        /// <summary>
        /// Cleared by a disable_skip tag. From then on, non-end chats are given disable_skip and
        /// _SpeedUp refuses to act.
        /// </summary>
        bool _globalCanSkip = true;
        /// <summary>
        /// Enabled by an EnableCouchSkip tag. The first SkipEntireEvent after that jumps past the
        /// next Couch tag instead of ending the scene.
        /// </summary>
        bool _canCouchSkip;
        /// <summary>
        /// Marks that the couch jump was used, so a second skip request ends the scene normally.
        /// </summary>
        bool _skippedCouchSkip;

        /// <summary>
        /// Observers compare these message names by string value. OnWaitDone is private because
        /// only this class's own timers send it. OnChatEnd is used both as a timer message and as a
        /// message forwarded to the observer.
        /// </summary>
        public static string OnDone = "CinematicEvent.OnDone";
        public static string OnChatEnd = "CinematicEvent.OnChatEnd";
        public static string OnProcessEvent = "CinematicEvent.OnProcessEvent";
        public static string OnSkippedEntireEvent = "CinematicEvent.OnSkippedEntireEvent";
        public static string OnNextAfterEndText = "CinematicEvent.OnNextAfterEndText";
        static string OnWaitDone = "CinematicEvent.OnWaitDone";

        /// <summary>
        /// Reports false until the first event has been taken, because _currEvent is still null
        /// then. A disable_skip_entire_event tag sets the backing field to false.
        /// </summary>
        public bool CanSkipEntireEvent {
            get {
                return _canSkipEntireEvent && _currEvent != null;
            }
            set {
                _canSkipEntireEvent = value;
            }
        }

        /// <summary>
        /// Enum names are compared as strings against parsed keys and tags, so each member name is
        /// the literal word used in scripts. The parser lowercases most keys, so names must stay
        /// lowercase to match.
        /// </summary>
        public enum AudioAttributes {
            name,
            wait_til_done,
            disable_skip,
            loop,
            stop,
            fade_out,
            volume,
        }

        /// <summary>
        /// Keys of chat tags. dialog_type and disable_skip are also accepted as tag names on their
        /// own in _ProcessEvent.
        /// </summary>
        public enum ChatAttributes {
            dialog_type,
            id,
            speed,
            speak,
            text,
            end,
            close,
            disable_skip,
            clear,
            snap_open,
            snap_text,
        }

        public enum FadeAttributes {
            fade_in,
            fade_out,
            duration,
            wait_til_done,
            depth,
            target_fade,
        }

        public enum HudAttributes {
            show_collected_notes,
            hide_collected_notes,
            hide,
            hide_hearts_pp,
        }

        /// <summary>
        /// num_loops is read by _ProcessIntroLoopAudio, and intro and loop take '|'-separated clip
        /// lists.
        /// </summary>
        public enum IntroLoopAttributes {
            intro,
            loop,
            num_loops,
        }

        public enum LoadPrefabAttributes {
            file_location,
        }

        /// <summary>
        /// Also used for the player tag, which accepts position, enable, disable and is_flipped.
        /// </summary>
        public enum ObjectAttributes {
            name,
            enable,
            disable,
            enable_script,
            disable_script,
            position,
            rotation,
            scale,
            play_animation,
            parent,
            is_flipped,
        }

        public enum PlayerAttributes {
            move_right,
            move_left,
            jump,
            stop_moving,
        }

        public enum SwitchCameraAttributes {
            node,
            teleport,
            duration,
        }

        /// <summary>
        /// A tag not listed here is not handled by _ProcessEvent, but the observer still receives
        /// it through OnProcessEvent. map_text is consumed by _HandleReplacePhrases before parsing
        /// and never reaches the queue.
        /// </summary>
        public enum TagType {
            map_text,
            chat,
            play_audio,
            edit_audio,
            intro_loop_audio,
            wait,
            game_object,
            fade,
            player,
            load_prefab,
            disable_skip_entire_event,
            switch_camera,
            hud,
            tween_camera_background,
            tween_light_color,
        }

        public enum TweenCameraBackgroundAttributes {
            duration,
            to,
        }

        public enum TweenLightColorAttributes {
            name,
            duration,
            to,
        }

        public enum WaitAttributes {
            input,
            duration,
            disable_skip,
        }

        /// <summary>
        /// One parsed script step. Flag attributes are stored with an empty value. A tag written
        /// without a colon still gets one attribute whose key is the empty string.
        /// </summary>
        public class EventData {
            public string tag;
            public Dictionary<string, string> attributes = new Dictionary<string, string>();
        }

        /// <summary>
        /// Runs handlers back to back within one frame for as long as each one sets the flag again,
        /// so a run of instant events finishes in a single frame. The flag is cleared before each
        /// call, so a handler that waits ends the loop. _Done also ends it, because Destroy only
        /// takes effect later.
        /// </summary>
        void Update() {
            while (_readyForNextEvent) {
                _readyForNextEvent = false;
                _NextEvent();
            }
        }

        /// <summary>
        /// While waiting for input, a press advances the queue unless the current chat has
        /// disable_skip. A press on a chat end also clears the box, resets speed-up and tells the
        /// observer. When not waiting, a press speeds up the current chat or wait. It does nothing
        /// if a speed-up is already active.
        /// </summary>
        public void Next() {
            if (_isWaitingForInput) {
                if (_currEvent != null && _currEvent.tag == TagType.chat.ToString()) {
                    if (_currEvent.attributes.ContainsKey(ChatAttributes.disable_skip.ToString())) {
                        return;
                    }
                    else if (_currEvent.attributes.ContainsKey(ChatAttributes.end.ToString())) {
                        _isSpeedingUp = false;
                        _currentDialog.ClearChat();
                        _currentDialog.SpeedUp(false);
                        _observer.OnMessage(OnNextAfterEndText, null);
                    }
                }
                _isWaitingForInput = false;
                _readyForNextEvent = true;
            }
            else if (!_isSpeedingUp && _currEvent != null) {
                _SpeedUp();
            }
        }

        /// <summary>
        /// If couch skip is enabled and unused, events up to and including the next "Couch" tag are
        /// dropped and play continues; for example, [chat, wait, Couch, chat2] leaves [chat2].
        /// Otherwise the observer is told, the queue is cleared, and a fade-out that waits for its
        /// default 1-second duration is queued when fadeOut is true. Setting the flag makes Update
        /// move on right away, ending the scene or running the fade.
        /// </summary>
        public void SkipEntireEvent(bool fadeOut = false) {
            if (!_skippedEntireEvent && CanSkipEntireEvent) {
                if (_canCouchSkip && !_skippedCouchSkip) { // continue, just remove all but next event after couch
                    _skippedCouchSkip = true;
                    if (_events.Count > 0) {
                        // The loop stops at the last event, so with no "Couch" tag left the whole
                        // queue is dropped and the scene ends.
                        while (_events.Count > 1 && _events[0].tag != "Couch") {
                            _events.RemoveAt(0);
                        }
                        _events.RemoveAt(0); // remove the Couch event
                    }
                    _readyForNextEvent = true;
                    return;
                }
                _observer.OnMessage(OnSkippedEntireEvent, this);
                _skippedEntireEvent = true;
                _readyForNextEvent = true;
                _events.Clear();
                if (fadeOut) {
                    EventData e = new EventData();
                    e.tag = TagType.fade.ToString();
                    e.attributes.Add(FadeAttributes.fade_out.ToString(), string.Empty);
                    e.attributes.Add(FadeAttributes.wait_til_done.ToString(), string.Empty);
                    _events.Add(e);
                }
            }
        }

        /// <summary>
        /// Lets outside code release a step that a handler left waiting, such as an unknown tag
        /// handled by the observer.
        /// </summary>
        public void ReadyForNextEvent() {
            _readyForNextEvent = true;
        }

        /// <summary>
        /// The map is cleared either way, so the next chat without an id opens a fresh box.
        /// _currentDialog is left pointing at the old dialog.
        /// </summary>
        public void CloseDialogs(bool animate) {
            foreach (KeyValuePair<int, ChatDialog> dialog in _openDialogs) {
                if (animate) {
                    dialog.Value.Close();
                }
                else {
                    DialogManager.GetInstance().DestroyDialog(dialog.Value);
                }
            }
            _openDialogs.Clear();
        }

        /// <summary>
        /// Central callback for dialogs, timers, audio and the HUD. OnDoneProcessingChat means the
        /// dialog finished its text, so playback advances. OnTruncatedText gives the pages of text
        /// that did not fit in the box. When OnWaitDone arrives during an input wait, it only
        /// clears the timer and leaves advancing to Next.
        /// </summary>
        public void OnMessage(string message, object data) {
            if (message == ChatDialog.OnDoneProcessingChat) {
                _readyForNextEvent = true;
                _observer.OnMessage(message, data);
            }
            else if (message == ChatDialog.OnCharacterSpeak) {
                _observer.OnMessage(message, data);
            }
            else if (message == ChatDialog.OnTruncatedText) {
                _OnTruncatedText(data as List<string>);
            }
            else if (message == OnWaitDone) {
                _waitTimer = null;
                if (!_isWaitingForInput) {
                    _readyForNextEvent = true;
                }
            }
            else if (message == AudioController.OnClipDone) {
                _playingAudio.Remove((AudioController)data);
            }
            else if (message == PlayerHUD.OnShowCollectedNotesDone) {
                _readyForNextEvent = true;
                // The subscription is made in _ProcessHud and dropped here, so only one HUD
                // completion is received per subscription.
                MessageSubscription.GetInstance().Unsubscribe(PlayerHUD.OnShowCollectedNotesDone, this);
            }
            else if (message == OnChatEnd) {
                _isWaitingForInput = true;
                _currentDialog.ChatEnd();
                _observer.OnMessage(OnChatEnd, null);
            }
        }

        void _Done() {
            // Sends the full-skip state to the observer; the second constructor argument is always
            // false here. Destroying the GameObject removes this component as well.
            _observer.OnMessage(OnDone, new CinemaState.CinemaStateData(_skippedEntireEvent, false));
            Destroy(gameObject);
        }

        void _NextEvent() {
            if (_events.Count == 0) {
                _Done();
                return;
            }
            // Remove deletes the first reference match, which is index 0, so this behaves as a pop
            // from the front.
            _currEvent = _events[0];
            _events.Remove(_currEvent);
            _ProcessEvent(_currEvent);
        }

        /// <summary>
        /// Dispatch compares tags as case-sensitive strings, because the parser never lowercases
        /// tags. Every event, including unknown ones, is sent to the observer as OnProcessEvent
        /// after its handler runs. An unknown tag leaves the flag clear, so playback halts until
        /// ReadyForNextEvent or another release.
        /// </summary>
        void _ProcessEvent(EventData e) {
            if (e.tag == TagType.chat.ToString()) {
                _ProcessChatEvent(e);
            }
            else if (e.tag == TagType.wait.ToString()) {
                _ProcessWaitEvent(e);
            }
            else if (e.tag == TagType.intro_loop_audio.ToString()) {
                _ProcessIntroLoopAudio(e);
            }
            else if (e.tag == TagType.play_audio.ToString()) {
                _ProcessAudio(e);
            }
            else if (e.tag == TagType.edit_audio.ToString()) {
                _ProcessEditAudio(e);
            }
            else if (e.tag == TagType.game_object.ToString()) {
                _ProcessObject(e);
            }
            else if (e.tag == TagType.fade.ToString()) {
                _ProcessFade(e);
            }
            else if (e.tag == TagType.player.ToString()) {
                _ProcessPlayer(e);
            }
            else if (e.tag == TagType.load_prefab.ToString()) {
                _ProcessLoadPrefabEvent(e);
            }
            else if (e.tag == TagType.switch_camera.ToString()) {
                _ProcessSwitchCameraEvent(e);
            }
            else if (e.tag == TagType.hud.ToString()) {
                _ProcessHud(e);
            }
            else if (e.tag == TagType.tween_camera_background.ToString()) {
                _ProcessTweenCameraBackground(e);
            }
            else if (e.tag == TagType.tween_light_color.ToString()) {
                _ProcessTweenLightColor(e);
            }
            else if (e.tag == ChatAttributes.dialog_type.ToString()) {
                _SetDefaultDialogType(e);
            }
            else if (e.tag == TagType.disable_skip_entire_event.ToString()) {
                CanSkipEntireEvent = false;
                _readyForNextEvent = true;
            }
            else if (e.tag == ChatAttributes.disable_skip.ToString()) {
                _globalCanSkip = false;
                _readyForNextEvent = true;
            }
            else if (e.tag.Contains("Couch")) {
                _readyForNextEvent = true;
                if (e.tag == "EnableCouchSkip") {
                    _canCouchSkip = true;
                }
            }
            _observer.OnMessage(OnProcessEvent, e);
        }

        void _ProcessChatEvent(EventData e) {
            // Under a global disable_skip, the disable_skip flag is written into the event itself.
            // Next, _SpeedUp and _OnTruncatedText then treat it as unskippable. End chats are left
            // alone so they still wait for input.
            if (!_globalCanSkip && 
                !e.attributes.ContainsKey(ChatAttributes.disable_skip.ToString()) &&
                !e.attributes.ContainsKey(ChatAttributes.end.ToString())
            ) {
                e.attributes.Add(ChatAttributes.disable_skip.ToString(), string.Empty);
            }
            // Until a default exists, a chat must carry dialog_type, and its value becomes the
            // default for later chats. For example, dialog_type=2 makes 2 the default. A value
            // that does not parse resets the default to -1, and the chat is dropped with an error.
            if (_defaultDialogType == -1) {
                string value;
                if (_FindAttribute(e, ChatAttributes.dialog_type.ToString(), out value)
                    && !int.TryParse(value, out _defaultDialogType)) {
                    _defaultDialogType = -1;
                }
                if (_defaultDialogType == -1) {
                    Debug.LogError("No dialog type specified - skipping chat event.  Solution: Add the 'dialog_type=int' attribute to the chat tag.");
                    _readyForNextEvent = true;
                    return;
                }
            }
            // An end chat shows nothing. It only starts the timer whose OnChatEnd message puts
            // playback into an input wait.
            if (e.attributes.ContainsKey(ChatAttributes.end.ToString())) {
                TimerManager.GetInstance().StartTimer(1.0f, this, OnChatEnd);
                return;
            }
            else if (!e.attributes.ContainsKey(ChatAttributes.text.ToString())) {
                _readyForNextEvent = true;
                return;
            }
            // A dialog_type on this event overrides the default, but only for a box opened by this
            // event. An existing box keeps its type.
            int dialogType = _defaultDialogType;
            string text;
            if (_FindAttribute(e, ChatAttributes.dialog_type.ToString(), out text)
                && !int.TryParse(text, out dialogType)) {
                Debug.LogWarning("There was a problem parsing the number in the dialog type; using default dialog_type instead.");
                dialogType = _defaultDialogType;
            }
            int id = 0;
            string rawId;
            // An id selects an existing box or opens a new one. Without an id, the current box is
            // reused while it is open, or a box with id 0 is opened. A malformed id leaves the
            // current box unchanged, which may be null.
            if (_FindAttribute(e, ChatAttributes.id.ToString(), out rawId)) {
                if (!int.TryParse(rawId, out id)) {
                    Debug.LogWarning("There was a problem parsing the number in the dialog id; using default 0 instead.");
                    id = 0;
                }
                else if (_openDialogs.ContainsKey(id)) {
                    _currentDialog = _openDialogs[id];
                }
                else {
                    _currentDialog = _OpenDialog(dialogType, id);
                }
            }
            else if (_currentDialog == null || !_openDialogs.ContainsValue(_currentDialog)) {
                _currentDialog = _OpenDialog(dialogType, id);
            }
            if (e.attributes.ContainsKey(ChatAttributes.close.ToString())) {
                // The loop stops right after Remove, because continuing to enumerate a Dictionary
                // after changing it throws.
                foreach (KeyValuePair<int, ChatDialog> dialog in _openDialogs) {
                    if (dialog.Value == _currentDialog) {
                        _openDialogs.Remove(dialog.Key);
                        break;
                    }
                }
                // The closed dialog stays as the current dialog, until a later chat event without
                // an id opens a new box in its place.
                _currentDialog.Close();
                _readyForNextEvent = true;
            }
            else {
                // Playback advances later, through OnDoneProcessingChat or the pages that come
                // from OnTruncatedText.
                _currentDialog.ProcessChatDialog(e);
            }
        }

        /// <summary>
        /// Accepts "wait:1.5" with a bare numeric key or "wait:duration=1.5", plus input and
        /// disable_skip flags. Any other key is parsed as a number. A bare [wait] has an empty key,
        /// which fails to parse, logs a warning and gives a zero-length wait.
        /// </summary>
        void _ProcessWaitEvent(EventData e) {
            bool disableSkip = false;
            float duration = 0f;
            bool waitForInput = false;
            foreach (KeyValuePair<string, string> attribute in e.attributes) {
                if (attribute.Key == WaitAttributes.disable_skip.ToString()) {
                    disableSkip = true;
                }
                else if (attribute.Key == WaitAttributes.input.ToString()) {
                    waitForInput = true;
                }
                else if (attribute.Key == WaitAttributes.duration.ToString()) {
                    if (!float.TryParse(attribute.Value, out duration)) {
                        duration = 0f;
                        Debug.LogWarning("Could not parse wait number: " + attribute.Value + " - Use 'wait'");
                    }
                }
                else if (!float.TryParse(attribute.Key, out duration)) {
                    duration = 0f;
                    Debug.LogWarning("Could not parse wait number: " + attribute.Key + " - Use 'wait'");
                }
            }
            _Wait(duration, waitForInput, disableSkip);
        }

        /// <summary>
        /// intro=a|b gives the intro list ["a","b"], and loop is split the same way. With stop
        /// present, the named audio is stopped instead. Either way, playback moves on at once.
        /// </summary>
        void _ProcessIntroLoopAudio(EventData e) {
            string audioName = string.Empty;
            List<string> introNames = new List<string>();
            List<string> loopNames = new List<string>();
            int numLoops = -1;
            bool stop = false;
            foreach (KeyValuePair<string, string> attribute in e.attributes) {
                if (attribute.Key == IntroLoopAttributes.intro.ToString()) {
                    string[] intro = attribute.Value.Split('|');
                    introNames.AddRange(intro);
                }
                else if (attribute.Key == IntroLoopAttributes.loop.ToString()) {
                    string[] loop = attribute.Value.Split('|');
                    loopNames.AddRange(loop);
                }
                else if (attribute.Key == IntroLoopAttributes.num_loops.ToString()) {
                    if (!int.TryParse(attribute.Value, out numLoops)) {
                        Debug.LogWarning("Couldn't parse num loops: " + attribute.Value);
                        numLoops = -1;
                    }
                }
                else if (attribute.Key == AudioAttributes.name.ToString()) {
                    audioName = attribute.Value;
                }
                else if (attribute.Key == AudioAttributes.stop.ToString()) {
                    stop = true;
                }
            }
            if (!stop) {
                _PlayIntroLoopAudio(audioName, introNames, loopNames);
            }
            else {
                _StopAudio(audioName);
            }
        }

        /// <summary>
        /// A key that is not recognised is taken as the clip name, so "play_audio:theme" works like
        /// name=theme. Bare-key names are lowercased by the parser, while values of name= keep
        /// their case. fade_out wins over stop, which wins over play. A fade-out lasts 1 second and
        /// does not hold playback.
        /// </summary>
        void _ProcessAudio(EventData e) {
            string id = string.Empty;
            bool waitTilDone = false;
            bool disableSkip = false;
            bool stop = false;
            bool loop = false;
            bool fadeOut = false;
            foreach (KeyValuePair<string, string> attribute in e.attributes) {
                if (attribute.Key == AudioAttributes.wait_til_done.ToString()) {
                    waitTilDone = true;
                }
                else if (attribute.Key == AudioAttributes.disable_skip.ToString()) {
                    disableSkip = true;
                }
                else if (attribute.Key == AudioAttributes.name.ToString()) {
                    id = attribute.Value;
                }
                else if (attribute.Key == AudioAttributes.stop.ToString()) {
                    stop = true;
                }
                else if (attribute.Key == AudioAttributes.loop.ToString()) {
                    loop = true;
                }
                else if (attribute.Key == AudioAttributes.fade_out.ToString()) {
                    fadeOut = true;
                }
                else {
                    id = attribute.Key;
                }
            }
            if (fadeOut) {
                AudioManager.GetInstance().FadeOut(id, 1.0f, false);
                _readyForNextEvent = true;
            }
            else if (!stop) {
                if (id != string.Empty) {
                    _PlayAudio(id, loop, waitTilDone, disableSkip);
                }
            }
            else {
                if (id != string.Empty) {
                    _StopAudio(id);
                }
            }
        }

        /// <summary>
        /// Sets a clip's volume, defaulting to 1 when the value is missing or does not parse. The
        /// name comes from name= or from any other bare key. Playback moves on at once.
        /// </summary>
        void _ProcessEditAudio(EventData e) {
            string id = string.Empty;
            float volume = 1.0f;
            foreach (KeyValuePair<string, string> attribute in e.attributes) {
                if (attribute.Key == AudioAttributes.name.ToString()) {
                    id = attribute.Value;
                }
                else if (attribute.Key == AudioAttributes.volume.ToString()) {
                    if (!float.TryParse(attribute.Value, out volume)) {
                        Debug.LogWarning("Couldn't parse fade duration: " + attribute.Value);
                        volume = 1.0f;
                    }
                }
                else {
                    id = attribute.Key;
                }
            }
            _SetVolume(id, volume);
            _readyForNextEvent = true;
        }

        void _ProcessObject(EventData e) {
            GameObject gameObject = null;
            string title;
            // The name value keeps its case because the parser does not lowercase name values.
            if (_FindAttribute(e, ObjectAttributes.name.ToString(), out title)) {
                gameObject = Utility.Misc.FindGameObjectExt(title);
            }
            if (gameObject == null) {
                Debug.LogWarning("Couldn't find object: " + title);
                _readyForNextEvent = true;
                return;
            }
            // Each attribute is applied to the one found object. The name attribute matches no
            // branch here and is ignored.
            foreach (KeyValuePair<string, string> attribute in e.attributes) {
                if (attribute.Key == ObjectAttributes.enable.ToString()) {
                    gameObject.SetActive(true);
                }
                else if (attribute.Key == ObjectAttributes.disable.ToString()) {
                    gameObject.SetActive(false);
                    if (gameObject.GetComponent<GameObjectBookkeeping>() == null) {
                        gameObject.AddComponent<GameObjectBookkeeping>(); // we use this so the save file will save the disabled GO properly
                    }
                }
                else if (attribute.Key == ObjectAttributes.play_animation.ToString()) {
                    // Rewinds and samples at time 0 with speed 0 so the object shows the clip's
                    // first frame, then plays the clip from the start at normal speed. It needs an
                    // Animation component with a default clip.
                    gameObject.animation.Rewind();
                    gameObject.animation.Stop();
                    gameObject.animation.Sample();
                    gameObject.animation[gameObject.animation.clip.name].time = 0f;
                    gameObject.animation[gameObject.animation.clip.name].speed = 0f;
                    gameObject.animation.Sample();
                    gameObject.animation.Play();
                    gameObject.animation.Stop();
                    gameObject.animation[gameObject.animation.clip.name].speed = 1f;
                    gameObject.animation.Play();
                }
                else if (attribute.Key == ObjectAttributes.enable_script.ToString()) {
                    // The component is looked up by its type name. The value keeps its case
                    // because the parser leaves enable_script and disable_script values unchanged.
                    Behaviour obj = gameObject.GetComponent(attribute.Value) as Behaviour;
                    if (obj != null) {
                        obj.enabled = true;
                        // A sprite animation is reset so it starts again from its first frame when
                        // enabled.
                        if (obj is UISpriteAnimation) {
                            (obj as UISpriteAnimation).ResetToBeginning();
                        }
                    }
                }
                else if (attribute.Key == ObjectAttributes.disable_script.ToString()) {
                    Behaviour obj = gameObject.GetComponent(attribute.Value) as Behaviour;
                    if (obj != null) {
                        obj.enabled = false;
                    }
                }
                else if (attribute.Key == ObjectAttributes.position.ToString()) {
                    // Position, rotation and scale are local values written as "x|y|z" and parsed
                    // by _ParseVector3.
                    gameObject.transform.localPosition = _ParseVector3(attribute.Value);
                }
                else if (attribute.Key == ObjectAttributes.rotation.ToString()) {
                    gameObject.transform.localEulerAngles = _ParseVector3(attribute.Value);
                }
                else if (attribute.Key == ObjectAttributes.scale.ToString()) {
                    gameObject.transform.localScale = _ParseVector3(attribute.Value);
                }
                else if (attribute.Key == ObjectAttributes.parent.ToString()) {
                    string parentName = attribute.Value;
                    GameObject parentObj = Engine.Utility.Misc.FindGameObjectExt(parentName);
                    if (parentObj != null) {
                        // Assigning transform.parent keeps the world transform, so the local scale
                        // would change under a scaled parent. It is saved and put back afterwards.
                        Vector3 localScale = gameObject.transform.localScale;
                        gameObject.transform.parent = parentObj.transform;
                        gameObject.transform.localScale = localScale;
                        if (gameObject.GetComponent<GameObjectBookkeeping>()) {
                            gameObject.GetComponent<GameObjectBookkeeping>().UpdateName();
                        }
                    }
                }
                else if (attribute.Key == ObjectAttributes.is_flipped.ToString()) {
                    // Uses the object's own sprite, or otherwise the first sprite found among its
                    // children.
                    UIBasicSprite spr = gameObject.GetComponent<UIBasicSprite>();
                    if (spr == null) {
                        var sprs = Engine.Utility.Misc.GetComponentsInChildrenRecursive<UIBasicSprite>(gameObject);
                        if (sprs.Count > 0) {
                            spr = sprs[0];
                        }
                    }
                    if (spr != null) {
                        // Only the first character is checked, so "true" or "t" flips and anything
                        // else, an empty value too, clears the flip.
                        spr.flip = attribute.Value.ToLower().StartsWith("t") ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
                    }
                }
            }
            _readyForNextEvent = true;
        }

        /// <summary>
        /// fade_in is checked first, so it wins when both are given. With neither given, the event
        /// fades in.
        /// </summary>
        void _ProcessFade(EventData e) {
            bool fadeOut = false;
            if (e.attributes.ContainsKey(FadeAttributes.fade_in.ToString())) {
                fadeOut = false;
            }
            else if (e.attributes.ContainsKey(FadeAttributes.fade_out.ToString())) {
                fadeOut = true;
            }
            float duration = 1.0f;
            int depth = 99;
            bool waitTilDone = false;
            float targetFade = -1f;
            foreach (KeyValuePair<string, string> attribute in e.attributes) {
                if (attribute.Key == FadeAttributes.depth.ToString()) {
                    if (!int.TryParse(attribute.Value, out depth)) {
                        Debug.LogWarning("Couldn't parse fade depth: " + attribute.Value);
                        depth = 99;
                    }
                }
                else if (attribute.Key == FadeAttributes.duration.ToString()) {
                    if (!float.TryParse(attribute.Value, out duration)) {
                        Debug.LogWarning("Couldn't parse fade duration: " + attribute.Value);
                        duration = 1.0f;
                    }
                }
                else if (attribute.Key == FadeAttributes.wait_til_done.ToString()) {
                    waitTilDone = true;
                }
                else if (attribute.Key == FadeAttributes.target_fade.ToString()) {
                    if (!float.TryParse(attribute.Value, out targetFade)) {
                        Debug.LogWarning("Couldn't parse target fade: " + attribute.Value);
                        targetFade = -1f;
                    }
                }
            }
            // A target_fade value gives an instant fade to that level, and direction and duration
            // are ignored. -1 is the unset sentinel, so target_fade=-1 acts like no target. With
            // wait_til_done, the wait still uses the duration.
            if (targetFade !=-1f) {
                ScreenFade.StaticFade(targetFade, depth);
            }
            else if (fadeOut) {
                ScreenFade.FadeOut(null, duration, depth);
            }
            else {
                ScreenFade.FadeIn(null, duration, depth);
            }
            if (waitTilDone) {
                // A fade that waits cannot be sped up, because disableSkip is passed as true.
                _Wait(duration, false, true);
            }
            else {
                _readyForNextEvent = true;
            }
        }
        
        /// <summary>
        /// Finds the player by the "Player" tag and drives whichever motor component it has.
        /// CharacterMotorCS receives a unit direction, while SimpleCharacterInput2 receives half
        /// strength. Movement lasts until a later stop_moving. Playback moves on even when no
        /// player exists.
        /// </summary>
        void _ProcessPlayer(EventData e) {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null) {
                foreach (KeyValuePair<string, string> attribute in e.attributes) {
                    if (attribute.Key == PlayerAttributes.move_right.ToString()) {
                        if (player.GetComponent<CharacterMotorCS>() != null) {
                            player.GetComponent<CharacterMotorCS>().inputMoveDirection = Vector3.right;
                        }
                        else if (player.GetComponent<SimpleCharacterInput2>() != null) {
                            player.GetComponent<SimpleCharacterInput2>().SetInput(Vector2.right * 0.5f);
                        }
                    }
                    else if (attribute.Key == PlayerAttributes.move_left.ToString()) {
                        if (player.GetComponent<CharacterMotorCS>() != null) {
                            player.GetComponent<CharacterMotorCS>().inputMoveDirection = Vector3.left;
                        }
                        else if (player.GetComponent<SimpleCharacterInput2>() != null) {
                            player.GetComponent<SimpleCharacterInput2>().SetInput(-Vector2.right * 0.5f);
                        }
                    }
                    else if (attribute.Key == PlayerAttributes.stop_moving.ToString()) {
                        if (player.GetComponent<CharacterMotorCS>() != null) {
                            player.GetComponent<CharacterMotorCS>().inputMoveDirection = Vector3.zero;
                        }
                        else if (player.GetComponent<SimpleCharacterInput2>() != null) {
                            player.GetComponent<SimpleCharacterInput2>().SetInput(Vector2.zero);
                        }
                    }
                    else if (attribute.Key == ObjectAttributes.position.ToString()) {
                        player.transform.localPosition = _ParseVector3(attribute.Value);
                    }
                    else if (attribute.Key == ObjectAttributes.enable.ToString()) {
                        player.SetActive(true);
                    }
                    else if (attribute.Key == ObjectAttributes.disable.ToString()) {
                        player.SetActive(false);
                    }
                    else if (attribute.Key == ObjectAttributes.is_flipped.ToString()) {
                        UIBasicSprite spr = player.GetComponent<UIBasicSprite>();
                        if (spr == null) {
                            var sprs = Engine.Utility.Misc.GetComponentsInChildrenRecursive<UIBasicSprite>(player);
                            if (sprs.Count > 0) {
                                spr = sprs[0];
                            }
                        }
                        if (spr != null) {
                            spr.flip = attribute.Value.ToLower().StartsWith("t") ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
                        }
                    }
                }
            }
            _readyForNextEvent = true;
        }

        /// <summary>
        /// Keys of load_prefab are not lowercased, so the bare-key form keeps the resource path's
        /// case. For example, "load_prefab:Props/Lamp" loads "Props/Lamp" and names the new
        /// instance "Lamp". The instance gets bookkeeping so it is tracked like other scene
        /// objects.
        /// </summary>
        void _ProcessLoadPrefabEvent(EventData e) {
            string loadLocation = string.Empty;
            string uniqueName = string.Empty;

            foreach (KeyValuePair<string, string> attribute in e.attributes) {
                if (attribute.Key == LoadPrefabAttributes.file_location.ToString()) {
                    loadLocation = attribute.Value;
                }
                // it's okay to have this case.  It acts as an abbreviation so we don't always need to type "file_location"
                else {
                    loadLocation = attribute.Key;
                }
            }

            if (loadLocation != string.Empty) {
                uniqueName = loadLocation.Substring(loadLocation.LastIndexOf('/') + 1); // the resource name is the unique name
            }
            GameObject obj = null;
            Object loadTest = Resources.Load(loadLocation);
            if (loadTest != null) {
                obj = loadTest as GameObject;
                obj = Object.Instantiate(obj) as GameObject;
                obj.name = uniqueName;
                obj.AddComponent<GameObjectBookkeeping>();
            }
            _readyForNextEvent = true;
        }

        void _ProcessSwitchCameraEvent(EventData e) {
            bool teleport = false;
            float duration = 1f;
            CameraNode node = null;

            foreach (KeyValuePair<string, string> attribute in e.attributes) {
                if (attribute.Key == SwitchCameraAttributes.node.ToString()) {
                    // The node name keeps its case because the parser leaves switch_camera node
                    // values unchanged.
                    GameObject obj = Engine.Utility.Misc.FindGameObjectExt(attribute.Value);
                    if (obj != null) {
                        node = obj.GetComponent<CameraNode>();
                    }
                }
                else if (attribute.Key == SwitchCameraAttributes.duration.ToString()) {
                    if (!float.TryParse(attribute.Value, out duration)) {
                        Debug.LogWarning("Couldn't parse fade duration: " + attribute.Value);
                        duration = 1.0f;
                    }
                }
                else if (attribute.Key == SwitchCameraAttributes.teleport.ToString()) {
                    teleport = true;
                }
            }
            // When the node is not found, nothing happens. Playback never waits for a camera move
            // to finish.
            if (node != null) {
                if (teleport) {
                    CameraSwitch.TeleportCamera(node);
                }
                else {
                    CameraSwitch.SwitchCameras(node, duration);
                }
            }
            _readyForNextEvent = true;
        }

        /// <summary>
        /// A collected-notes action takes priority over hide, which takes priority over
        /// hide_hearts_pp. Showing notes holds playback until the HUD sends its done message.
        /// Hiding notes advances at once but still subscribes.
        /// </summary>
        void _ProcessHud(EventData e) {
            bool hidePanels = false;
            bool showCollectedNotes = false;
            bool hideCompletely = false;
            bool hideHeartsPp = false;
            foreach (KeyValuePair<string, string> attribute in e.attributes) {
                if (attribute.Key == HudAttributes.show_collected_notes.ToString()) {
                    hidePanels = true;
                    showCollectedNotes = true;
                }
                else if (attribute.Key == HudAttributes.hide_collected_notes.ToString()) {
                    hidePanels = true;
                    showCollectedNotes = false;
                }
                else if (attribute.Key == HudAttributes.hide.ToString()) {
                    hideCompletely = true;
                }
                else if (attribute.Key == HudAttributes.hide_hearts_pp.ToString()) {
                    hideHeartsPp = true;
                }
            }
            if (hidePanels) {
                if (!showCollectedNotes) {
                    _readyForNextEvent = true;
                }
                MessageSubscription.GetInstance().Dispatch(PlayerHUD.OnShowCollectedNotes, showCollectedNotes);
                MessageSubscription.GetInstance().Subscribe(PlayerHUD.OnShowCollectedNotesDone, this);
            }
            else if (hideCompletely) {
                MessageSubscription.GetInstance().Dispatch(PlayerHUD.OnShowHUD, false);
                _readyForNextEvent = true;
            }
            else if (hideHeartsPp) {
                MessageSubscription.GetInstance().Dispatch(PlayerHUD.OnShowHeartsPp, false);
                _readyForNextEvent = true;
            }
            else {
                _readyForNextEvent = true;
            }
        }

        /// <summary>
        /// to is written as "r|g|b" on a 0–255 scale. For example, "255|128|0" becomes (1, 0.502,
        /// 0, 1), and the default is white. It tweens the main camera, so Camera.main must exist.
        /// With wait_til_done, playback waits for the duration, which cannot be skipped.
        /// </summary>
        void _ProcessTweenCameraBackground(EventData e) {
            float duration = 0f;
            Color to = Color.white;
            bool waitTilDone = false;
            foreach (KeyValuePair<string, string> attribute in e.attributes) {
                if (attribute.Key == TweenCameraBackgroundAttributes.duration.ToString()) {
                    if (!float.TryParse(attribute.Value, out duration)) {
                        duration = 0f;
                    }
                }
                else if (attribute.Key == TweenCameraBackgroundAttributes.to.ToString()) {
                    Vector3 color = _ParseVector3(attribute.Value);
                    to = new Color(color.x/255f, color.y/255f, color.z/255f, 1f);
                }
                else if (attribute.Key == FadeAttributes.wait_til_done.ToString()) {
                    waitTilDone = true;
                }
            }
            TweenCameraBackground.Begin(Camera.main.gameObject, duration, to, false);
            if (waitTilDone) {
                _Wait(duration, waitTilDone, true);
            }
            else {
                _readyForNextEvent = true;
            }
        }

        /// <summary>
        /// Same color format as the camera tween. A light that cannot be found is skipped, but a
        /// requested wait still happens.
        /// </summary>
        void _ProcessTweenLightColor(EventData e) {
            string name = string.Empty;
            float duration = 0f;
            Color to = Color.white;
            bool waitTilDone = false;
            foreach (KeyValuePair<string, string> attribute in e.attributes) {
                if (attribute.Key == TweenLightColorAttributes.name.ToString()) {
                    name = attribute.Value;
                }
                else if (attribute.Key == TweenLightColorAttributes.duration.ToString()) {
                    if (!float.TryParse(attribute.Value, out duration)) {
                        duration = 0f;
                    }
                }
                else if (attribute.Key == TweenLightColorAttributes.to.ToString()) {
                    Vector3 color = _ParseVector3(attribute.Value);
                    to = new Color(color.x/255f, color.y/255f, color.z/255f, 1f);
                }
                else if (attribute.Key == FadeAttributes.wait_til_done.ToString()) {
                    waitTilDone = true;
                }
            }
            GameObject lightObj = Engine.Utility.Misc.FindGameObjectExt(name);
            if (lightObj != null) {
                TweenLightColor.Begin(lightObj, duration, to, false);
            }
            if (waitTilDone) {
                _Wait(duration, waitTilDone, true);
            }
            else {
                _readyForNextEvent = true;
            }
        }

        /// <summary>
        /// Registers the box under the given id, and Dictionary.Add throws if that id is taken.
        /// Speed-up is reset so the new box types at normal speed.
        /// </summary>
        ChatDialog _OpenDialog(int dialogType, int id) {
            ChatDialog dialog = DialogManager.GetInstance().OpenDialog(dialogType, this) as ChatDialog;
            _openDialogs.Add(id, dialog);
            _isSpeedingUp = false;
            return dialog;
        }

        /// <summary>
        /// Decides how a wait ends, in this order. A skippable wait after a speed-up ends at once.
        /// After a couch jump, a wait of exactly 2.5 seconds also ends at once. A positive duration
        /// starts a timer that replaces any earlier one. A zero duration ends at once unless it
        /// waits for input. For example, 0.8 seconds with input starts a timer, but only Next
        /// advances.
        /// </summary>
        void _Wait(float duration, bool waitForInput, bool disableSkip) {
            _isWaitingForInput = waitForInput;
            _canSkip = !disableSkip;
            if ((_canSkip && _isSpeedingUp) || (_canCouchSkip && _skippedCouchSkip && duration == 2.5f)) {
                _readyForNextEvent = true;
            }
            else if (duration > 0f) {
                if (_waitTimer != null) {
                    _waitTimer.Cancel();
                }
                _waitTimer = TimerManager.GetInstance().StartTimer(duration, this, OnWaitDone);
            }
            else if (!waitForInput) {
                _readyForNextEvent = true;
            }
        }

        /// <summary>
        /// Observing the controller lets OnClipDone remove it from _playingAudio. With waitTilDone,
        /// playback is held through _Wait for the clip's full length.
        /// </summary>
        void _PlayAudio(string audioName, bool loop, bool waitTilDone, bool disableSkip) {
            AudioController audio = AudioManager.GetInstance().PlayClip(audioName, loop);
            audio.AddObserver(this);
            _playingAudio.Add(audio);
            if (waitTilDone) {
                _Wait(AudioManager.GetInstance().GetClip(audioName).length, waitTilDone, disableSkip);
            }
            else {
                _readyForNextEvent = true;
            }
        }

        void _PlayIntroLoopAudio(string audioName, List<string> introNames, List<string> loopNames) {
            IntroToLoopAudioController audio = AudioManager.GetInstance().PlayClip(audioName, introNames, loopNames);
            audio.AddObserver(this);
            _playingAudio.Add(audio);
            _readyForNextEvent = true;
        }

        void _StopAudio(string audioName) {
            AudioManager.GetInstance().StopAudio(audioName);
            _readyForNextEvent = true;
        }

        void _SetVolume(string audioName, float volume) {
            AudioManager.GetInstance().SetVolume(audioName, volume);
        }

        /// <summary>
        /// Parses "x|y|z"; missing parts stay 0, so "1|2" gives (1, 2, 0). float.Parse throws on
        /// text that is not a number, unlike the TryParse used elsewhere.
        /// </summary>
        Vector3 _ParseVector3(string rawText) {
            Vector3 vector = Vector3.zero;
            string[] vals = rawText.Split('|');
            if (vals.Length > 0) {
                vector[0] = float.Parse(vals[0]); // x val
            }
            if (vals.Length > 1) {
                vector[1] = float.Parse(vals[1]); // y val
            }
            if (vals.Length > 2) {
                vector[2] = float.Parse(vals[2]); // z val
            }
            return vector;
        }

        /// <summary>
        /// Acts only on chat and wait events, and is blocked by their disable_skip or by a global
        /// disable. The speed-up flag it sets also makes later skippable waits end at once. A
        /// running skippable timer is cancelled, and playback advances. A chat box is told to
        /// finish its text quickly.
        /// </summary>
        void _SpeedUp() {
            if (_currEvent.tag == TagType.chat.ToString() || _currEvent.tag == TagType.wait.ToString()) {
                if (_currEvent.attributes.ContainsKey(ChatAttributes.disable_skip.ToString()) ||
                    _currEvent.attributes.ContainsKey(WaitAttributes.disable_skip.ToString()) || !_globalCanSkip) {
                    return;
                }
                _isSpeedingUp = true;
                if (_waitTimer != null && _canSkip) {
                    _waitTimer.Cancel();
                    _waitTimer = null;
                    _readyForNextEvent = true;
                }
                if (_currEvent.tag == TagType.chat.ToString() && _currentDialog != null) {
                    _currentDialog.SpeedUp(true);
                }
            }
        }

        /// <summary>
        /// On a miss, the value is the empty string, so callers can still log or compare it.
        /// </summary>
        bool _FindAttribute(EventData e, string key, out string value) {
            bool found = false;
            if (e.attributes.ContainsKey(key)) {
                value = e.attributes[key];
                found = true;
            }
            else {
                value = string.Empty;
            }
            return found;
        }

        /// <summary>
        /// The number is written as a bare key, as in "[dialog_type:3]", which gives the attribute
        /// {"3": ""}. Only the first enumerated key is read. A missing or bad number logs a warning
        /// and keeps the old default. Playback always moves on.
        /// </summary>
        void _SetDefaultDialogType(EventData e) {
            var enumerator = e.attributes.GetEnumerator();
            enumerator.MoveNext();
            string rawVal = enumerator.Current.Key;
            int val;
            if (int.TryParse(rawVal, out val)) {
                _defaultDialogType = val;
            }
            else {
                Debug.LogWarning("Could not parse default dialog type; " + rawVal);
            }
            _readyForNextEvent = true;
        }

        //assumes we will be adding Wait and Chat tags
        void _OnTruncatedText(List<string> completeTexts) {
            bool disableSkip = false;
            bool snapText = false;
            float waitDuration = 0f;
            if (_currEvent.attributes.ContainsKey(ChatAttributes.disable_skip.ToString())) {
                disableSkip = true;
            }
            if (_currEvent.attributes.ContainsKey(ChatAttributes.snap_text.ToString())) {
                snapText = true;
            }
            bool foundWaitTag = false;
            int i = 0;
            // get the wait tag after this which has the duration time.
            while (!foundWaitTag && i < _events.Count) {
                EventData e = _events[i];
                if (e.tag == TagType.wait.ToString()) {
                    foundWaitTag = true;
                    foreach (KeyValuePair<string, string> attributes in e.attributes) {
                        if (attributes.Key != WaitAttributes.disable_skip.ToString() &&
                            attributes.Key != WaitAttributes.input.ToString()) {
                            if (attributes.Key == WaitAttributes.duration.ToString()) {
                                // The duration comes from duration= or from a bare numeric key.
                                // Flag keys are ignored, and float.Parse throws on text that is
                                // not a number.
                                waitDuration = float.Parse(attributes.Value);
                            }
                            else {
                                waitDuration = float.Parse(attributes.Key);
                            }
                        }
                    }
                    // Empty pages are dropped before pacing. This happens only when such a wait is
                    // found.
                    for (int j = completeTexts.Count - 1; j >= 0; j--) {
                        if (completeTexts[j] == string.Empty) {
                            completeTexts.RemoveAt(j);
                        }
                    }
                    waitDuration /= completeTexts.Count; // we want it to be paced well
                    // The found wait is rewritten to the per-page time. For example, a later wait
                    // of 6 with 3 pages becomes 2, and each page's separator waits 2 as well.
                    if (e.attributes.ContainsKey(WaitAttributes.duration.ToString())) {
                        e.attributes[WaitAttributes.duration.ToString()] = waitDuration.ToString();
                    }
                    else {
                        e.attributes.Remove(waitDuration.ToString());
                        e.attributes.Add(WaitAttributes.duration.ToString(), waitDuration.ToString());
                    }
                    _events[i] = e;
                }
                else if (e.tag == TagType.chat.ToString()) {
                    break;
                }
                i++;
            }
            EventData temp = null;
            // Inserting at the front in reverse page order puts pages in reading order. Each page
            // is followed by its separator. With 3 pages and no disable_skip, the queue starts
            // [end, page1, end, page2, end, …].
            for (i = completeTexts.Count - 1; i > 0; i--) {
                if (disableSkip) { // apply another wait tag
                    temp = new EventData();
                    temp.tag = TagType.wait.ToString();
                    temp.attributes.Add(WaitAttributes.duration.ToString(), waitDuration.ToString());
                    _events.Insert(0, temp);
                }
                else { // apply another 'SHIFT' tag
                    temp = new EventData();
                    temp.tag = TagType.chat.ToString();
                    temp.attributes.Add(ChatAttributes.end.ToString(), string.Empty);
                    _events.Insert(0, temp);
                }
                // Pages carry no id or dialog_type, so they go to the current box.
                string speaker = string.Empty;
                if (_currEvent.attributes.ContainsKey(ChatAttributes.speak.ToString())) {
                    speaker = _currEvent.attributes[ChatAttributes.speak.ToString()];
                }
                temp = new EventData();
                temp.tag = TagType.chat.ToString();
                temp.attributes.Add(ChatAttributes.text.ToString(), completeTexts[i]);
                temp.attributes.Add(ChatAttributes.clear.ToString(), string.Empty);
                if (speaker != string.Empty) {
                    temp.attributes.Add(ChatAttributes.speak.ToString(), speaker);
                }
                if (disableSkip) {
                    temp.attributes.Add(ChatAttributes.disable_skip.ToString(), string.Empty);
                }
                if (snapText) {
                    temp.attributes.Add(ChatAttributes.snap_text.ToString(), string.Empty);
                }
                _events.Insert(0, temp);
            }
            if (!disableSkip) { // simply add the SHIFT tag as we did for the last line
                temp = new EventData();
                temp.tag = TagType.chat.ToString();
                temp.attributes.Add(ChatAttributes.end.ToString(), string.Empty);
                _events.Insert(0, temp);
            }
            else { // add last wait tag
                temp = new EventData();
                temp.tag = TagType.wait.ToString();
                temp.attributes.Add(WaitAttributes.duration.ToString(), waitDuration.ToString());
                _events.Insert(0, temp);
            }
        }


        /// <summary>
        /// Loads a script from the "Cinema Events" resources folder. On failure, it logs an error,
        /// sets the text to empty and returns false.
        /// </summary>
        public static bool LoadEvent(string key, out string rawText) {
            TextAsset asset = Resources.Load("Cinema Events/" + key) as TextAsset;
            if (asset != null) {
                rawText = asset.text;
            }
            else {
                Debug.LogError("Couldn't load chat file: " + key);
                rawText = string.Empty;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parsing happens before the object is created, so a parse exception leaves no stray
        /// GameObject. DontDestroyOnLoad lets the cutscene continue across scene loads. The fields
        /// are set before Update can run. The returned component is what callers use for Next and
        /// SkipEntireEvent.
        /// </summary>
        public static CinematicEvent PlayCinematicEvent(IMessageReceiver observer, string key, string rawText, ITextReplaceMapper mapper) {
            List<EventData> events = _ParseCinematicEvent(rawText, mapper);
            GameObject eventObj = new GameObject("CinematicEvent - " + key);
            DontDestroyOnLoad(eventObj);
            CinematicEvent cinematicEvent = eventObj.AddComponent<CinematicEvent>();
            cinematicEvent._observer = observer;
            cinematicEvent._events = events;
            return cinematicEvent;
        }

        /// <summary>
        /// Script format is "[tag:key=value,flag]" followed by text up to the next '['. For
        /// example, "[wait:1]\nHello\n[chat:end]" gives a wait {"1":""}, then an implicit chat
        /// {"":"", text:"Hello"}, then a chat end. End chats take no text, so text after them
        /// becomes a new implicit chat.
        /// </summary>
        static List<EventData> _ParseCinematicEvent(string rawText, ITextReplaceMapper mapper) {
            List<EventData> events = new List<EventData>();
            rawText = _HandleReplacePhrases(rawText, mapper);
            while (rawText.Length > 0) {
                EventData e = new EventData();
                // A comment on the last line with no newline falls through and is parsed as chat
                // text.
                if (rawText.StartsWith("//")) { // skip comments
                    int nextLineIndex = rawText.IndexOf('\n');
                    if (nextLineIndex > 0) {
                        // A char array with no entries makes TrimStart remove whitespace, which
                        // includes the newline left at the start.
                        rawText = rawText.Remove(0, nextLineIndex).TrimStart(new char[] { });
                        continue;
                    }
                }
                // Any text not starting with a tag becomes a chat event, so chat text cannot
                // contain '['.
                if (rawText[0] != '[') {
                    rawText = rawText.Insert(0, '[' + TagType.chat.ToString() + ']');
                }
                int tagEnd = rawText.IndexOf(']'); // head of rawText should be an tag if needed
                if (tagEnd < 0) {
                    Debug.LogWarning("Error processing chat dialog: " + rawText);
                    break;
                }
                // Only the text before the second colon-separated part is used, so anything after
                // a second ':' in a tag is dropped.
                string curTag = rawText.Substring(1, tagEnd - 1);
                rawText = rawText.Remove(0, tagEnd + 1); // remove the tag from the text
                rawText = rawText.TrimStart(new char[] { '\n', '\r' });
                string[] tagWithAttributes = curTag.Split(':');
                string tag = tagWithAttributes[0];
                string attributes = string.Empty;
                if (tagWithAttributes.Length > 1) { // attributes exist
                    attributes = tagWithAttributes[1];
                }
                e.tag = tag;
                // A tag without attributes still yields one empty key. A key repeated in one tag
                // makes Dictionary.Add throw.
                string[] attsSet = attributes.Split(',');
                foreach (string att in attsSet) {
                    string[] attPairs = att.Split('=');
                    string key = attPairs[0].Trim();
                    // Keys are lowercased except in load_prefab tags. Values are lowercased too,
                    // except for name, enable_script, disable_script, file_location, parent,
                    // speak, switch_camera node and empty load_prefab values. Chat text is added
                    // afterwards, so it keeps its case.
                    if (tag != TagType.load_prefab.ToString()) {
                        key = key.ToLower();
                    }
                    string val = string.Empty;
                    if (attPairs.Length > 1) {
                        val = attPairs[1].Trim();
                        if (key != "name" &&
                            key != ObjectAttributes.enable_script.ToString() &&
                            key != ObjectAttributes.disable_script.ToString() &&
                            key != LoadPrefabAttributes.file_location.ToString() &&
                            !(tag == TagType.load_prefab.ToString() && val == string.Empty)) {
                            if (key != "parent" && key != ChatAttributes.speak.ToString()) { // don't lower case the actual title of the object
                                if (!(tag == TagType.switch_camera.ToString() && key == SwitchCameraAttributes.node.ToString())) { // or the node
                                    val = val.ToLower();
                                }
                            }
                        }
                    }
                    e.attributes.Add(key, val);
                }
                int nextTag = rawText.IndexOf('[');
                if (nextTag < 0) {
                    nextTag = rawText.Length;
                }
                // Chat text is trimmed only of newlines at both ends, so spaces are kept.
                if (e.tag == TagType.chat.ToString() && !e.attributes.ContainsKey(ChatAttributes.end.ToString())) {
                    string text = rawText.Substring(0, nextTag);
                    text = text.Trim(new char[] { '\r', '\n' });
                    e.attributes.Add(ChatAttributes.text.ToString(), text);
                    rawText = rawText.Remove(0, nextTag);
                }
                events.Add(e);
            }
            return events;
        }

        /// <summary>
        /// Replaces each "[map_text:key]" with the mapper's text for key, or with the key itself
        /// when there is no mapper. The search ignores case. For example, "Hi [map_text:hero]!"
        /// becomes "Hi " plus the mapped text plus "!". One nested map_text inside a tag is
        /// allowed: the tag is extended to the next ']' and its body is replaced recursively first.
        /// The search resumes one character after the replaced spot.
        /// </summary>
        static string _HandleReplacePhrases(string text, ITextReplaceMapper mapper) {
            for (int indexOfReplace = text.ToLower().IndexOf('[' + TagType.map_text.ToString());
                indexOfReplace >= 0;
                indexOfReplace = text.ToLower().IndexOf('[' + TagType.map_text.ToString(), indexOfReplace + 1)) {
                int indexOfBracket = text.IndexOf(']', indexOfReplace);
                // IndexOf returns -1 when no ']' follows. The test then fails and the unclosed tag
                // is left as it is.
                if (indexOfBracket >= indexOfReplace) {
                    string tag = text.Substring(indexOfReplace + 1, indexOfBracket - indexOfReplace - 1);
                    if (tag.Contains("[")) { // there was an internal replace tag.  Include it.
                        indexOfBracket = text.IndexOf(']', indexOfBracket + 1);
                        tag = text.Substring(indexOfReplace + 1, indexOfBracket - indexOfReplace - 1);
                    }
                    int indexOfColon = tag.IndexOf(':');
                    // The part before the colon is the tag name, and only the part after it is
                    // looked up.
                    string[] attributes = new string[] { tag.Substring(0, indexOfColon), tag.Substring(indexOfColon + 1) };
                    if (attributes[1].Contains(TagType.map_text.ToString())) { // sub-map
                        attributes[1] = _HandleReplacePhrases(attributes[1], mapper);
                    }
                    string replaceKey;
                    if (mapper != null) {
                        replaceKey = mapper.ReplaceText(attributes[1]);
                    }
                    else {
                        replaceKey = attributes[1];
                    }
                    text = text.Remove(indexOfReplace, indexOfBracket - indexOfReplace + 1);
                    text = text.Insert(indexOfReplace, replaceKey);
                }
            }
            return text;
        }
    }
}
