using UnityEngine;

/// <summary>
/// Touching the Rennomex singleton here makes sure it exists once this scene starts.
/// </summary>
public class IntroScene : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		Engine.Utility.Singleton<Rennomex>.GetInstance();
	}
	
}
