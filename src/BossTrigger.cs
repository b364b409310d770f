/*
 * Fires a one-shot boss event: when a Player-tagged collider enters, it broadcasts itself to
 * message subscribers.
 */
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;

public class BossTrigger : MonoBehaviour
{
    public static string OnBossTriggered = "BossTrigger.OnBossTriggered";

    public Nate nate;
    public string cinemaKey;
    public string postDeathCinemaKey;
    public CameraNode cameraNode;
    
    private void Start()
    {
        collider.isTrigger = true;
    }

    private void OnTriggerEnter(Collider collision)
    {
        if (collision.tag == "Player")
        {
            // Disabling the collider first keeps the event from firing again on later entries.
            collider.enabled = false;
            Singleton<MessageSubscription>.GetInstance().Dispatch(BossTrigger.OnBossTriggered, this);
        }
    }
}
