using UnityEngine;

/// <summary>
/// A short effect shown at a position, under a parent when one is given, and removed after a few
/// seconds. Every kind is made from the spark particles prefab, as PowerLines makes its sparks.
/// </summary>
public class Sparks : MonoBehaviour
{
	private const string ParticlesPrefab = "Prefabs/Spark particles";
	private const float Lifetime = 3f;

	public static Sparks PlayQuickHit(Transform parent, Vector3 position)
	{
		return _Play(parent, position);
	}

	public static Sparks PlaySmallExplosion(Transform parent, Vector3 position)
	{
		return _Play(parent, position);
	}

	public static Sparks PlaySparks(Vector3 position)
	{
		return _Play(null, position);
	}

	private static Sparks _Play(Transform parent, Vector3 position)
	{
		// Without the prefab an empty object stands in, so callers still get a transform to use.
		GameObject prefab = Resources.Load(ParticlesPrefab) as GameObject;
		GameObject effect = prefab != null ? Instantiate(prefab) as GameObject : new GameObject("Sparks");
		effect.transform.parent = parent;
		effect.transform.position = position;
		Destroy(effect, Lifetime);

		Sparks sparks = effect.GetComponent<Sparks>();
		if (sparks == null)
		{
			sparks = effect.AddComponent<Sparks>();
		}
		return sparks;
	}
}
