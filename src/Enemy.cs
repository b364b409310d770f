/*
 * Base for hazards that hurt the player on contact. Trigger enter and stay both send
 * Player.OnTakeDamage when the collider is the player's, and an OnPlayerInCollider message is
 * routed to the same enter handler. Start makes sure a trigger collider exists and attaches the
 * object to a proximity loader.
 */
using UnityEngine;
using Engine.Utility;
using Engine.Messaging;

[RequireComponent(typeof(Collider))]
public abstract class Enemy : Actor
{
    LoadByProximity _proximityLoad;

    Player _player;

    protected Player _FindPlayer ()
    {
        if (_player == null)
        {
            _player = Rennomex.GetInstance().GetPlayer();
        }
        return _player;
    }

	// Use this for initialization
	protected virtual void Awake ()
    {
        collider.isTrigger = true;
	}

    protected virtual void Start()
    {
        if (collider == null)
        {
            // A BoxCollider is added only when no collider is found, and it is then made a
            // trigger.
            gameObject.AddComponent<BoxCollider>();
        }

        collider.isTrigger = true;

         _proximityLoad = NGUITools.FindInParents<LoadByProximity> (gameObject);
        if (_proximityLoad == null)
        {
            _proximityLoad = LoadByProximity.LoadObjectByProximity (transform);
        }
        gameObject.AddComponent<GameObjectBookkeeping>();
    }

    public virtual void Reset ()
    {
    }

    void OnPlayerInCollider (TriggerMessageDispatcher tmd)
    {

    }

    public override void OnMessage(string message, object data)
    {
        if (message == "OnPlayerInCollider")
        {
            // Lets a separate trigger object report a collider through its dispatcher; data must
            // be a TriggerMessageDispatcher or the cast throws.
            OnTriggerEnter(((TriggerMessageDispatcher)data).hitCollider);
        }
    }

    protected virtual void OnTriggerEnter(Collider colliderObject)
    {
        Player player = _FindPlayer ();
        if (player != null && player.collider == colliderObject)
        {
            player.OnMessage (Player.OnTakeDamage, null);
        }
    }
    
    //player in
    protected virtual void OnTriggerStay(Collider colliderObject)
    {
        Player player = _FindPlayer ();
        // Sends damage on every physics step while the player stays inside.
        if (player != null && colliderObject == player.collider)
        {
            player.OnMessage (Player.OnTakeDamage, null);
        }
    }
}
