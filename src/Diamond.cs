/*
 * Consumes exactly as PlanetPoint does, adding no behaviour of its own.
 */
using UnityEngine;
using Engine.Utility;

public class Diamond : PlanetPoint
{
    protected override void _OnConsume(Collider colliderObject)
    {
        base._OnConsume(colliderObject);
    }
}
