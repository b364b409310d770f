/*
 * Base for pickups the player collects by touching them. Awake gathers the child sprites, attaches
 * the object to a proximity loader on the Consumables layer and makes the collider a trigger. A
 * touch by a Player-tagged collider runs _OnConsume, which hides the sprites, plays the halo clip
 * and can schedule destruction. Update deactivates the object once it is consumed and its
 * animation has stopped, and Restore undoes the consumption.
 */
using UnityEngine;
using Engine.Utility;
using Engine.Audio;
using Engine.Messaging;
using System.Collections.Generic;

public abstract class Consumable : Actor
{
    public string consumeSFXName;
    public AnimationClip animClip;
    public AnimationClip haloClip;

    protected bool _isConsumed = false;
    
    protected List<UISprite> _sprites;

    private TimerManager.Timer _disappearTimer = null;

    private LoadByProximity _proximityLoad;

    private bool _deleteOnConsume = false;

    public bool DeleteOnConsume
    {
        get
        {
            return _deleteOnConsume;
        }
        set
        {
            _deleteOnConsume = value;
        }
    }

    private Player _player;

    protected virtual void Awake()
    {
        _sprites = new List<UISprite> (GetComponentsInChildren<UISprite>());

        // Reuses a LoadByProximity from a parent when there is one, otherwise creates one for this
        // transform.
        _proximityLoad = NGUITools.FindInParents<LoadByProximity> (gameObject);
        if (_proximityLoad == null)
        {
            _proximityLoad = LoadByProximity.LoadObjectByProximity (transform);
        }
        _proximityLoad.gameObject.layer = LayerMask.NameToLayer("Consumables");

        gameObject.AddComponent<GameObjectBookkeeping>();

        collider.isTrigger = true;
    }

    public void Restore ()
    {
        Object.DestroyImmediate(GetComponent<LoadByProximityIgnore>());

        _isConsumed = false;

        foreach (UISprite sprite in _sprites)
        {
            sprite.enabled = true;
        }

        if (animation != null)
        {
            animation.Stop();
            animation.clip = animClip;
            animation.enabled = false;
            animation.enabled = true;
            animation.Play();
        }
    }
	
    protected virtual void Update()
    {
        // _OnConsume does not set _isConsumed itself; subclasses or ShortCircuitConsume set it,
        // and only then does the object hide after its halo animation ends.
        if (_isConsumed && animation != null && !animation.isPlaying)
        {
            gameObject.SetActive(false);
        }
    }
    
    void OnTriggerEnter(Collider colliderObject)
    {
        if (!_isConsumed && colliderObject.tag == "Player")
        {
            _OnConsume(colliderObject);
        }
    }
    
    protected virtual void _OnConsume(Collider colliderObject)
    {
        //turn off proximity hiding
        if (GetComponent<LoadByProximityIgnore>() == null)
        {
            gameObject.AddComponent<LoadByProximityIgnore>();
        }

        // An empty name skips the sound; ShortCircuitConsume relies on this to consume silently.
        if (consumeSFXName != string.Empty)
        {
            AudioManager.GetInstance().PlayClip(consumeSFXName);
        }
        foreach (UISprite sprite in _sprites)
        {
            sprite.enabled = false;
        }

        if (animation != null)
        {
            animation.Stop();
            animation.clip = haloClip;
            animation.Play();
        }
        
        if (_deleteOnConsume)
        {
            // When this is the parent's only child, the whole parent is destroyed after one second
            // instead of just this object.
            if (transform.parent.childCount == 1)
            {
                Destroy(transform.parent.gameObject, 1f);
            }
            else
            {
                Destroy(transform.gameObject, 1f);
            }
        }
 	}

    protected void _ForwardToPlayer (Collider collider, string message, object data = null)
    {
        Player player = _FindPlayer ();
        // Forwards only when the touching collider belongs to the player, so other colliders get
        // no message.
        if (player.collider == collider)
        {
            player.OnMessage(message, data);
        }
    }

    protected Player _FindPlayer ()
    {
        if (_player == null)
        {
            _player = Rennomex.GetInstance().GetPlayer();
        }
        return _player;
    }

    public bool IsConsumed
    {
        get
        {
            return _isConsumed;
        }
    }


    public void ShortCircuitConsume()
    {
        // Passes its own collider because no player touched it, and restores the sound name
        // afterwards.
        string tmp = consumeSFXName;
        consumeSFXName = string.Empty;
        _OnConsume(collider);
        consumeSFXName = tmp;
        _isConsumed = true;
    }
}
