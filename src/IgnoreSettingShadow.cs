using UnityEngine;

/// <summary>
/// Both methods are empty, so this component runs no logic of its own.
/// </summary>
public class IgnoreSettingShadow : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
