using UnityEngine;

/// <summary>
/// Holds no fields and has empty Start and Update methods.
/// </summary>
public class LevelData : MonoBehaviour
{

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
