/*
 * Shows a news screen. Update slides scrollingText left at scrollSpeed units per second, with no
 * wrap or stop. When useChat is set, a chat dialog opens at start with the first inspector text,
 * and a showSecondTextTime-second timer then calls back into OnMessage to send the second. Start
 * also removes the player HUD.
 */
using Engine.Dialog;
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;

public class EstablishedNewsScene : MonoBehaviour, IMessageReceiver
{
	private const string OnShowSecondString = "EstablishedNewsScene.OnShowSecondString";

	public GameObject hud;

	public UILabel scrollingText;

	private ChatDialog _chatDialog;

	public float scrollSpeed = 5f;

	public bool useChat = true;

	public string chrisText = "costumed elephant and shit";

	public float showSecondTextTime = 5f;

	public string chrisText2 = "IN OTHER NEWS, A COSTUMED ELEPHANT.";

	private void Start()
	{
		UnityEngine.Object.Destroy(PlayerHUD.GetOrCreateHud().gameObject);
		if (useChat)
		{
			_chatDialog = Singleton<DialogManager>.GetInstance().OpenDialog((int)Rennomex.CommonDialogs.Chat, this) as ChatDialog;
			CinematicEvent.EventData eventData = new CinematicEvent.EventData();
			eventData.tag = CinematicEvent.TagType.chat.ToString();
			eventData.attributes.Add(CinematicEvent.ChatAttributes.text.ToString(), chrisText);
			// The first text carries snap_open set to true; the second, sent to the already open
			// dialog, does not.
			eventData.attributes.Add(CinematicEvent.ChatAttributes.snap_open.ToString(), "true");
			_chatDialog.ProcessChatDialog(eventData);
			Singleton<TimerManager>.GetInstance().StartTimer(showSecondTextTime, this, OnShowSecondString);
		}
	}

	private void OnDisable()
	{
		// This is null when useChat is off, so nothing is closed then.
		if (_chatDialog != null)
		{
			_chatDialog.Close();
		}
	}

	private void Update()
	{
		scrollingText.transform.Translate(Vector3.left * Time.deltaTime * scrollSpeed);
	}

	public void OnMessage(string message, object data)
	{
		if (message == OnShowSecondString)
		{
			CinematicEvent.EventData eventData = new CinematicEvent.EventData();
			eventData.tag = CinematicEvent.TagType.chat.ToString();
			eventData.attributes.Add(CinematicEvent.ChatAttributes.text.ToString(), chrisText2);
			_chatDialog.ProcessChatDialog(eventData);
		}
	}
}
