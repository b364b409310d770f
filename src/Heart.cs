using UnityEngine;

/// <summary>
/// Heart
/// Collectible that is forwarded to the player when consumed.
/// </summary>
public class Heart : Consumable {
    public static string OnConsumeHeart = "OnConsumeHeart";

    protected override void _OnConsume(Collider colliderObject) {
        base._OnConsume(colliderObject);

        // Marked consumed before forwarding, so the heart counts as taken even when the player
        // handles the message.
        _isConsumed = true;
        _ForwardToPlayer(colliderObject, OnConsumeHeart, null);
    }
}
