/*
 * Turns the player into character 2 and disables its SimpleCharacterInput2. It then sets that
 * component's input to the right on start, every frame and again when the HUD timer fires, while
 * each scientist gets leftward input once. A 0.1-second timer shows the HUD with the inspector's
 * hearts and pp.
 */
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;

public class FutureCityScene : MonoBehaviour, IMessageReceiver
{
	private const string OnSetHud = "BonusScene.OnSetHud";

	public SimpleCharacterInput2 controller;

	public int hearts;

	public int pp;

	public BaseRaycastController[] scientists;

	private PlayerHUD _hud;

	private void Start()
	{
		controller.GetComponent<Player>().ChangeCharacter(2);
		_hud = PlayerHUD.GetOrCreateHud();
		Singleton<TimerManager>.GetInstance().StartTimer(0.1f, this, OnSetHud);
		controller.enabled = false;
		controller.SetInput(Vector2.right);
		foreach (BaseRaycastController scientist in scientists)
		{
			scientist.SetInput(-Vector2.right);
		}
	}

	private void Update()
	{
		controller.SetInput(Vector2.right);
	}

	public void OnMessage(string message, object data)
	{
		if (message == OnSetHud)
		{
			controller.SetInput(Vector2.right);
			_hud.gameObject.SetActive(true);
			if (_hud != null)
			{
				_hud.gameObject.SetActive(true);
				_hud.SetHearts(hearts);
				_hud.OnMessage(PlanetPoint.OnConsumePlanetPoint, pp);
			}
		}
	}
}
