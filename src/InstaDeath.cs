/*
 * Sends the player an instant-death message when the player's own collider enters this trigger;
 * other colliders are ignored.
 */
using Engine.Utility;
using UnityEngine;

[RequireComponent( typeof(Collider) )]
public class InstaDeath : MonoBehaviour
{
	private void OnTriggerEnter(Collider otherCollider)
	{
        Player player = Singleton<Rennomex>.GetInstance().GetPlayer();
        if (player.collider == otherCollider)
        {
            player.OnMessage(Player.OnInstantDeath, this);
        }
	}
}
