/*
 * Shows an alert box while something is inside a trigger and relays chat messages. Entering or
 * leaving forwards Player.OnEnterChat or OnExitChat to the object that hit the trigger.
 * Player.OnChatWithNPC broadcasts OnChattingWithNPC and then calls the _OnStartedChatting hook.
 */
using Engine.Utility;
using UnityEngine;
using Engine.Messaging;

public class ChattableNPC : TalkingActor
{
    public Transform[] chatPoints;

    public string cinemaKey;

    public Transform alertBox;

    public static string OnChattingWithNPC = "ChattableNPC.OnChattingWithNPC";

    private const string OnEnterTrigger = "ChattableNPC.OnEnterTrigger";
    private const string OnExitTrigger = "ChattableNPC.OnExitTrigger";

    public override void OnMessage(string message, object data)
    {
        base.OnMessage(message, data);

        if (message == OnEnterTrigger)
        {
            // The data must be the TriggerMessageDispatcher that raised the message; its
            // hitCollider's object receives the chat notice along with this NPC.
            _ShowPopup(true);
            ((data as TriggerMessageDispatcher).hitCollider).gameObject.OnMessage(Player.OnEnterChat, this);
        }
        else if (message == OnExitTrigger)
        {
            _ShowPopup(false);
            ((data as TriggerMessageDispatcher).hitCollider).gameObject.OnMessage(Player.OnExitChat, this);
        }
        else if (message == Player.OnChatWithNPC)
        {
            MessageSubscription.GetInstance().Dispatch(OnChattingWithNPC, this);
            _OnStartedChatting();
        }
    }

    protected virtual void Start()
    {
        _ShowPopup(false);
    }

    protected virtual void _ShowPopup(bool flag)
    {
        alertBox.gameObject.SetActive(flag);
    }

    /// <summary>
    /// Empty here; subclasses override it to react once a chat starts.
    /// </summary>
    protected virtual void _OnStartedChatting()
    {

    }
}
