/*
 * Dispatches a teleport event, with itself as data, when the player moves through this trigger
 * along directionToWalk. Stay runs the same check as enter, so a player who stops inside and then
 * walks on is still caught. TeleportedHere disables the check until the player's collider exits,
 * and that exit re-enables it.
 */
using UnityEngine;
using Engine.Messaging;
using Engine.Utility;

[RequireComponent( typeof(Collider) )]
public class Teleport : MonoBehaviour
{
    public static string OnTeleport = "OnTeleport";

    public PlayerSpawn destination;
    public float distanceToWalk = 1;
    public Vector3 directionToWalk;
    
    private Player _player;
    private bool _isEnabled = false;
    
    void Start()
    {
        collider.isTrigger = true;

        _isEnabled = true;
    }

    public void TeleportedHere(Vector3 lastDirection)
    {
        _isEnabled = false;
    }
    
    void OnTriggerEnter(Collider other)
    {
        if (_isEnabled)
        {
            Player p = _FindPlayer();

            if (p.collider == other)
            {
                RaycastCharacterController controller = p.GetComponent<RaycastCharacterController>();
                // Fires while on a conveyor, or when the current or last velocity projects above
                // 0.01 onto directionToWalk; e.g. direction (1,0,0) with velocity (2,0,0) gives 2
                // and fires, while (-2,0,0) gives -2 and does not.
                if (p.IsOnConveyor || Vector3.Dot(directionToWalk, controller.Velocity) > 0.01f || Vector3.Dot(directionToWalk, controller.LastVelocity) > 0.01f)
                {
                    _Teleport();
                }
            }
        }
    }

    void OnTriggerStay(Collider other)
    {
        OnTriggerEnter(other);
    }

    void OnTriggerExit(Collider other)
    {
        Player p = Singleton<Rennomex>.GetInstance().GetPlayer();
        
        if (p.collider == other)
        {
            // Player is no longer inside trigger, so enable trigger again
            _isEnabled = true;
        }
    }
    
    private void _Teleport()
    {
        Singleton<MessageSubscription>.GetInstance().Dispatch(OnTeleport, this);
    }
    
    private Player _FindPlayer()
    {
        if (_player == null)
        {
            _player = Singleton<Rennomex>.GetInstance().GetPlayer();
        }
        
        return _player;
    }
}
