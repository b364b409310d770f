using UnityEngine;


public class TriggerEnableDisableObjects : MonoBehaviour
{
	public GameObject[] enableObjects;
	public GameObject[] disableObjects;
	public string triggerWithTag = "Player";
	
	
	void Start()
	{
		// make sure we are a trigger
		collider.isTrigger = true;
	}
	
	// Called when any other collider enters our trigger collider
	void OnTriggerEnter( Collider other )
	{
		// Enabling runs before disabling, so an object in both lists ends up inactive.
		if( other.tag == triggerWithTag )
		{
			// activate objects
			foreach( GameObject obj in enableObjects )
				obj.SetActive( true );
			
			// deactivate other objects
			foreach( GameObject obj in disableObjects )
				obj.SetActive( false );
			
		}
	}
	
}
