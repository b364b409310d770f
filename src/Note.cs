/*
 * Collectible note: when consumed it forwards OnConsumeNote with its NoteType to the player, mutes
 * the music for the length of the "music_note" clip, and restores full music volume when its own
 * OnDone timer fires.
 */
using UnityEngine;
using Engine.Messaging;
using Engine.Audio;
using Engine.Utility;

public class Note : Consumable {
	
	public enum NoteType {
		Note1, 
		Note2
	};
	
	public static string OnConsumeNote = "OnConsumeNote";
	/// <summary>
	/// Timer key sent back to this note to restore the volume.
	/// </summary>
	private static string OnDone = "Note.OnDone";
	
	public NoteType type = NoteType.Note1;
	
	protected override void _OnConsume (Collider colliderObject) {
		
		base._OnConsume(colliderObject);
		_ForwardToPlayer(colliderObject, OnConsumeNote, type);
		// The music is muted for the length of the note clip, then restored by OnDone.
		AudioManager.GetInstance().SetVolume(AudioId.MUSIC, 0.0f);
		TimerManager.GetInstance().StartTimer(AudioManager.GetInstance().GetClip("music_note").length, this, OnDone);
		_isConsumed = true;
	}
	
	public override void OnMessage (string message, object data)
	{
		base.OnMessage (message, data);
		
		if (message == OnDone) {
			AudioManager.GetInstance().SetVolume(AudioId.MUSIC, 1.0f);
		}
	}
	
	
}
