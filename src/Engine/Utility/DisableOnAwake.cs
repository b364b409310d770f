/*
 * Registers the object with GameObjectBookkeeping in Awake, then deactivates it at Start, so it
 * stays in the lookups while hidden.
 */
using UnityEngine;

namespace Engine.Utility
{
	[RequireComponent(typeof(GameObjectBookkeeping))]
	public class DisableOnAwake : MonoBehaviour
	{
		private void Awake()
		{
			if(GetComponent<GameObjectBookkeeping>() == null)
			{
				gameObject.AddComponent<GameObjectBookkeeping>();
			}
		}
		
		private void Start()
		{
			gameObject.SetActive(false);
		}
	}
}
