/*
 * Arms the player and switches the HUD to diamonds on start; a 0.1-second timer then calls back
 * into OnMessage, which shows the HUD and loads it with the inspector's hearts and pp values.
 */
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;

public class BarrenPlanetScene : MonoBehaviour, IMessageReceiver
{
	private const string OnSetHud = "BonusScene.OnSetHud";

	public Player player;

	public int hearts;

	public int pp;

	private PlayerHUD _hud;

	private void Start()
	{
		player.PickupGun();
		_hud = PlayerHUD.GetOrCreateHud();
		_hud.SetToDiamonds();
		Singleton<TimerManager>.GetInstance().StartTimer(0.1f, this, OnSetHud);
	}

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
	}
}
