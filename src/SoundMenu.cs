/*
 * Shows music and effects volume sliders that the joypad drives directly. Whichever slider is
 * enabled rises or falls with the horizontal input each frame, clamped to 0..1, and its matching
 * arrow grows to 1.5 times while pushed. Awake disables both sliders and loads their values from
 * the AudioManager, so neither moves until one is enabled. AdjustMusic and AdjustSFX push a
 * slider's value to the AudioManager, refill its bar and save it.
 */
using Engine.Audio;
using Engine.Utility;
using UnityEngine;

public class SoundMenu : MonoBehaviour
{
	public UISlider sliderMusic;

	public UISprite musicLeft;

	public UISprite musicRight;

	public UISlider sliderSFX;

	public UISprite sfxLeft;

	public UISprite sfxRight;

	private Vector2 _originalArrowSize;

	private void Awake()
	{
		sliderMusic.enabled = false;
		sliderSFX.enabled = false;
		_originalArrowSize = musicLeft.transform.localScale;
		sliderMusic.value = Singleton<AudioManager>.GetInstance().GetTypeMasterVolume(AudioId.MUSIC);
		sliderSFX.value = Singleton<AudioManager>.GetInstance().GetTypeMasterVolume(AudioId.EFFECTS);
	}

	private void Update()
	{
		float horizontal = Singleton<Rennomex>.GetInstance().JoypadHorizontal;
		if (sliderMusic.enabled)
		{
			// At full stick a slider crosses its whole range in one second, e.g. from 0.3 to 1 in
			// 0.7 s at horizontal 1.
			sliderMusic.value = Mathf.Clamp01(sliderMusic.value + Time.deltaTime * horizontal);
			if (horizontal > 0f)
			{
				musicRight.transform.localScale = _originalArrowSize * 1.5f;
				musicLeft.transform.localScale = _originalArrowSize;
			}
			else if (horizontal < 0f)
			{
				musicRight.transform.localScale = _originalArrowSize;
				musicLeft.transform.localScale = _originalArrowSize * 1.5f;
			}
			else if (horizontal == 0f)
			{
				musicRight.transform.localScale = _originalArrowSize;
				musicLeft.transform.localScale = _originalArrowSize;
			}
		}
		else if (sliderSFX.enabled)
		{
			sliderSFX.value = Mathf.Clamp01(sliderSFX.value + Time.deltaTime * horizontal);
			if (horizontal > 0f)
			{
				sfxRight.transform.localScale = _originalArrowSize * 1.5f;
				sfxLeft.transform.localScale = _originalArrowSize;
			}
			else if (horizontal < 0f)
			{
				sfxRight.transform.localScale = _originalArrowSize;
				sfxLeft.transform.localScale = _originalArrowSize * 1.5f;
			}
			else if (horizontal == 0f)
			{
				sfxRight.transform.localScale = _originalArrowSize;
				sfxLeft.transform.localScale = _originalArrowSize;
			}
		}
	}

	public void AdjustMusic()
	{
		Singleton<AudioManager>.GetInstance().SetTypeMasterVolume(AudioId.MUSIC, sliderMusic.value);
		// Ambience follows the music slider, so there is no separate ambience control.
		Singleton<AudioManager>.GetInstance().SetTypeMasterVolume(AudioId.AMBIENCE, sliderMusic.value);
		sliderMusic.foregroundWidget.GetComponent<UISprite>().fillAmount = sliderMusic.value;
		SaveLoad.Save(GameData.AUDIO_MUSIC_KEY, sliderMusic.value);
	}

	public void AdjustSFX()
	{
		Singleton<AudioManager>.GetInstance().SetTypeMasterVolume(AudioId.EFFECTS, sliderSFX.value);
		sliderSFX.foregroundWidget.GetComponent<UISprite>().fillAmount = sliderSFX.value;
		SaveLoad.Save(GameData.AUDIO_SFX_KEY, sliderSFX.value);
	}
}
