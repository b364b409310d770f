/*
 * Follows its own enabled state onto the listed touch joysticks and buttons, turning them on and
 * off together with this component.
 */
using UnityEngine;


public class TouchControllerExample : MonoBehaviour
{
	public TouchJoystick[] joysticks;
	public TouchButton[] buttons;
	private bool _isQuiting;
	

	void OnEnable()
	{
		_Enable(true);
	}
	
	
	void OnDisable()
	{
		_Enable(false);
	}
	
	
	void OnApplicationQuit()
	{
		_isQuiting = true;
	}
	
	
	private void _Enable(bool flag)
	{
		// Once the application has begun quitting, nothing is toggled during the OnDisable calls
		// that come with shutdown.
		if( _isQuiting )
			return;
		
		if( joysticks != null )
		{
			foreach(TouchJoystick touchJoy in joysticks)
			{
				touchJoy.enabled = flag;
			}
		}
		
		if( buttons != null )
		{
			foreach(TouchButton touchButton in buttons)
			{
				touchButton.enabled = flag;
			}
		}
	}
}
