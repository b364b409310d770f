/*
 * Runs a graphics settings dialog with quality, performance and custom entries. Quality sets
 * anti-aliasing, anisotropic filtering and shadows to their highest values and performance sets
 * them to their lowest. Custom hands input to customMenu, whose first three rows step those
 * options when the joypad is pushed left or right. Each change goes through a setter that updates
 * the value label, applies it where it applies and saves the index, and Start replays the saved
 * values. Arrows pulse on each step, timed down in Update.
 */
using System;
using System.Collections.Generic;
using Engine.Audio;
using Engine.Dialog;
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;

public class SettingsMenu : MonoBehaviour, IMessageReceiver
{
	private const string OnPulseDone = "SettingsMenu.OnPulseDone";

	/// <summary>
	/// Dispatched whenever the shadow option changes; this class sets no shadow quality itself and
	/// leaves that to subscribers.
	/// </summary>
	public static string OnSetShadows = "SettingsMenu.OnSetShadows";

	public SelectionMenu customMenu;

	public Transform[] optionArrows;

	public UILabel[] optionValues;

	private bool _canMoveArrows = true;

	private SelectionMenu _menu;

	private AntiAlias antiAliasValue;

	private Anisotropic anisotropicValue;

	private Shadows shadowValue;

	private bool _isInCustomMenu;

	/// <summary>
	/// Holds pulse tweens and the seconds left before each is stopped and destroyed. It has at most
	/// one entry, because each new pulse clears it first.
	/// </summary>
	private Dictionary<TweenScale, float> _scaleTimers = new Dictionary<TweenScale, float>();

	private int _antiAliasSetting;

	private int _anisotropicSetting;

	private int _shadowsSetting;

	public enum AntiAlias
	{
		AAOFF,
		AA2X,
		AA4X,
		AA6X,
		AA8X
	}

	public enum Anisotropic
	{
		OFF,
		ON
	}

	public enum Shadows
	{
		OFF,
		ON
	}

	public void SetForQuality()
	{
		_ColorOption(0);
		// Length - 1 is the last enum member and the highest setting: AA8X, ON and ON.
		_SetAntiAlias(Enum.GetNames(typeof(AntiAlias)).Length - 1);
		_SetAnisotropic(Enum.GetNames(typeof(Anisotropic)).Length - 1);
		_SetShadows(Enum.GetNames(typeof(Shadows)).Length - 1);
	}

	public void SetForPerformance()
	{
		_ColorOption(1);
		_SetAntiAlias(0);
		_SetAnisotropic(0);
		_SetShadows(0);
	}

	public void EnableCustomMenu(bool flag = true)
	{
		if (flag)
		{
			_ColorOption(2);
		}
		// Only one menu takes input at a time: the dialog's own handling is off while customMenu
		// runs and comes back on when it closes.
		GetComponent<DialogBase>().enabled = !flag;
		customMenu.enabled = flag;
		_isInCustomMenu = flag;
		if (_isInCustomMenu)
		{
			customMenu.HighlightOption(0);
		}
		else
		{
			GetComponent<SelectionMenu>().HighlightOption(GetComponent<SelectionMenu>().CurrentSelection);
		}
	}

	public void OnMessage(string message, object data)
	{
		if (message == SelectionMenu.OnSelectOption)
		{
			// Only the index matching customMenu.cancelOption acts here; it plays the activate
			// sound and returns control to the main menu.
			if ((int)data == customMenu.cancelOption)
			{
				Singleton<AudioManager>.GetInstance().PlayClip("activate");
				EnableCustomMenu(false);
			}
		}
		else if (message == OnPulseDone)
		{
			(data as TweenScale).transform.localScale = Vector3.one;
			UnityEngine.Object.Destroy(data as TweenScale);
		}
		else if (message == SelectionMenu.OnHighlightOption && _isInCustomMenu)
		{
			_StopAllPulsing();
		}
	}

	private void Start()
	{
		_menu = GetComponent<SelectionMenu>();
		customMenu.Observer = this;
		GetComponent<SelectionMenu>().HighlightOption(0);
		EnableCustomMenu(false);
		int data;
		// Each saved value goes through the same setter, which saves it again; keys never saved
		// leave the current labels and Unity settings as they are.
		if (SaveLoad.HasData(GameData.SETTINGS_MENU_SELECTION))
		{
			SaveLoad.Load(GameData.SETTINGS_MENU_SELECTION, out data);
			_ColorOption(data);
		}
		if (SaveLoad.HasData(GameData.ANTIALIAS_KEY))
		{
			SaveLoad.Load(GameData.ANTIALIAS_KEY, out data);
			_SetAntiAlias(data);
		}
		if (SaveLoad.HasData(GameData.ANISOTROPIC_KEY))
		{
			SaveLoad.Load(GameData.ANISOTROPIC_KEY, out data);
			_SetAnisotropic(data);
		}
		if (SaveLoad.HasData(GameData.SHADOWS_KEY))
		{
			SaveLoad.Load(GameData.SHADOWS_KEY, out data);
			_SetShadows(data);
		}
	}

	private void Update()
	{
		// Iterates over a copy because entries in _scaleTimers are changed and removed inside the
		// loop, which would break enumerating the live dictionary.
		Dictionary<TweenScale, float> tweenScales = new Dictionary<TweenScale, float>(_scaleTimers);
		foreach (TweenScale key in tweenScales.Keys)
		{
			float timer = tweenScales[key];
			timer -= Time.deltaTime;
			_scaleTimers[key] = timer;
			if (timer <= 0f)
			{
				OnMessage(OnPulseDone, key);
				_scaleTimers.Remove(key);
			}
		}
		if (_isInCustomMenu)
		{
			float horizontal = Singleton<Rennomex>.GetInstance().JoypadHorizontal;
			// The stick must return to exactly 0 before another step, so holding it gives one
			// change per push.
			if (!_canMoveArrows && horizontal == 0f)
			{
				_canMoveArrows = true;
			}
			if (_canMoveArrows && Mathf.Abs(horizontal) > 0.5f && customMenu.CurrentSelection < 3)
			{
				_canMoveArrows = false;
				horizontal /= Mathf.Abs(horizontal);
				_PulseArrow(customMenu.CurrentSelection, horizontal);
				int num = 0;
				switch (customMenu.CurrentSelection)
				{
				case 0:
					num = _antiAliasSetting + (int)horizontal;
					// An out-of-range step keeps the current value, e.g. pushing left at AAOFF
					// stays at 0; the setter still runs and saves it.
					if (num < 0 || num >= Enum.GetNames(typeof(AntiAlias)).Length)
					{
						num = _antiAliasSetting;
					}
					_SetAntiAlias(num);
					break;
				case 1:
					num = _anisotropicSetting + (int)horizontal;
					if (num < 0 || num >= Enum.GetNames(typeof(Anisotropic)).Length)
					{
						num = _anisotropicSetting;
					}
					_SetAnisotropic(num);
					break;
				case 2:
					num = _shadowsSetting + (int)horizontal;
					if (num < 0 || num >= Enum.GetNames(typeof(Shadows)).Length)
					{
						num = _shadowsSetting;
					}
					_SetShadows(num);
					break;
				}
			}
		}
	}

	private void _SetAntiAlias(int option)
	{
		_antiAliasSetting = option;
		// Substring(2) drops the leading "AA" of the enum name, so AA4X shows "4X" and AAOFF shows
		// "OFF".
		optionValues[0].text = ((AntiAlias)_antiAliasSetting).ToString().Substring(2);
		if (!Misc.IsMobile)
		{
			// The index times two gives 0, 2, 4, 6 or 8 samples; on mobile only the label and the
			// save change.
			QualitySettings.antiAliasing = _antiAliasSetting * 2;
		}
		SaveLoad.Save(GameData.ANTIALIAS_KEY, _antiAliasSetting);
	}

	private void _SetAnisotropic(int option)
	{
		_anisotropicSetting = option;
		optionValues[1].text = ((Anisotropic)_anisotropicSetting).ToString();
		switch (_anisotropicSetting)
		{
		case 0:
			QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
			break;
		case 1:
			QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
			break;
		}
		SaveLoad.Save(GameData.ANISOTROPIC_KEY, _anisotropicSetting);
	}

	private void _SetShadows(int option)
	{
		_shadowsSetting = option;
		optionValues[2].text = ((Shadows)_shadowsSetting).ToString();
		SaveLoad.Save(GameData.SHADOWS_KEY, _shadowsSetting);
		Singleton<MessageSubscription>.GetInstance().Dispatch(OnSetShadows, null);
	}

	private void _PulseArrow(int arrowIndex, float direction)
	{
		UISprite arrow = null;
		if (direction > 0f)
		{
			arrow = optionArrows[arrowIndex].FindChild("right").GetComponent<UISprite>();
		}
		else
		{
			arrow = optionArrows[arrowIndex].FindChild("left").GetComponent<UISprite>();
		}
		if (arrow != null)
		{
			arrow.transform.localScale = Vector3.one;
			UnityEngine.Object.DestroyImmediate(arrow.GetComponent<TweenScale>());
			_scaleTimers.Clear();
			// PingPong over 0.1 s grows to 1.5x and back; the 0.2 s timer ends it after one round
			// trip, and OnPulseDone then resets the scale.
			TweenScale tweenScale = TweenScale.Begin(arrow.gameObject, 0.1f, Vector3.one * 1.5f);
			tweenScale.style = UITweener.Style.PingPong;
			_scaleTimers.Add(tweenScale, 0.2f);
		}
	}

	private void _StopAllPulsing()
	{
		foreach (Transform arrows in optionArrows)
		{
			arrows.FindChild("left").localScale = Vector3.one;
			arrows.FindChild("right").localScale = Vector3.one;
			UnityEngine.Object.Destroy(arrows.FindChild("left").GetComponent<TweenScale>());
			UnityEngine.Object.Destroy(arrows.FindChild("right").GetComponent<TweenScale>());
			_scaleTimers.Clear();
		}
	}

	private void _ColorOption(int option)
	{
		SelectionMenu menu = GetComponent<SelectionMenu>();
		foreach (UILabel label in menu.labelList)
		{
			label.color = Color.white;
		}
		menu.labelList[option].color = Color.red;
		SaveLoad.Save(GameData.SETTINGS_MENU_SELECTION, option);
	}
}
