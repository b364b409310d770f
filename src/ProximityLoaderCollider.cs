/*
 * Marks the trigger sphere that LoadByProximity areas react to; it holds no logic of its own.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class ProximityLoaderCollider : MonoBehaviour
{
}
