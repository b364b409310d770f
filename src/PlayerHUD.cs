/*
 * Runs the in-game heads-up display: hearts, the planet-point counter, collected music notes,
 * lives, a challenge countdown and the pause menu. It subscribes to game events on the shared
 * MessageSubscription bus and handles them all in OnMessage. Its own delayed steps go through
 * TimerManager, which calls OnMessage back with private message names such as the flash and hide
 * completions. Timed effects turn on a FlashingSprite, start a short timer to stop it and a longer
 * one to hide the element, and _CancelTimersAndFlashing clears all of these before a new effect
 * starts. Start deactivates the object until an OnShowHUD message turns it on.
 */
using Engine.Audio;
using Engine.Messaging;
using Engine.StateMachine;
using Engine.Utility;
using UnityEngine;
using System.Collections.Generic;

public class PlayerHUD : MonoBehaviour, IMessageReceiver
{
    /// <summary>
    /// Payload for OnUpdateLives: lives is the number shown, and flash asks for the two-second
    /// flash followed by hiding the lives display at four seconds. The one-argument constructor
    /// sets flash to false.
    /// </summary>
    public class UpdateLivesData
    {
        public UpdateLivesData( ){ }
        public UpdateLivesData(int _lives) : this(_lives, false) { }
        public UpdateLivesData(int _lives, bool _flash)
        {
            lives = _lives;
            flash = _flash;
        }

        public int lives;
        public bool flash;
    }

    /// <summary>
    /// These names are only delivered by TimerManager back to this HUD, so they are never
    /// subscribed on the bus. OnMessage matches every message by string equality.
    /// </summary>
    private const string OnFlashingNotesDone = "PlayerHUD.OnFlashingNotesDone";
    private const string OnFlashingLifeDone = "PlayerHUD.OnFlashingLifeDone";
    private const string OnFlashingHeartDone = "PlayerHUD.OnFlashingHeartDone";
    private const string OnHideNotes = "PlayerHUD.OnHideNotes";
    private const string OnHideLife = "PlayerHUD.OnHideLife";
    /// <summary>
    /// Other objects dispatch these names, and OnMessage compares them with ==, so senders and this
    /// class must use exactly these string values.
    /// </summary>
    public static string OnUpdateLives = "PlayerHUD.OnUpdateLives";
    public static string OnQuitGame = "PlayerHUD.OnQuitGame";
    public static string OnShowCollectedNotes = "PlayerHUD.OnShowCollectedNotes";
    public static string OnShowCollectedNotesDone = "PlayerHUD.OnShowCollectedNotesDone";
    public static string OnShowHUD = "PlayerHUD,OnShowHUD";
    public static string OnShowHeartsPp = "PlayerHUD.OnShowHeartsPp";
    public static string OnChallengeFailed = "PlayerHUD.OnChallengeFailed";
    public static string OnReplayPPSound = "PlayerHUD.OnReplayPPSound";
    public static string OnStartPPCounter = "PlayerHUD.OnSTartPPCounter";
    public static string OnShowCollectedPPs = "PlayerHUD.OnShowCollectedPPs";
    public static string OnShowCollectedNotesMessage = "PlayerHUD.OnShowCollectedNotesMessage";
    public static string OnShowFPS = "PlayerHUD.OnShowPFS";

    /// <summary>
    /// Heart i is drawn filled when i is below the current health and as an outline otherwise.
    /// </summary>
    public List<UISprite> hearts;
    public Transform ppParent;
    public UISprite ppIcon;
    public UISprite ppIcon3digit;
    public UISprite ppX;
    public UISprite ppX3digit;
    public UILabel ppAmount;
    /// <summary>
    /// Indexed by (int)Note.NoteType, so the list order must match the enum values used by
    /// _StoreNote and EnableNote.
    /// </summary>
    public List<UISprite> notes;
    public UILabel unlockedText;
    public SelectionMenu menu;
    public UISprite playerHead;
    public UILabel lives;
    public UISprite livesX;
    public Camera centerLivesCamera;
    public UISprite centerPlayerHead;
    public UILabel centerLives;
    public Transform collectedNotesParent;
    public UILabel numCollectedNotesText;
    public UILabel numCollectedPPText;
    public UILabel numCollectedPPPointsText;
    public UILabel collectedPPrewardText;
    public Transform challengeParent;
    public UILabel challengeCountdownText;
    public GameObject fpsText;
    private Engine.Dialog.DialogBase _currentDialog;
    private float _challengeTimeout;
    /// <summary>
    /// Handles to pending timers, kept so _CancelTimersAndFlashing can cancel them; null means
    /// nothing is pending.
    /// </summary>
    private Engine.Utility.TimerManager.Timer _hideNotesTimer;
    private Engine.Utility.TimerManager.Timer _flashNotesTimer;
    private Engine.Utility.TimerManager.Timer _hideLifeTimer;
    private Engine.Utility.TimerManager.Timer _flashLifeTimer;
    private Engine.Utility.TimerManager.Timer _flashHeartTimer;
    /// <summary>
    /// Non-null once EnableChallengeMode runs; Update then shows its whole remaining seconds, and
    /// _ShowCollectedNotes chooses the challenge-finished text.
    /// </summary>
    private Engine.Utility.TimerManager.Timer _challengeTimer;
    private Engine.StateMachine.State _optionsMenuState;
    /// <summary>
    /// Counter animation state: _ppCollected is the target, _currentPPCounter the value shown, and
    /// _ppInc the current rate per second, which grows every frame.
    /// </summary>
    private bool _incrementPP;
    private float _ppInc;
    private float _ppCollected;
    private float _currentPPCounter;

    /// <summary>
    /// Returns the HUD already in the scene, or instantiates the "Prefabs/Player HUD" resource and
    /// takes its PlayerHUD component.
    /// </summary>
    public static PlayerHUD GetOrCreateHud()
    {
        PlayerHUD hud = Misc.FindObjectOfType<PlayerHUD>();
        if (hud == null)
        {
            GameObject hudObject = Object.Instantiate(Resources.Load("Prefabs/Player HUD") as GameObject) as GameObject;
            hud = hudObject.GetComponent<PlayerHUD>();
        }
        return hud;
    }

    private void Awake()
    {
        // Registers this HUD as the menu's observer; SelectionMenu.OnSelectOption is handled in
        // OnMessage without any bus subscription.
        menu.Observer = this;
        _challengeTimeout = 0f;
        challengeParent.gameObject.SetActive(false);
    }

    private void Start()
    {
        // This list must match the Unsubscribe calls in OnDestroy, or the bus keeps a reference to
        // a destroyed HUD.
        MessageSubscription subscription = Singleton<MessageSubscription>.GetInstance();
        subscription.Subscribe(OnUpdateLives, this);
        subscription.Subscribe(Health.OnHealthChanged, this);
        subscription.Subscribe(PlanetPoint.OnConsumePlanetPoint, this);
        subscription.Subscribe(Note.OnConsumeNote, this);
        subscription.Subscribe(PauseScreen.OnPaused, this);
        subscription.Subscribe(PauseScreen.OnUnpaused, this);
        subscription.Subscribe(OnShowCollectedNotes, this);
        subscription.Subscribe(OnShowHUD, this);
        subscription.Subscribe(OnShowHeartsPp, this);
        subscription.Subscribe(CinemaTrigger.OnCinemaTriggered, this);
        subscription.Subscribe(CinematicEvent.OnDone, this);
        subscription.Subscribe(OnShowFPS, this);

        centerLivesCamera.gameObject.SetActive(false);
        // Starting state is 3 lives, 3 health, 0 planet points and empty notes.
        _UpdateLivesText(new UpdateLivesData(3, false));
        _SetHealth(3);
        _SetPlanetPoints(0);
        _ClearNotes();
        _ShowNotes(false);
        _ShowMenuOptions(false);
        _ShowLives(false);
        _ShowCollectedNotes(false);
        // Calls the heart-flash completion directly, so any flashing that _SetHealth started above
        // is stopped and every heart is visible again.
        OnMessage(OnFlashingHeartDone, null);
        menu.HighlightOption(0);
        // The HUD stays inactive until an OnShowHUD message with true activates it; the
        // subscriptions above stay registered meanwhile.
        gameObject.SetActive(false);
        fpsText.SetActive(false);
    }

    private void Update()
    {
        if (_challengeTimer != null)
        {
            // The cast truncates, so 9.7 seconds remaining shows as 9.
            challengeCountdownText.text = ((int)_challengeTimer.TimeRemaining).ToString();
        }
        if (_optionsMenuState != null)
        {
            _optionsMenuState.Process();
        }
        if (_incrementPP)
        {
            // The rate itself grows by one per second, so the counter speeds up. For example, 20
            // points and a 0.5-second clip give a starting rate of 0.1*20/0.5 = 4 per second.
            _currentPPCounter += Time.deltaTime * _ppInc;
            _ppInc += Time.deltaTime;
            // On reaching the target it clamps the value, stops the repeating point sound,
            // announces that the summary is done and reveals the reward text.
            if (_currentPPCounter >= _ppCollected)
            {
                _incrementPP = false;
                _currentPPCounter = _ppCollected;
                Singleton<TimerManager>.GetInstance().CancelTimersWithMessage(OnReplayPPSound);
                Singleton<MessageSubscription>.GetInstance().Dispatch(OnShowCollectedNotesDone, null);
                collectedPPrewardText.enabled = true;
            }
            // Keeps everything from the "/" onward, so the label must already contain a slash, as
            // set in _ShowCollectedNotes. A count of 7 gives "07 / 12 PLANET POINTS COLLECTED".
            numCollectedPPText.text = ((int)_currentPPCounter).ToString().PadLeft(2, '0') + " " + numCollectedPPText.text.Substring(numCollectedPPText.text.IndexOf("/"));
            numCollectedPPPointsText.text = ((int)_currentPPCounter).ToString().PadLeft(2, '0');
        }
    }

    private void OnDestroy()
    {
        // Each singleton is checked with DoesSingletonExist before use, so teardown does not go
        // through GetInstance when a manager is already gone.
        if (Singleton<TimerManager>.DoesSingletonExist())
        {
            TimerManager timers = Singleton<TimerManager>.GetInstance();
            timers.CancelTimersWithMessage(OnFlashingNotesDone);
            timers.CancelTimersWithMessage(OnFlashingLifeDone);
            timers.CancelTimersWithMessage(OnFlashingHeartDone);
        }
        if (Singleton<MessageSubscription>.DoesSingletonExist())
        {
            MessageSubscription subscription = Singleton<MessageSubscription>.GetInstance();
            subscription.Unsubscribe(OnUpdateLives, this);
            subscription.Unsubscribe(Health.OnHealthChanged, this);
            subscription.Unsubscribe(PlanetPoint.OnConsumePlanetPoint, this);
            subscription.Unsubscribe(Note.OnConsumeNote, this);
            subscription.Unsubscribe(PauseScreen.OnPaused, this);
            subscription.Unsubscribe(PauseScreen.OnUnpaused, this);
            subscription.Unsubscribe(OnShowCollectedNotes, this);
            subscription.Unsubscribe(OnShowHUD, this);
            subscription.Unsubscribe(OnShowHeartsPp, this);
            subscription.Unsubscribe(CinemaTrigger.OnCinemaTriggered, this);
            subscription.Unsubscribe(CinematicEvent.OnDone, this);
            subscription.Unsubscribe(OnShowFPS, this);
        }
        if (_currentDialog != null)
        {
            _currentDialog.Close();
            _currentDialog = null;
        }
    }

    /// <summary>
    /// Chooses the handler by message name. The type of data depends on the message: an int for
    /// health, points, note type and menu option; a bool for the show flags; UpdateLivesData for
    /// lives. A mismatched type throws InvalidCastException.
    /// </summary>
    public void OnMessage(string message, object data)
    {
        if (message == Health.OnHealthChanged)
        {
            _SetHealth((int)data);
        }
        else if (message == PlanetPoint.OnConsumePlanetPoint)
        {
            _SetPlanetPoints((int)data);
        }
        else if (message == Note.OnConsumeNote)
        {
            // The boxed value is first unboxed as int, because unboxing must use the exact stored
            // type, and only then converted to the enum.
            _StoreNote((Note.NoteType)(int)data);
        }
        else if (message == OnFlashingNotesDone)
        {
            // data is the note index that _StoreNote passed as the timer's extra argument.
            notes[(int)data].GetComponent<FlashingSprite>().enabled = false;
            _flashNotesTimer = null;
        }
        else if (message == OnHideNotes)
        {
            _ShowNotes(false);
        }
        else if (message == OnFlashingLifeDone)
        {
            // Each sprite is re-enabled after its FlashingSprite stops, so it ends up visible
            // whatever state the flash stopped in.
            playerHead.GetComponent<FlashingSprite>().enabled = false;
            playerHead.enabled = true;
            lives.GetComponent<FlashingSprite>().enabled = false;
            lives.enabled = true;
            livesX.GetComponent<FlashingSprite>().enabled = false;
            livesX.enabled = true;
            _flashLifeTimer = null;
        }
        else if (message == OnFlashingHeartDone)
        {
            foreach (UISprite heart in hearts)
            {
                heart.GetComponent<FlashingSprite>().enabled = false;
                heart.enabled = true;
            }
        }
        else if (message == OnHideLife)
        {
            _ShowLives(false);
        }
        else if (message == PauseScreen.OnPaused)
        {
            _OnPaused();
        }
        else if (message == PauseScreen.OnUnpaused)
        {
            _OnUnpaused();
        }
        else if (message == OnUpdateLives)
        {
            _UpdateLivesText((UpdateLivesData)data);
        }
        else if (message == SelectionMenu.OnSelectOption)
        {
            _OnSelectedOption((int)data);
        }
        else if (message == OnShowCollectedNotes)
        {
            // Opens the end-of-level summary. Pending flash and hide timers are cancelled first so
            // they cannot hide the notes partway through. The label is then moved to y 85 and
            // widened to 700.
            _CancelTimersAndFlashing();
            unlockedText.text = "COLLECT MUSIC NOTES TO UNLOCK TRACKS IN THE JUKEBOX.";
            _ShowNotes((bool)data);
            _ShowCollectedNotes((bool)data);
            Vector3 position = unlockedText.transform.localPosition;
            unlockedText.transform.localPosition = new Vector3(position.x, 85f, position.z);
            unlockedText.width = 700;
        }
        else if (message == OnShowCollectedNotesMessage)
        {
            // Second step of the summary chain: the note-count text appears, and one second later
            // OnShowCollectedPPs reveals the point section.
            unlockedText.enabled = true;
            Singleton<TimerManager>.GetInstance().StartTimer(1f, this, OnShowCollectedPPs);
        }
        else if (message == OnShowCollectedPPs)
        {
            _ShowCollectedPP(true);
        }
        else if (message == OnShowHUD)
        {
            // On mobile the touch input is hidden whenever this message arrives, whether the flag
            // is true or false.
            gameObject.SetActive((bool)data);
            if (Misc.IsMobile)
            {
                Singleton<Rennomex>.GetInstance().TouchInput.gameObject.SetActive(false);
            }
        }
        else if (message == OnShowHeartsPp)
        {
            ShowHeartsAndPP((bool)data);
        }
        else if (message == MainMenuState.OnClosedLastMenu)
        {
            // Coming back from an options submenu: the pause menu returns, the submenu state exits
            // and pausing is allowed again. This needs _optionsMenuState, which only option 1 or 3
            // sets.
            menu.enabled = true;
            menu.gameObject.SetActive(true);
            _ShowNotes(true);
            _optionsMenuState.Exit();
            _optionsMenuState = null;
            Singleton<MessageSubscription>.GetInstance().Dispatch(GameState.OnCanPause, true);
        }
        else if (message == OnReplayPPSound)
        {
            // Reschedules itself every 0.05 seconds; only the cancel in Update, when the counter
            // reaches its target, ends the loop.
            Singleton<AudioManager>.GetInstance().PlayClip("planet_point");
            Singleton<TimerManager>.GetInstance().StartTimer(0.05f, this, OnReplayPPSound);
        }
        else if (message == OnStartPPCounter)
        {
            _incrementPP = true;
            OnMessage(OnReplayPPSound, null);
        }
        else if (message == OnChallengeFailed)
        {
            // The challenge timer calls this HUD directly with this name, and the HUD then
            // re-broadcasts it on the bus. The HUD does not subscribe to this name, so the
            // dispatch does not loop back here.
            Singleton<MessageSubscription>.GetInstance().Dispatch(OnChallengeFailed, null);
        }
        else if (message == OnShowFPS)
        {
            fpsText.SetActive((bool)data);
        }
    }

    /// <summary>
    /// A filled sprite counts as collected in _CountNumNotesCollected, which counts every note not
    /// named "note_empty".
    /// </summary>
    public void EnableNote(Note.NoteType type)
    {
        int index = (int)type;
        notes[index].spriteName = "note";
    }

    /// <summary>
    /// Does nothing until EnableChallengeMode has created the timer.
    /// </summary>
    public void EnableChallengeTimer(bool flag)
    {
        if (_challengeTimer != null)
        {
            if (flag)
            {
                _challengeTimer.Resume();
            }
            else
            {
                _challengeTimer.Pause();
            }
        }
    }

    public void ShowHeartsAndPP(bool flag = false)
    {
        foreach (UISprite heart in hearts)
        {
            heart.enabled = flag;
        }
        ppParent.gameObject.SetActive(flag);
    }

    /// <summary>
    /// Starts the countdown paused with timeout passed straight to StartTimer. It runs only after
    /// EnableChallengeTimer(true), for example when resume is chosen in the pause menu. On expiry
    /// the timer sends OnChallengeFailed.
    /// </summary>
    public void EnableChallengeMode(int timeout)
    {
        challengeParent.gameObject.SetActive(true);
        _challengeTimeout = timeout;
        challengeCountdownText.text = _challengeTimeout.ToString();
        _challengeTimer = Singleton<TimerManager>.GetInstance().StartTimer(_challengeTimeout, this, OnChallengeFailed);
        _challengeTimer.Pause();
    }

    /// <summary>
    /// With 4 hearts and numHearts 2 this gives heart, heart, outline, outline. Unlike _SetHealth,
    /// nothing flashes.
    /// </summary>
    public void SetHearts(int numHearts)
    {
        for (int i = 0; i < hearts.Count; i++)
        {
            string spriteName;
            if (i < numHearts)
            {
                spriteName = "heart";
            }
            else
            {
                spriteName = "heart outline";
            }
            hearts[i].spriteName = spriteName;
        }
    }

    /// <summary>
    /// Both icon variants are changed so the diamond shows whichever of them _SetPlanetPoints has
    /// active.
    /// </summary>
    public void SetToDiamonds()
    {
        ppIcon.spriteName = "diamond";
        ppIcon3digit.spriteName = ppIcon.spriteName;
    }

    /// <summary>
    /// First step of the summary chain. Non-note children, which form the point section, stay
    /// hidden until _ShowCollectedPP. The note total is fixed at 2, and the point target is read
    /// back from the on-screen counter. Without a challenge timer the reward text depends on
    /// whether every point was found. With one, the challenge-finished text is used and
    /// DEBUG_MODE_UNLOCKED is saved. The reward text stays hidden until Update finishes counting.
    /// </summary>
    private void _ShowCollectedNotes(bool flag)
    {
        if (collectedNotesParent != null)
        {
            collectedNotesParent.gameObject.SetActive(flag);
            if (flag)
            {
                foreach (Transform child in collectedNotesParent.transform)
                {
                    if (!child.name.Contains("Note"))
                    {
                        child.gameObject.SetActive(false);
                    }
                }
                numCollectedNotesText.text = _CountNumNotesCollected().ToString() + " / 2 MUSIC NOTES COLLECTED";
                _ppCollected = _CountNumPPCollected();
                _currentPPCounter = 0f;
                int totalPoints = Singleton<Rennomex>.GetInstance().TotalNumberPlanetPointsInScene();
                numCollectedPPText.text = "00 / " + totalPoints.ToString() + " PLANET POINTS COLLECTED";
                numCollectedPPPointsText.text = "00";
                if (_challengeTimer == null)
                {
                    collectedPPrewardText.text = _ppCollected >= totalPoints ? "ALL PLANET POINTS COLLECTED.\nCHALLENGE MODE UNLOCKED!" : "COLLECT ALL PLANET POINTS\nTO UNLOCK CHALLENGE MODE.";
                }
                else
                {
                    collectedPPrewardText.text = "CHALLENGE MODE FINISHED.\nTHANKS FOR PLAYING!";
                    SaveLoad.Save(GameData.DEBUG_MODE_UNLOCKED, true);
                }
                collectedPPrewardText.enabled = false;
                AudioController noteClip = Singleton<AudioManager>.GetInstance().PlayClip("music_note");
                // Waits the length of the note clip before the next step.
                Singleton<TimerManager>.GetInstance().StartTimer(noteClip.Time, this, OnShowCollectedNotesMessage);
            }
        }
    }

    /// <summary>
    /// Third step: plays the point sound, shows the point section and starts the counter one second
    /// later.
    /// </summary>
    private void _ShowCollectedPP(bool flag)
    {
        AudioController pointClip = Singleton<AudioManager>.GetInstance().PlayClip("planet_point");
        Singleton<TimerManager>.GetInstance().StartTimer(1f, this, OnStartPPCounter);
        foreach (Transform child in collectedNotesParent.transform)
        {
            if (!child.name.Contains("Note"))
            {
                child.gameObject.SetActive(true);
            }
        }
        // The starting rate covers one tenth of the target per clip length. For example, 30 points
        // and a 1.5-second clip give 0.1*30/1.5 = 2 per second.
        _ppInc = 0.1f * _ppCollected / pointClip.Time;
    }

    private void _UpdateLivesText(PlayerHUD.UpdateLivesData data)
    {
        lives.text = data.lives.ToString();
        // Pads to two digits, so 5 becomes "05" while 12 is unchanged.
        while (lives.text.Length < 2)
        {
            lives.text = "0" + lives.text;
        }
        if (data.flash)
        {
            _CancelTimersAndFlashing();
            playerHead.enabled = true;
            playerHead.GetComponent<FlashingSprite>().enabled = true;
            lives.enabled = true;
            lives.GetComponent<FlashingSprite>().enabled = true;
            livesX.enabled = true;
            livesX.GetComponent<FlashingSprite>().enabled = true;
            _flashLifeTimer = Singleton<TimerManager>.GetInstance().StartTimer(2f, this, OnFlashingLifeDone);
            _hideLifeTimer = Singleton<TimerManager>.GetInstance().StartTimer(4f, this, OnHideLife);
        }
    }

    /// <summary>
    /// Turning an outline into a filled heart sets gainedHealth. Filled hearts come first in the
    /// loop, so on any gain no outline flashes and every effect is cancelled at the end. For
    /// example, with 4 hearts going from 3 health to 2, hearts 2 and 3 both flash. Health 0 flashes
    /// nothing.
    /// </summary>
    private void _SetHealth(int health)
    {
        bool gainedHealth = false;
        for (int i = 0; i < hearts.Count; i++)
        {
            string spriteName;
            if (i < health)
            {
                spriteName = "heart";
            }
            else
            {
                spriteName = "heart outline";
            }
            if (!spriteName.Contains("outline") && hearts[i].spriteName != spriteName)
            {
                gainedHealth = true;
            }
            if (spriteName.Contains("outline") && health != 0 && !gainedHealth)
            {
                hearts[i].GetComponent<FlashingSprite>().enabled = true;
                // Each flashing heart starts its own timer and only the last handle is kept; every
                // timer still delivers OnFlashingHeartDone, which resets all hearts.
                _flashHeartTimer = Singleton<TimerManager>.GetInstance().StartTimer(2f, this, OnFlashingHeartDone);
            }
            hearts[i].spriteName = spriteName;
        }
        if (gainedHealth)
        {
            _CancelTimersAndFlashing();
        }
    }

    /// <summary>
    /// Values above 99 have three characters and switch to the three-digit icon and X. Each branch
    /// toggles objects only when its variant is not already active.
    /// </summary>
    private void _SetPlanetPoints(int points)
    {
        string text = points.ToString().PadLeft(2, '0');
        ppAmount.text = text;
        if (text.Length > 2)
        {
            if (!ppX3digit.gameObject.activeSelf)
            {
                ppX.gameObject.SetActive(false);
                ppIcon.gameObject.SetActive(false);
                ppX3digit.gameObject.SetActive(true);
                ppIcon3digit.gameObject.SetActive(true);
            }
        }
        else if (!ppX.gameObject.activeSelf)
        {
            ppX.gameObject.SetActive(true);
            ppIcon.gameObject.SetActive(true);
            ppX3digit.gameObject.SetActive(false);
            ppIcon3digit.gameObject.SetActive(false);
        }
    }

    private void _StoreNote(Note.NoteType type)
    {
        int index = (int)type;
        EnableNote(type);
        _CancelTimersAndFlashing();
        _ShowNotes(true);
        notes[index].gameObject.GetComponent<FlashingSprite>().enabled = true;
        unlockedText.enabled = true;
        // The note index travels with the flash timer so OnFlashingNotesDone knows which note to
        // stop. The notes hide two seconds after the flash ends.
        _flashNotesTimer = Singleton<TimerManager>.GetInstance().StartTimer(2f, this, OnFlashingNotesDone, index);
        _hideNotesTimer = Singleton<TimerManager>.GetInstance().StartTimer(4f, this, OnHideNotes);
    }

    private void _ClearNotes()
    {
        foreach (UISprite note in notes)
        {
            note.spriteName = "note_empty";
        }
    }

    /// <summary>
    /// The unlock text is hidden whatever the flag is; callers that want it, such as _StoreNote,
    /// enable it afterwards.
    /// </summary>
    private void _ShowNotes(bool flag = true)
    {
        foreach (UISprite note in notes)
        {
            if (note != null)
            {
                note.enabled = flag;
            }
        }
        unlockedText.enabled = false;
        unlockedText.GetComponent<UILabel>().enabled = false;
    }

    private void _ShowLives(bool flag = true)
    {
        playerHead.enabled = flag;
        lives.enabled = flag;
        livesX.enabled = flag;
    }

    private int _CountNumNotesCollected()
    {
        int count = 0;
        foreach (UISprite note in notes)
        {
            if (note.spriteName != "note_empty")
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// The point count is the number shown in ppAmount, so that text must stay numeric or int.Parse
    /// throws FormatException.
    /// </summary>
    private int _CountNumPPCollected()
    {
        return int.Parse(ppAmount.text);
    }

    /// <summary>
    /// Cancelled timers never deliver their done messages, so this method turns off every
    /// FlashingSprite itself after clearing the handles.
    /// </summary>
    private void _CancelTimersAndFlashing()
    {
        if (_flashNotesTimer != null && _flashNotesTimer.IsRunning)
        {
            _flashNotesTimer.Cancel();
        }
        if (_hideNotesTimer != null && _hideNotesTimer.IsRunning)
        {
            _hideNotesTimer.Cancel();
        }
        if (_flashLifeTimer != null && _flashLifeTimer.IsRunning)
        {
            _flashLifeTimer.Cancel();
        }
        if (_hideLifeTimer != null && _hideLifeTimer.IsRunning)
        {
            _hideLifeTimer.Cancel();
        }
        if (_flashHeartTimer != null)
        {
            _flashHeartTimer.Cancel();
        }
        _flashNotesTimer = null;
        _hideNotesTimer = null;
        _flashLifeTimer = null;
        _hideLifeTimer = null;
        _flashHeartTimer = null;
        foreach (UISprite note in notes)
        {
            if (note != null && note.GetComponent<FlashingSprite>() != null)
            {
                note.GetComponent<FlashingSprite>().enabled = false;
            }
        }
        foreach (UISprite heart in hearts)
        {
            if (heart != null && heart.GetComponent<FlashingSprite>() != null)
            {
                heart.GetComponent<FlashingSprite>().enabled = false;
            }
        }
        playerHead.GetComponent<FlashingSprite>().enabled = false;
        lives.GetComponent<FlashingSprite>().enabled = false;
        livesX.GetComponent<FlashingSprite>().enabled = false;
    }

    private void _OnPaused()
    {
        // Option 3's label is blanked unless DEBUG_MODE_UNLOCKED was saved as true; a missing key
        // counts as false.
        bool debugUnlocked = SaveLoad.HasData(GameData.DEBUG_MODE_UNLOCKED);
        if (debugUnlocked)
        {
            bool stored = false;
            SaveLoad.Load(GameData.DEBUG_MODE_UNLOCKED, out stored);
            debugUnlocked = stored;
        }
        if (!debugUnlocked)
        {
            menu.labelList[3].text = string.Empty;
        }
        menu.HighlightOption(0);
        _ShowNotes(true);
        _CancelTimersAndFlashing();
        _ShowMenuOptions(true);
        _ShowLives(true);
    }

    private void _OnUnpaused()
    {
        if (_currentDialog != null)
        {
            _currentDialog.Close();
        }
        _ShowNotes(false);
        _CancelTimersAndFlashing();
        _ShowMenuOptions(false);
        _ShowLives(false);
    }

    private void _ShowMenuOptions(bool flag = true)
    {
        menu.enabled = flag;
        menu.selection.gameObject.SetActive(flag);
        foreach (UILabel label in menu.labelList)
        {
            if (label != null)
            {
                label.enabled = flag;
            }
        }
    }

    /// <summary>
    /// Every option except 0 plays the activate sound. Option 0 resumes the challenge timer and the
    /// game. Options 1 and 3 open MainMenuState with different flags, hide the pause menu and block
    /// pausing until OnClosedLastMenu. Option 2 fades the music over one second and dispatches
    /// OnQuitGame. Any other value only plays the sound.
    /// </summary>
    private void _OnSelectedOption(int option)
    {
        if (option != 0)
        {
            Singleton<AudioManager>.GetInstance().PlayClip("activate");
        }
        switch (option)
        {
            case 0:
                EnableChallengeTimer(true);
                Singleton<PauseScreen>.GetInstance().Unpause();
                Singleton<MessageSubscription>.GetInstance().Dispatch(GameState.OnCanPause, false);
                Singleton<MessageSubscription>.GetInstance().Dispatch(GameState.OnEnableSafePause, true);
                if (_currentDialog != null)
                {
                    _currentDialog.Close();
                }
                break;
            case 1:
                _optionsMenuState = new MainMenuState(this, true, true, false);
                _optionsMenuState.Enter();
                menu.enabled = false;
                menu.gameObject.SetActive(false);
                _ShowNotes(false);
                Singleton<MessageSubscription>.GetInstance().Dispatch(GameState.OnCanPause, false);
                break;
            case 2:
                Singleton<AudioManager>.GetInstance().FadeOut(AudioId.MUSIC, 1f, true);
                if (_currentDialog != null)
                {
                    _currentDialog.Close();
                }
                Singleton<MessageSubscription>.GetInstance().Dispatch(OnQuitGame, null);
                break;
            case 3:
                _optionsMenuState = new MainMenuState(this, true, false, true);
                _optionsMenuState.Enter();
                menu.enabled = false;
                menu.gameObject.SetActive(false);
                _ShowNotes(false);
                Singleton<MessageSubscription>.GetInstance().Dispatch(GameState.OnCanPause, false);
                break;
        }
    }
}
