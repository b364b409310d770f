/*
 * Turns a GameObject on indirectly: it creates a temporary object whose Start activates the target
 * and then destroys the temporary object, so the activation happens only when Unity calls that
 * Start.
 */
using UnityEngine;


public class StealthReactivateGO : MonoBehaviour
{
	public GameObject remoteObject;
	
	void Start()
	{
		if( remoteObject != null )
			remoteObject.SetActive( true );
		
		Destroy( gameObject );
	}
	
	
	public static void StealhReactivate( GameObject obj )
	{
		GameObject go = new GameObject( typeof( StealthReactivateGO ).Name );
		StealthReactivateGO singleton = go.AddComponent<StealthReactivateGO>();
		singleton.remoteObject = obj;
	}
	
}
