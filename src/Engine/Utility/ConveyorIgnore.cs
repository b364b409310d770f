/*
 * Marker component: Conveyor skips any collider whose object carries it.
 */
using UnityEngine;

namespace Engine.Utility
{
	public class ConveyorIgnore : MonoBehaviour
	{
	
	}
}
