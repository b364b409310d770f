/*
 * Toggles the visibility of a sprite and/or label on the same object every 1/fps seconds. Enabling
 * or disabling the component forces both visible, so they are not left hidden when flashing stops.
 */
using UnityEngine;

public class FlashingSprite : MonoBehaviour 
{
	public float fps = 30;
	
	private UISprite _sprite;
	private UILabel _label;
	private float _time;
	
	private void Awake()
	{
		_sprite = GetComponent<UISprite>();
		_label = GetComponent<UILabel>();
	}
	
	private void Update()
	{
		_time -= Time.deltaTime;
		
		if(_time <= 0)
		{
			_Flash();
		}
	}
	
	private void OnEnable()
	{
		if(_sprite != null)
		{
			_sprite.Visible = true;
		}
		
		if(_label != null)
		{
			_label.Visible = true;
		}
		
		// With fps 30, the first toggle comes about 0.033 seconds after enabling.
		_time = 1f / fps;
	}
	
	private void _Flash()
	{
		if(_sprite != null)
		{
			_sprite.Visible = !_sprite.Visible;
		}
		
		if(_label != null)
		{
			_label.Visible = !_label.Visible;
		}
		
		_time = 1f / fps;
	}
	
	private void OnDisable()
	{
		if(_sprite != null)
		{
			_sprite.Visible = true;
		}
		
		if(_label != null)
		{
			_label.Visible = true;
		}
	}
}
