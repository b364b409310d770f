/*
 * Copies the two flags onto the renderer once, at Start; changes made to them later have no
 * effect.
 */
using UnityEngine;

public class ShadowRenderer : MonoBehaviour
{
	public bool castShadows;
	public bool receiveShadows;

	void Start ()
	{
		renderer.receiveShadows = receiveShadows;
		renderer.castShadows = castShadows;
	}
}
