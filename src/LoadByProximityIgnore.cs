/*
 * When destroyed, asks the nearest LoadByProximity above it to re-evaluate, including children it
 * had skipped.
 */
using UnityEngine;

public class LoadByProximityIgnore : MonoBehaviour
{
	void OnDestroy ()
	{
		LoadByProximity loader = NGUITools.FindInParents<LoadByProximity>(gameObject);
		if (loader != null)
		{
			loader.Evaluate();
		}
	}
}
