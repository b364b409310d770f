/*
 * Collectible that, when consumed, marks itself consumed and forwards OnConsumePlanetPoint to the
 * player with no payload.
 */
using UnityEngine;
using Engine.Messaging;
using Engine.Utility;
using Engine.StateMachine;

public class PlanetPoint : Consumable {
	
	public static string OnConsumePlanetPoint = "PP.OnConsumePlanetPoint";
	public static string OnShortCircuit = "PP.OnShortCircuit";
	
	protected override void Awake() {
		
		base.Awake();
		
		
		foreach (UISprite spr in _sprites) {
			spr.MakePixelPerfect();
			// Sprites with a nonzero Y rotation are drawn flipped horizontally.
			if (spr.transform.rotation.eulerAngles.y != 0) {
				spr.flip = UIBasicSprite.Flip.Horizontally;
			}
		}
	}
	
	protected override void _OnConsume (Collider colliderObject) {
		base._OnConsume(colliderObject);
		_isConsumed = true;
		_ForwardToPlayer(colliderObject, OnConsumePlanetPoint, null);
	}
}
