/*
 * Plays a looping sprite animation for a character from the `frames` list, driven by a timer at
 * `fps`. Each tick picks the next frame and sets the same sprite on both the normal and the
 * reflection sprite. When the pose changes between the 1 and 2 sprite pairs, the tick also tweens
 * the character sideways and back. `Start` removes the player HUD and can open a chat dialog that
 * shows `abbyText`. `OnDisable` cancels the pending frame timer and closes that dialog.
 */
using Engine.Dialog;
using Engine.Messaging;
using UnityEngine;
using Engine.Utility;

public class NewsScene : MonoBehaviour, IMessageReceiver
{
    private const string OnNextFrame = "NewsScene";

    public enum AbbyAninFrame
    { 
        Abby1Closed,
        Abby1Open,
        Abby2Open,
        Abby2Closed
    }
    public Transform abby;
    public UISprite abbyNormal;
    public UISprite abbyReflection;
    public AbbyAninFrame[] frames;
    public GameObject hud;
    public float swayDist = .5f;
    public float inc;
    public float fps = 10;
    public string abbyText;
    public bool useChat = true;
    int _frame = 0;

    ChatDialog _chatDialog;
    // Use this for initialization
    void Start()
    {
        _SetTimer();
        // The player HUD is destroyed so it does not show during this scene.
        GameObject.Destroy(PlayerHUD.GetOrCreateHud().gameObject);
        if (useChat)
        {
            CinematicEvent.EventData chat = new CinematicEvent.EventData();
            chat.tag = CinematicEvent.TagType.chat.ToString();
            chat.attributes.Add(CinematicEvent.ChatAttributes.text.ToString(), abbyText);
            // `snap_open` is passed to the chat dialog as the string "true".
            chat.attributes.Add(CinematicEvent.ChatAttributes.snap_open.ToString(), "true");
            _chatDialog = DialogManager.GetInstance().OpenDialog((int)Rennomex.CommonDialogs.Chat, this) as ChatDialog;
            _chatDialog.ProcessChatDialog(chat);
        }
    }

    void OnDisable()
    {
        TimerManager.GetInstance().CancelTimersWithMessage(OnNextFrame);
        if(_chatDialog != null)
            _chatDialog.Close();
    }

    public void OnMessage(string message, object data)
    {
        if (message == OnNextFrame)
        {
            AbbyAninFrame prev = frames[_frame];
            // The index wraps around: with four frames, frame 3 is followed by frame 0.
            _frame = (_frame + 1) % frames.Length;
            AbbyAninFrame cur = frames[_frame];
            string spriteName = string.Empty;
            switch (cur)
            {
                case AbbyAninFrame.Abby1Closed:
                    spriteName = "abby1_closed";
                    break;
                case AbbyAninFrame.Abby1Open:
                    spriteName = "abby1_open";
                    break;
                case AbbyAninFrame.Abby2Open:
                    spriteName = "abby2_open";
                    break;
                case AbbyAninFrame.Abby2Closed:
                    spriteName = "abby2_closed";
                    break;
            }

            abbyNormal.spriteName = spriteName;
            abbyReflection.spriteName = spriteName;

            // A move happens only when the pose group changes. Going from open to closed inside
            // one group just swaps the sprite.
            if (((prev == AbbyAninFrame.Abby1Closed || prev == AbbyAninFrame.Abby1Open) && (cur == AbbyAninFrame.Abby2Open || cur == AbbyAninFrame.Abby2Closed)) ||
                ((prev == AbbyAninFrame.Abby2Open || prev == AbbyAninFrame.Abby2Closed) && (cur == AbbyAninFrame.Abby1Closed || cur == AbbyAninFrame.Abby1Open)))
            {

                Vector3 desiredPos = abby.position;
                // The offset adds to the current position, so each pose change pushes the
                // character a further `inc` backward along its local axis.
                desiredPos += abby.TransformVector(Vector3.back * inc);
                // Integer division maps `Abby2Open` (2) and `Abby2Closed` (3) to 1, which sways
                // left. `Abby1*` (0, 1) map to 0, which sways right.
                if ((int)cur / 2 == 1)
                {
                    desiredPos += abby.TransformVector(-Vector3.right * swayDist);
                }
                else
                {
                    desiredPos += abby.TransformVector(Vector3.right * swayDist);
                }

                TweenPosition.Begin(abby.gameObject, 0.3f, desiredPos);
               
            }
            // The timer is started again after every frame, which keeps the loop going until
            // `OnDisable` cancels it.
            _SetTimer();
        }
    }

    private void _SetTimer()
    {
        // An `fps` of 0 falls back to one frame per second. An `fps` of 10 gives 0.1 s per frame.
        float timeTillNextFrame = 1;
        if (fps != 0)
        {
            timeTillNextFrame = 1 / fps;
        }

        TimerManager.GetInstance().StartTimer(timeTillNextFrame, this, OnNextFrame);
    }
}
