/*
 * Freezes gameplay for as long as the `PauseScreen` singleton exists. When the singleton starts,
 * `Start` gathers the enabled behaviours of many gameplay types, the non-kinematic rigidbodies,
 * the ropes and the box colliders, and then switches them all off. `OnDestroy` switches them back
 * on and restores the player's input. `Pause` dims the screen, lowers the volume, turns on the
 * blur and suspends timers. `Unpause` reverses these steps and destroys the singleton, which runs
 * `OnDestroy`. A quit message sets a flag so that the jump is not re-enabled while the game is
 * quitting.
 */
using System.Collections.Generic;
using Engine.Audio;
using Engine.Cameras;
using Engine.Messaging;
using Engine.Utility;

using UnityEngine;
using CharacterController = Engine.Utility.CharacterController;

public class PauseScreen : Singleton<PauseScreen>, IMessageReceiver
{
    List<GameObject> _objects;
    List<Behaviour> _behaviors;
    List<Collider> _objColliders;
    List<UltimateRope> _ropes;
    List<Rigidbody> _bodies;
    /// <summary>
    /// Set only by the `OnQuitGame` message and checked in `_EnableObjects`.
    /// </summary>
    bool _isQuitingGame = false;
    /// <summary>
    /// Filled from the player's x and y input in `Start`, so z is always 0. `OnDestroy` writes it
    /// back.
    /// </summary>
    Vector3 _prevInput = Vector3.zero;
    public static string OnPaused = "Pause.OnPause";
    public static string OnUnpaused = "Pause.OnUnpause";

    public void Pause()
    {
        Rennomex.GetInstance().AddVerticalControllerEnabler();
        // Timers with these two messages keep running while paused. All other active timers are
        // suspended.
        TimerManager.GetInstance().DisableAllActiveTimers(new List<string>(){Rennomex.OnHideHorizontalDPad, AudioController.OnClipDone});
        MessageSubscription.GetInstance().Dispatch(OnPaused, null);
        ScreenFade.StaticFade(.5f, ScreenFadeLayer.Pause);
        AudioManager.GetInstance().SetVolume(AudioId.ALL, .5f);
        Camera.main.GetComponent<BlurEffect>().enabled = true;
        AudioManager.GetInstance().PlayClip("pause");
    }

    public void Unpause()
    {
        Rennomex.GetInstance().SubtractVerticalControllerEnabler();
        TimerManager.GetInstance().EnableAllActiveTimers();
        MessageSubscription.GetInstance().Dispatch(OnUnpaused, null);
        ScreenFade.FadeIn(null, .1f, ScreenFadeLayer.Pause);
        AudioManager.GetInstance().SetVolume(AudioId.ALL, 1f);
        // Destroying the singleton runs `OnDestroy`, which brings back everything that `Start`
        // switched off.
        PauseScreen.DestroySingleton();
        AudioManager.GetInstance().PlayClip("pause");
  }

    public void OnMessage(string message, object data)
    {
        if(message == PlayerHUD.OnQuitGame)
        {
            _isQuitingGame = true;
        }
    }

    void Start()
    {
        // Subscribed here and unsubscribed in `OnDestroy`, so the quit flag is only caught while
        // the pause screen exists.
        MessageSubscription.GetInstance().Subscribe(PlayerHUD.OnQuitGame, this);
        _behaviors = new List<Behaviour>();
        _objColliders = new List<Collider>();
        _objects = new List<GameObject>();
        _ropes = new List<UltimateRope>();
        _bodies = new List<Rigidbody>();

        // Each `_Add` helper skips a null array, so a type with no match, or a failed cast, adds
        // nothing.
        _AddRopes(FindObjectsOfType(typeof(UltimateRopeLink)) as UltimateRope[]);

        _AddBehaviors(FindObjectsOfType(typeof(Engine.Utility.Actor)) as MonoBehaviour[]);
        _AddBehaviors(FindObjectsOfType(typeof(CharacterMotorCS)) as MonoBehaviour[]);
        _AddBehaviors(FindObjectsOfType(typeof(CharacterController)) as MonoBehaviour[]);
        _AddBehaviors(FindObjectsOfType(typeof(BaseAI)) as MonoBehaviour[]);
        _AddBehaviors(FindObjectsOfType(typeof(UISpriteAnimation)) as MonoBehaviour[]);

        _AddBehaviors(FindObjectsOfType(typeof(Animation)) as Behaviour[]);
        _AddBodies(FindObjectsOfType(typeof(Rigidbody)) as Rigidbody[]);

        _AddBehaviors(FindObjectsOfType(typeof(CameraNode)) as MonoBehaviour[]);
        _AddBehaviors(FindObjectsOfType(typeof(CameraSwitch)) as MonoBehaviour[]);
        _AddBehaviors(FindObjectsOfType(typeof(CameraVisitor)) as MonoBehaviour[]);

        _AddBehaviors(FindObjectsOfType(typeof(FlashingSprite)) as MonoBehaviour[]);
        _AddBehaviors(FindObjectsOfType(typeof(RaycastCharacterController)) as MonoBehaviour[]);
        _AddBehaviors(FindObjectsOfType(typeof(SimpleCharacterInput)) as MonoBehaviour[]);
        _AddBehaviors(FindObjectsOfType(typeof(Conveyor)) as MonoBehaviour[]);
        _AddBehaviors(FindObjectsOfType(typeof(UltimateRope)) as MonoBehaviour[]);

        _AddColliders(FindObjectsOfType(typeof(BoxCollider)) as Collider[]);

        object[] tweens = FindObjectsOfType(typeof(UITweener));
        List<UITweener> behaviors = new List<UITweener>();
        // Tweeners of type `TweenSpriteSize` are left running during the pause. Every other
        // tweener is frozen with the behaviours.
        foreach (UITweener tween in tweens)
        {
            if (!(tween is TweenSpriteSize))
            {
                behaviors.Add(tween);
            }

        }

        _AddBehaviors(behaviors.ToArray());

        RaycastCharacterController player = Rennomex.GetInstance().GetPlayer().GetComponent<RaycastCharacterController>();

        // The player cannot jump while paused. `_EnableObjects` sets the jump again afterwards.
        player.jump.canJump = false;

        _prevInput = new Vector2(player.characterInput.x, player.characterInput.y);
       
        // Everything is recorded before anything is disabled, so the lists hold exactly what was
        // active at pause time.
        _EnableObjects(false);

    }

    void OnDestroy()
    {
        MessageSubscription.GetInstance().Unsubscribe(PlayerHUD.OnQuitGame, this);
        _EnableObjects(true);

        if (Camera.main != null)
            Camera.main.GetComponent<BlurEffect>().enabled = false;

        Player player = Rennomex.GetInstance().GetPlayer();

        if (player != null)
        {
            RaycastCharacterController rayPlayer = player.GetComponent<RaycastCharacterController>();

            // The input is restored through `SimpleCharacterInput2`, so the player's direction
            // before the pause is set again.
            SimpleCharacterInput2 simpleInput = rayPlayer.characterInput as SimpleCharacterInput2;
            simpleInput.SetInput(_prevInput);
        }
    }

    /// <summary>
    /// Collects the game objects of enabled behaviours, skipping names that contain "Kite Rope
    /// Collider". `_EnableObjects` deactivates and reactivates these objects as a whole.
    /// </summary>
    private void _AddObjects(MonoBehaviour[] monos)
    {
        if (monos != null)
        {
            for (int i = 0; i < monos.Length; ++i)
            {
                if (monos[i].enabled && !monos[i].name.Contains("Kite Rope Collider"))
                {
                    _objects.Add(monos[i].gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Only enabled behaviours are recorded, so a behaviour that was already off stays off after
    /// resume.
    /// </summary>
    private void _AddBehaviors(Behaviour[] monos)
    {
        if (monos != null)
        {
            for (int i = 0; i < monos.Length; ++i)
            {
                if (monos[i].enabled)
                {
                    _behaviors.Add(monos[i]);
                }
            }
        }
    }

    private void _AddColliders(Collider[] monos)
    {
        if (monos != null)
        {
            for (int i = 0; i < monos.Length; ++i)
            {
                // Named rope colliders, the "dpad" and "startbutton" objects, and colliders on the
                // Environment layer are never recorded, so they stay active during the pause.
                if (monos[i].enabled && !monos[i].name.Contains("Kite Rope Collider") && monos[i].name != "dpad" && monos[i].name != "startbutton" && monos[i].gameObject.layer != LayerMask.NameToLayer("Environment"))
                {
                    _objColliders.Add(monos[i]);
                }
            }
        }
    }

    // A body has no enabled flag: one that physics moves is held as kinematic during the pause.
    private void _AddBodies(Rigidbody[] bodies)
    {
        if (bodies != null)
        {
            for (int i = 0; i < bodies.Length; ++i)
            {
                if (!bodies[i].isKinematic)
                {
                    _bodies.Add(bodies[i]);
                }
            }
        }
    }

    /// <summary>
    /// Ropes are recorded whatever their state, so on resume every listed rope object is activated.
    /// </summary>
    private void _AddRopes(UltimateRope[] ropes)
    {
        if (ropes != null)
        {
            for (int i = 0; i < ropes.Length; ++i)
            {
                _ropes.Add(ropes[i]);
                
            }
        }
    }

    /// <summary>
    /// The default `true` resumes. `false` freezes. `Start` calls it with false and `OnDestroy`
    /// with true.
    /// </summary>
    private void _EnableObjects(bool flag = true)
    {
        for (int i = 0; i < _objects.Count; ++i)
        {
            if (_objects[i] != null)
            {
                _objects[i].SetActive(flag);
            }

        }
        //3rd loop disable behaviors immediately, then enable objects first before they're enabled.
        //Fix for nasty issue with IK/Animation where over a few frames, spider legs retract during pause exit 
        if (flag)
        {
            for (int i = 0; i < _behaviors.Count; ++i)
            {
                if (_behaviors[i] != null)
                {
                    _behaviors[i].enabled = flag;
                }
            }

            for (int i = 0; i < _objColliders.Count; ++i)
            {
                if (_objColliders[i] != null)
                {
                    _objColliders[i].enabled = flag;
                }
            }
            
        }
        else
        {
            for (int i = 0; i < _objColliders.Count; ++i)
            {
                if (_objColliders[i] != null)
                {
                    _objColliders[i].enabled = flag;
                }
            }
            for (int i = 0; i < _behaviors.Count; ++i)
            {
                if (_behaviors[i] != null)
                {
                    _behaviors[i].enabled = flag;
                }
            }
        }

        // Recorded bodies are kinematic while paused and become dynamic again on resume.
        for (int i = 0; i < _bodies.Count; ++i)
        {
            if (_bodies[i] != null)
            {
                _bodies[i].isKinematic = !flag;
            }
        }

        for (int i = 0; i < _ropes.Count; ++i)
        {
            if (_ropes[i] != null)
            {
                _ropes[i].gameObject.SetActive(flag);
            }
        }

        // This runs on both pause and resume unless the game is quitting. The jump is cleared
        // first, and then `SafeEnableJump` decides whether it comes back.
        if (!_isQuitingGame)
        {
            Rennomex.GetInstance().GetPlayer().GetComponent<RaycastCharacterController>().jump.canJump = false;
            Rennomex.GetInstance().GetPlayer().SafeEnableJump();
        }
    }
}
