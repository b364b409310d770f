/*
 * Starts the camera visiting and snaps its current node to the player, and sets the player's
 * raycast controller moving right. After 0.1 seconds, a timer calls back into OnMessage, which
 * shows the HUD with the inspector's hearts and pp values.
 */
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;

public class BonusScene : MonoBehaviour, IMessageReceiver
{
	private const string OnSetHud = "BonusScene.OnSetHud";

	public CameraVisitor cameraVisitor;

	public BaseRaycastController raycastController;

	public int hearts;

	public int pp;

	private PlayerHUD _hud;

	private void Start()
	{
		cameraVisitor.OnMessage(CameraVisitor.OnStartVisiting, null);
		cameraVisitor.currentNode.SnapToPlayer();
		raycastController.SetInput(Vector2.right);
		_hud = PlayerHUD.GetOrCreateHud();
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
