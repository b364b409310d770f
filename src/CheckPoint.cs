/*
 * Broadcasts itself as a checkpoint event each time a Player-tagged collider enters its trigger,
 * so listeners can read its spawn.
 */
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;

[RequireComponent( typeof(Collider) )]
public class CheckPoint : MonoBehaviour
{
    public static string OnCheckPointTriggered = "CheckPoint.OnCheckPointTriggered";
    
    public PlayerSpawn spawn;

    private void Start()
    {
        collider.isTrigger = true;
    }

    private void OnTriggerEnter(Collider otherCollider)
    {
        if (otherCollider.tag == "Player")
        {
            // The collider stays enabled, so each re-entry dispatches again.
            Singleton<MessageSubscription>.GetInstance().Dispatch(OnCheckPointTriggered, this);
        }
    }
}
