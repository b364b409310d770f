/*
 * Gives a ladder a trigger volume and tells the player when the player's collider enters or leaves
 * it. Start sizes the volume from the first rung.
 */
using UnityEngine;
using Engine.Utility;

public class LadderRB : MonoBehaviour
{
	public static string OnEnterLadderCollider = "OnEnterLadderCollider";
	public static string OnExitLadderCollider = "OnExitLadderCollider";
	public static string OnEnterLadder = "OnEnterLadder";
	public static string OnExitLadder = "OnExitLadder";

	public float timeToZSnap = .1f;
	public bool snapX = true;
	public bool snapY = false;
    public float snapZDistance = 0;
	
	void Start ()
	{
		// Ladders should have this collider setup
		if (transform.childCount == 0)
		{
			return;
		}
		
		// Requires a Rungs child holding Step1 with a BoxCollider; the added trigger is one unit
		// taller than that rung.
		BoxCollider rungCollider = transform.FindChild("Rungs").FindChild("Step1").GetComponent<BoxCollider>();
        BoxCollider ladderCollider = gameObject.AddComponent<BoxCollider>();
        ladderCollider.size = rungCollider.size + Vector3.up;
        ladderCollider.isTrigger = true;
        // ladderCollider.gameObject is this object, so the whole ladder moves to the Environment
        // layer.
        ladderCollider.gameObject.layer = LayerMask.NameToLayer("Environment");

        // The center moves down by 4/9 of the height, e.g. size.y 9 gives center y -4, so the
        // volume spans -8.5 to 0.5 and lies mostly below the transform.
        ladderCollider.center = Vector3.down * ladderCollider.size.y * (4f / 9f);
	}
	
	private void OnTriggerEnter(Collider otherCollider)
	{
		if (otherCollider.tag == "Player")
		{
            Player player = Singleton<Rennomex>.GetInstance().GetPlayer();
			
			if (player.collider == otherCollider)
			{
				player.OnMessage(OnEnterLadderCollider, this);
			}
		}
	}
	
	private void OnTriggerExit(Collider otherCollider)
	{
		if (otherCollider.tag == "Player")
		{
            Player player = Singleton<Rennomex>.GetInstance().GetPlayer();
			
			if (player.collider == otherCollider)
			{
				player.OnMessage(OnExitLadderCollider, this);
			}
		}
	}
}
