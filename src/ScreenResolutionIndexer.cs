using UnityEngine;

/**
* <summary>
* Used to store/set a list of screen sizes.
* </summary>
*/

//can be attached to any gameobject to control screen resolution

public class ScreenResolutionIndexer : MonoBehaviour {

	#region Private Data Members
	
	//list of screen resolutions
	private Vector2[] _resolutions;
	
	//current index
	private int _currentResolution = -1;
	
	#endregion
	
	#region Public Methods

  public void SetResolution( int index ) {
    // Indices past the end are ignored, and so is the index already in use. Negative indices are
    // not checked.
    if ( _currentResolution != index && index < _resolutions.Length ) {
      _currentResolution = index;
      _SetResolution( );
    }
  }
	
	//the resolutions of the system
	public Vector2[] Resolutions {
		get {
			return _resolutions;
		}
		set {
			_resolutions = value;
			
			//find the index closest to our current resolution
			_currentResolution = _ResolutionToOption(new Vector2(Screen.currentResolution.width, Screen.currentResolution.height));
		}
	}
	
	//the current selected resolution index
	public int CurrentResolutionIndex {
		get {
			return _currentResolution;
		}
	}
	
	#endregion
	
	#region Private Methods
	
	//update the screen resolution
	private void _SetResolution() {
		Vector2 res = _resolutions[_currentResolution];
		Screen.SetResolution((int)res.x, (int)res.y, Screen.fullScreen);
	}
	
	//finds the option for a resolution
	private int _ResolutionToOption(Vector2 resolution) {
		
		//initialize to the largest possible
		float distance = float.MaxValue;
		// Stays -1 when the list is empty.
		int bestOption = -1;
		
		for(int i = 0; i < _resolutions.Length; ++i) {
			Vector2	current = _resolutions[i];
			// Squared distance is enough for comparing. For example, 1280x720 against 1280x768
			// gives 2304.
			float curDist = (resolution - current).sqrMagnitude;
			
			if(curDist < distance) {
				distance = curDist;
				bestOption = i;
			}
		}
		
		return bestOption;
	}
	
	#endregion
}
