/*
 * Shows the player HUD with preset hearts and planet points shortly after the scene starts. At two
 * set times it then reports health changes to the HUD, with 2 at `firstHitTime` and 1 at
 * `secondHitTime`.
 */
using Engine.Messaging;
using UnityEngine;
using Engine.Utility;

public class SpaceShooterScene : MonoBehaviour, IMessageReceiver
{
    private const string OnSetHud = "SpaceShooterScene.OnSetHud";
    private const string OnHit = "SpaceShooterScene.OnHit";

    public int hearts;
    public int pp;
    public float firstHitTime;
    public float secondHitTime;
    PlayerHUD _hud;

    private void Start()
    {
        _hud = PlayerHUD.GetOrCreateHud();
        // The HUD is filled in 0.1 s after `Start`, not during `Start` itself.
        TimerManager.GetInstance().StartTimer(.1f, this, OnSetHud);
        TimerManager.GetInstance().StartTimer(firstHitTime, this, OnHit, 2);
        TimerManager.GetInstance().StartTimer(secondHitTime, this, OnHit, 1);
    }

    public void OnMessage(string message, object data)
    {
        if (message == OnSetHud)
        {
            if (_hud != null)
            {
                _hud.gameObject.SetActive(true);
                _hud.SetHearts(hearts);
                _hud.OnMessage(PlanetPoint.OnConsumePlanetPoint, pp);
            }
        }
        else if (message == OnHit)
        {
            // `data` is the value passed as the last timer argument: 2 for the first hit and 1 for
            // the second.
            _hud.OnMessage(Health.OnHealthChanged, (int)data);
            
        }
    }
}
