/*
 * Averages the frame count over each updateFrequency seconds of RealTime and shows the result on
 * an optional label; re-enabling restarts the count from zero.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour
{
	public float updateFrequency = 1f;
	public UILabel label;
 
    private int _frameCounter = 0;
	private int _cachedFPS = 0;
	private float _time = 0;
    public int FPS{get{return _cachedFPS;}}
 
    private void OnEnable()
    {
        _frameCounter = 0;
		_cachedFPS = 0;
		_time = 0f;
		
		if(label != null)
		{
			label.text = "0";
		}
    }
 
    private void Update()
    {
        _frameCounter++;
		_time += RealTime.deltaTime;
	 
        if(_time >= updateFrequency)
        {
			// For example, 60 frames in a 1-second window give 60. Subtracting rather than zeroing
			// keeps the overshoot for the next window.
			_cachedFPS = (int)(_frameCounter / updateFrequency);
			_time -= updateFrequency;
            _frameCounter = 0;
			
			if(label != null)
			{
				label.text = FPS.ToString();
			}
        }
    }
}
