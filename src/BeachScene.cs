/*
 * Drives a scripted beach sequence. On start the player becomes character 2 and is held walking
 * right, while timers queue a HUD refresh, one jump and four attacks at times taken from the
 * inspector delays. Each timed message comes back through OnMessage, which picks the action by
 * comparing the message string. Every actor that has a sprite walks in the direction its sprite
 * faces.
 */
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;

public class BeachScene : MonoBehaviour, IMessageReceiver
{
	private const string OnSetHud = "BonusScene.OnSetHud";

	private const string OnJump = "BonusScene.OnJump";

	private const string OnAttack = "BonusScene.OnAttack";

	public Player player;

	public int hearts;

	public int pp;

	public float attackLilBroDelay;

	public float jumpDelay;

	public float attackDelay;

	public BaseRaycastController[] actors;

	private PlayerHUD _hud;

	private void Start()
	{
		player.ChangeCharacter(2);
		player.GetComponent<BaseRaycastController>().SetInput(Vector2.right);
		_hud = PlayerHUD.GetOrCreateHud();
		Singleton<TimerManager>.GetInstance().StartTimer(0.1f, this, OnSetHud);
		// Both attackLilBroDelay and attackDelay send OnAttack, so the player attacks at
		// attackLilBroDelay, attackDelay, attackDelay + 1 and attackDelay + 1.75; e.g. with
		// attackDelay 3 the last three land at 3, 4 and 4.75 seconds.
		Singleton<TimerManager>.GetInstance().StartTimer(attackLilBroDelay, this, OnAttack);
		Singleton<TimerManager>.GetInstance().StartTimer(jumpDelay, this, OnJump);
		Singleton<TimerManager>.GetInstance().StartTimer(attackDelay, this, OnAttack);
		Singleton<TimerManager>.GetInstance().StartTimer(attackDelay + 1f, this, OnAttack);
		Singleton<TimerManager>.GetInstance().StartTimer(attackDelay + 1.75f, this, OnAttack);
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
	}

	private void Update()
	{
		player.GetComponent<BaseRaycastController>().SetInput(Vector2.right);
	}

	public void OnMessage(string message, object data)
	{
		if (message == OnSetHud)
		{
			player.GetComponent<BaseRaycastController>().SetInput(Vector2.right);
			_hud.gameObject.SetActive(true);
			if (_hud != null)
			{
				_hud.gameObject.SetActive(true);
				_hud.SetHearts(hearts);
				_hud.OnMessage(PlanetPoint.OnConsumePlanetPoint, pp);
			}
		}
		else if (message == OnJump)
		{
			player.GetComponent<BaseRaycastController>().Jump();
		}
		else if (message == OnAttack)
		{
			player.Attack();
		}
	}
}
