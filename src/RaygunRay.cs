using UnityEngine;

/// <summary>
/// The raygun shot: a trigger on the PlayerAttack layer, which enemies take as a hit, that travels
/// from where it was fired in the direction the player faced and is removed after a short time.
/// </summary>
public class RaygunRay : MonoBehaviour
{
	public float speed = 30f;
	public float lifetime = 0.5f;

	private float _facing;

	/// <summary>
	/// facing is +1 for right and -1 for left.
	/// </summary>
	public static RaygunRay ShootRay(Vector3 origin, float facing)
	{
		GameObject shot = new GameObject("Raygun Ray");
		shot.layer = LayerMask.NameToLayer("PlayerAttack");
		shot.transform.position = origin;

		SphereCollider hitArea = shot.AddComponent<SphereCollider>();
		hitArea.isTrigger = true;
		hitArea.radius = 0.3f;
		// A kinematic body lets the moving trigger report its hits.
		shot.AddComponent<Rigidbody>().isKinematic = true;

		RaygunRay ray = shot.AddComponent<RaygunRay>();
		ray._facing = facing;
		Destroy(shot, ray.lifetime);
		return ray;
	}

	private void Update()
	{
		transform.position += Vector3.right * _facing * speed * Time.deltaTime;
	}
}
