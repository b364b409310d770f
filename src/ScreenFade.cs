using UnityEngine;
using Engine.Utility;
using Engine.Messaging;

/// <summary>
/// A singleton full-screen black overlay drawn by its own orthographic camera. It survives scene
/// loads.
/// </summary>
[RequireComponent(typeof(Camera))]
[RequireComponent(typeof(GUITexture))]
public class ScreenFade : Singleton<ScreenFade>
{
	public static string OnFadeOutDone = "ScreenFade.OnFadeOutDone";
	public static string OnFadeInDone = "ScreenFade.OnFadeOInDone";

	private static Texture2D _texture;
	private float _fade;
	private float _fadeDirection;
	private float _fadeDuration;
	private string _message;
	private object _data;
	private IMessageReceiver _receiver;

	protected override void Awake ()
	{
		base.Awake();
		guiTexture.texture = GetTexture();
		// The inset overshoots the screen edges so no border shows.
		guiTexture.pixelInset = new Rect(-10, -10, Screen.width + 10, Screen.height + 10);

		// set up dummy camera
		camera.orthographic = true;
		camera.nearClipPlane = 0;
		camera.farClipPlane = 0.1f;
		camera.orthographicSize = 1;
		camera.clearFlags = CameraClearFlags.Depth;
		
		// use TransparentFX layer
		gameObject.layer = LayerMask.NameToLayer("TransparentFX");
		camera.cullingMask = gameObject.layer << 1;
		
		// don't destroy across scene boundaries
		DontDestroyOnLoad(gameObject);
	}

	private void Start()
	{
		if(GameObject.FindObjectOfType<GUILayer>() == null)
		{
			gameObject.AddComponent<GUILayer>();
		}
		_SetMaterialAlpha(_fade);
	}
	
	private void Update()
	{
		// Re-activates the first-child chain every frame.
		OnEnable();
		float oldFade = _fade;
		if(_fadeDirection != 0)
		{
			// The rate is 1/duration per second, so a duration of 2 moves the fade 0.5 per second;
			// no duration reaches the end at once, even while time is paused.
			_fade += _fadeDirection * (_fadeDuration > 0 ? Time.deltaTime / _fadeDuration : 1);
		}

		_fade = Mathf.Clamp(_fade, 0, 1);

		if(oldFade != _fade)
		{
			_SetMaterialAlpha(_fade);
		}

		// At either end the receiver is notified once and then cleared. Reaching 0 destroys the
		// overlay.
		if(_fade >= 1 || _fade <= 0)
		{
			if(_fade <= 0)
			{
				Destroy(gameObject);
			}
			_fadeDirection = 0;
			if(_receiver != null)
			{
				_receiver.OnMessage(_message, _data);
			}
			_receiver = null;
		}
	}

	// Assures that children are also active
	private void OnEnable()
	{
		Transform target = transform;
		while(target != null)
		{
			target.gameObject.SetActive(true);
			if(target.childCount > 0)
			{
				target = target.GetChild(0);
			}
			else
			{
				target = null;
			}
		}
	}

	private void _SetMaterialAlpha(float alpha)
	{
		Color color = guiTexture.color;
		// The alpha is halved, so a full fade-out reaches only 0.5 opacity.
		color.a = alpha * 0.5f; // Multiply by .5 because this fade on death takes .5 seconds -- artifact of player
		guiTexture.color = color;
	}

	public static ScreenFade FadeOut(IMessageReceiver receiver, float fadeDuration = 1, int cameraDepth = 99)
	{
		return ScreenFade.FadeOut(receiver, OnFadeOutDone, null, fadeDuration, cameraDepth);
	}

	public static ScreenFade FadeOut(IMessageReceiver receiver, string message, object data = null, float fadeDuration = 1, int cameraDepth = 99)
	{
		ScreenFade fade = _CreateFade(receiver, fadeDuration, cameraDepth);
		fade.enabled = true;
		fade._fadeDirection = 1;
		fade._message = message;
		fade._data = data;
		// With no duration, the fade is snapped to its end value so the next Update completes it
		// and notifies.
		if(fadeDuration <= 0)
		{
			// See if we can make the faded out screen appear during the downtime
			fade.Update();
			fade._fade = 1;
		}
		return fade;
	}

	public static ScreenFade FadeIn(IMessageReceiver receiver, float fadeDuration = 1, int cameraDepth = 99)
	{
		return ScreenFade.FadeIn(receiver, OnFadeInDone, null, fadeDuration, cameraDepth);
	}

	public static ScreenFade FadeIn(IMessageReceiver receiver, string message, object data = null, float fadeDuration = 1, int cameraDepth = 99)
	{
		ScreenFade fade = _CreateFade(receiver, fadeDuration, cameraDepth);
		fade.enabled = true;
		fade._fadeDirection = -1;
		fade._message = message;
		fade._data = data;
		if(fadeDuration <= 0)
		{
			// See if we can make the faded out screen appear during the downtime
			fade.Update();
			fade._fade = 0;
		}
		return fade;
	}
	
	/// <summary>
	/// Sets a fixed level with no receiver. The value is clamped to 0..1, and a value of 0 destroys
	/// the overlay.
	/// </summary>
	public static ScreenFade StaticFade(float fadeValue, int cameraDepth = 99)
	{
		ScreenFade fade = _CreateFade(null, 0, cameraDepth);
		fade._fadeDirection = 0;
		fade._fade = fadeValue;
		fade.Update();
		fade._SetMaterialAlpha(fade._fade);
		return fade;
	}

	private static ScreenFade _CreateFade(IMessageReceiver receiver, float fadeDuration, int cameraDepth)
	{
		ScreenFade fade = GetInstance();
		fade._fadeDuration = fadeDuration;
		fade._receiver = receiver;
		fade.camera.depth = cameraDepth; // 99
		return fade;
	}

	/// <summary>
	/// A shared 1x1 black texture, created on first use.
	/// </summary>
	public static Texture2D GetTexture()
	{
		if(_texture == null)
		{
			_texture = new Texture2D(1, 1);
			_texture.SetPixel(0, 0, Color.black);
			_texture.Apply();
		}
		return _texture;
	}
}

/// <summary>
/// Camera depths for ScreenFade. The pause fade sits under the dialog camera (depth 90) and the
/// HUD's pause menu; the mockup fades cover the screen as the usual fade (99) does.
/// </summary>
public static class ScreenFadeLayer
{
	public const int Pause = 50;
	public const int Mockups = 99;
}
