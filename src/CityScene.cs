/*
 * Plays a city scene that the script steers by itself. The player's input component is forced off
 * every frame, and a 0.1-second timer shows the HUD and sets the controller moving right. Actors
 * with sprites walk the way their sprites face. A skater's run speed swings between minSkaterSpeed
 * and maxSkaterSpeed, and its one-shot sprite animation restarts at each low point.
 */
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;

public class CityScene : MonoBehaviour, IMessageReceiver
{
	private const string OnSetHud = "CityScene.OnSetHud";

	private const string OnMovePlayer = "CityScene.OnMovePlayer";

	public SimpleCharacterInput2 controller;

	public BaseRaycastController[] actors;

	public RaycastCharacterController skater;

	public float minSkaterSpeed;

	public float maxSkaterSpeed;

	public float deceleration;

	public float acceleration;

	public int hearts;

	public int pp;

	private PlayerHUD _hud;

	/// <summary>
	/// True while the skater speeds up; Update flips it at each speed limit.
	/// </summary>
	private bool _isSkaterAccelerating;

	private UISpriteAnimation _sprAnim;

	public void OnMessage(string message, object data)
	{
		if (message == OnSetHud)
		{
			_hud.gameObject.SetActive(true);
			if (_hud != null)
			{
				_hud.gameObject.SetActive(true);
				_hud.SetHearts(hearts);
				_hud.OnMessage(PlanetPoint.OnConsumePlanetPoint, pp);
			}
		}
		else if (message == OnMovePlayer)
		{
			controller.SetInput(Vector2.right);
		}
	}

	private void Start()
	{
		controller.EnableInput = false;
		controller.enabled = false;
		Singleton<Rennomex>.GetInstance().GetPlayer().ChangeCharacter(3);
		_hud = PlayerHUD.GetOrCreateHud();
		_sprAnim = skater.GetComponentInChildren<UISpriteAnimation>();
		// With looping off, the animation plays once per speed-up; Update rewinds and replays it
		// at each low point.
		_sprAnim.loop = false;
		Singleton<TimerManager>.GetInstance().StartTimer(0.1f, this, OnSetHud);
		for (int i = 0; i < actors.Length; i++)
		{
			if (actors[i] != null)
			{
				UISprite sprite = actors[i].GetComponentInChildren<UISprite>();
				if (sprite != null)
				{
					if (sprite.flip == UIBasicSprite.Flip.Horizontally)
					{
						actors[i].SetInput(-Vector2.right);
					}
					else
					{
						actors[i].SetInput(Vector2.right);
					}
				}
			}
		}
		Singleton<TimerManager>.GetInstance().StartTimer(0.1f, this, OnMovePlayer);
	}

	private void Update()
	{
		controller.EnableInput = false;
		controller.enabled = false;
		if (_isSkaterAccelerating)
		{
			// The change per second is a fixed fraction of the current speed, e.g. runSpeed 4,
			// acceleration 0.5 and a 0.1 s frame add 0.2.
			skater.movement.runSpeed += skater.movement.runSpeed * acceleration * Time.deltaTime;
			if (skater.movement.runSpeed >= maxSkaterSpeed)
			{
				_isSkaterAccelerating = false;
			}
		}
		else
		{
			skater.movement.runSpeed -= skater.movement.runSpeed * deceleration * Time.deltaTime;
			if (skater.movement.runSpeed <= minSkaterSpeed)
			{
				_isSkaterAccelerating = true;
				_sprAnim.ResetToBeginning();
				_sprAnim.Play();
			}
		}
		skater.movement.walkSpeed = skater.movement.runSpeed;
	}
}
