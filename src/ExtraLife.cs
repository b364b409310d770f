/*
 * Grants a life: after the base pickup effects it marks itself consumed and sends OnConsumeLife to
 * the player.
 */
using UnityEngine;

public class ExtraLife : Consumable
{
    public float minDistanceAudio = 20.0f;
    public float maxDistanceAudio = 40.0f;

    public static string OnConsumeLife = "OnConsumeLife";

    protected override void _OnConsume(Collider colliderObject)
    {
        base._OnConsume(colliderObject); 
        _isConsumed = true;
        //transmit the consume to the player
        _ForwardToPlayer(colliderObject, OnConsumeLife);
    }
}
