/*
 * Reads and writes save-game progress through the SaveLoad key-value store: collected notes, intro
 * and wizard flags, current level, spawn point, lives, health and collected planet points.
 * Per-level keys join a level name with a suffix constant, and other keys use a constant alone.
 * The note, level, spawn, lives, health and planet point setters also write HAS_SAVE, which
 * HasSavedGame checks. Each loader returns a default when its key is absent, and GameOver deletes
 * the progress keys and HAS_SAVE.
 */
using UnityEngine;
using Engine.Utility;
using System.Collections.Generic;

public class GameData
{
	/// <summary>
	/// Suffixes appended to a level name, so each level keeps its own two note flags under keys
	/// such as the level name followed by Note1.
	/// </summary>
	public static string NOTE1 = "Note1";
	public static string NOTE2 = "Note2";
	public static string WATCHED_INTRO = "WatchedIntro";
	public static string CURRENT_LEVEL = "Level";
	public static string CURRENT_SPAWN = "Spawn";
	public static string CURRENT_LIVES = "Lives";
	public static string CURRENT_PLANETPOINTS = "PPs";
	public static string CURRENT_HEALTH = "Health";
	public static string VISITED_WIZARD = "Visited_Wizard";
	/// <summary>
	/// Written by most progress setters and removed by GameOver; only its presence is checked,
	/// never its value.
	/// </summary>
	public static string HAS_SAVE = "HasSave"; 
	public static string SETTINGS_MENU_SELECTION = "Settings_menu_selection";
	public static string AUDIO_MUSIC_KEY = "Audio_music_key";
	public static string AUDIO_SFX_KEY = "Audio_sfx_key";
	public static string ANTIALIAS_KEY = "AntiAlias_key";
	public static string ANISOTROPIC_KEY = "Anisotropic_key";
	public static string SHADOWS_KEY = "Shadows_key";
	public static string RESOLUTION_KEY = "Resolution_key";
	public static string DEVICE_TYPE = "Device_type";
	public static string TOUCH_JOYSTICK = "Touch_Joystick";
	public static string TOUCH_START = "Touch_Start";
	public static string TOUCH_A = "Touch_A";
	public static string GAMEPAD_START = "Gamepade_Start";
	public static string GAMEPAD_A = "Gamepade_A";
	public static string GAMEPAD_UP = "Gamepade_Up";
	public static string GAMEPAD_DOWN = "Gamepade_Down";
	public static string GAMEPAD_LEFT = "Gamepade_Left";
	public static string GAMEPAD_RIGHT = "Gamepade_Right";
	public static string CHALLENGE_MODE_UNLOCKED = "CHALLENGE_MODE_UNLOCKED";
	public static string DEBUG_MODE_UNLOCKED = "DEBUG_MODE_UNLOCKED";

	// The ids of these actions in the Rewired Input Manager.
	public enum InputAction { HORIZONTAL = 0, VERTICAL = 1, JUMP = 2, START = 3 }
	// Values stored under SHADOWS_KEY: -1 leaves the lights alone, 0 none, 1 hard, 2 soft.
	public enum ShadowSettings { ALWAYS_ON = -1, OFF = 0, MEDIUM = 1, ON = 2 }
	// Values stored under RESOLUTION_KEY on a phone: the display menu's 50%, 75% and 100% rows.
	public enum ResolutionType { PERFORMANCE, NORMAL, FULL }

	Database _database;
	/// <summary>
	/// Level names walked by GameOver and ClearAllData to delete per-level note keys; notes for
	/// levels not in this list are not cleared.
	/// </summary>
	private List<string> _levels = new List<string>();
	private Dictionary<int, string> _levelIndexToName = new Dictionary<int, string>();
	public List<bool> levelsWatchedIntroScenes = new List<bool>();

	public GameData()
	{
		_levels.Add(Rennomex.GlobalData.level1WhoCares);
		// Keyed by the list count after the add, so the first level maps to index 1, not 0.
		_levelIndexToName.Add(_levels.Count, _levels[_levels.Count-1]);
	}

	public void ClearAllData()
	{
		GameOver();
		foreach (var lvl in _levels)
		{
			SaveLoad.DeleteData(lvl + NOTE1);
			SaveLoad.DeleteData(lvl + NOTE2);
		}
	}

	public bool HasSavedGame()
	{
		return SaveLoad.HasData(HAS_SAVE);
	}

	public void GameOver()
	{
		foreach (var lvl in _levels)
		{
			SaveLoad.DeleteData(lvl + NOTE1);
			SaveLoad.DeleteData(lvl + NOTE2);
		}

		// Settings, input and WATCHED_INTRO keys are not deleted here, so a game over keeps
		// options and intro flags while erasing progress.
		SaveLoad.DeleteData(HAS_SAVE);
		SaveLoad.DeleteData(CURRENT_LEVEL);
		SaveLoad.DeleteData(CURRENT_LIVES);
		SaveLoad.DeleteData(CURRENT_PLANETPOINTS);
		SaveLoad.DeleteData(CURRENT_SPAWN);
		SaveLoad.DeleteData(CURRENT_HEALTH);
		SaveLoad.DeleteData(VISITED_WIZARD);
	}

	public bool HasCollectedNote(string lvlName, string note)
	{
		bool getNoteState = false;
		// Checking first keeps the false default when nothing was saved for this level and note
		// pair.
		if (SaveLoad.HasData(lvlName + note))
		{
			SaveLoad.Load(lvlName + note, out getNoteState);
		}
		return getNoteState;
	}

	public void CollectNote(string lvlName, string note)
	{
		SaveLoad.Save(HAS_SAVE, true);
		SaveLoad.Save(lvlName + note, true);
	}

	public bool HasWatchedIntroScene(int lvlName)
	{
		bool getScene = false;
		// The int is turned into its decimal text, so level 2 reads the key 2WatchedIntro.
		if (SaveLoad.HasData(lvlName + WATCHED_INTRO))
		{
			SaveLoad.Load(lvlName + WATCHED_INTRO, out getScene);
		}
		return getScene;
	}

	public void WatchedIntroScene(string lvlName)
	{
		SaveLoad.Save(lvlName + WATCHED_INTRO, true);
	}

	public void VisitedWizard()
	{
		SaveLoad.Save(VISITED_WIZARD, true);
	}

	public bool HasVisitedWizard()
	{
		bool visited = false;
		if (SaveLoad.HasData(VISITED_WIZARD))
		{
			SaveLoad.Load(VISITED_WIZARD, out visited);
		}
		return visited;
	}

	public string SavedLevel()
	{
		// Falls back to the first level's name when no level was saved.
		string lvl = Rennomex.GlobalData.level1WhoCares;
		if (SaveLoad.HasData(CURRENT_LEVEL))
		{
			SaveLoad.Load(CURRENT_LEVEL, out lvl);
		}
		return lvl;
	}

	public void SaveCurrentLevel(string lvlName)
	{
		SaveLoad.Save(HAS_SAVE, true);
		SaveLoad.Save(CURRENT_LEVEL, lvlName);
	}

	public int SavedSpawn()
	{
		int spawnId = -1;
		if (SaveLoad.HasData(CURRENT_SPAWN))
		{
			SaveLoad.Load(CURRENT_SPAWN, out spawnId);
		}
		return spawnId;
	}

	public void SaveCurrentSpawn(int spawnIndex)
	{
		SaveLoad.Save(HAS_SAVE, true);
		SaveLoad.Save(CURRENT_SPAWN, spawnIndex);
	}

	public int SavedLives()
	{
		// A fresh or cleared save starts with 3 lives, and health below also defaults to 3, while
		// a missing spawn gives -1.
		int lives = 3;
		if (SaveLoad.HasData(CURRENT_LIVES))
		{
			SaveLoad.Load(CURRENT_LIVES, out lives);
		}
		return lives;
	}

	public void SaveCurrentLives(int lives)
	{
		SaveLoad.Save(HAS_SAVE, true);
		SaveLoad.Save(CURRENT_LIVES, lives);
	}

	public int SavedHealth()
	{
		int health = 3;
		if (SaveLoad.HasData(CURRENT_HEALTH))
		{
			SaveLoad.Load(CURRENT_HEALTH, out health);
		}
		return health;
	}

	public void SaveCurrentHealth(int health)
	{
		SaveLoad.Save(HAS_SAVE, true);
		SaveLoad.Save(CURRENT_HEALTH, health);
	}

	public List<int> SavedPlanetPoints()
	{

		List<int> collectedPlanetPointIndicies = new List<int>();
		string savedString = string.Empty;
		if (SaveLoad.HasData(CURRENT_PLANETPOINTS))
		{
			SaveLoad.Load(CURRENT_PLANETPOINTS, out savedString);
		}

		// With no saved data the empty string splits into one empty entry, which the check below
		// skips, giving an empty list; "3,7,12" gives 3, 7 and 12.
		string[] indicies = savedString.Split(',');

		foreach(var i in indicies)
		{
			if (i != string.Empty)
			{
				collectedPlanetPointIndicies.Add(int.Parse(i));
			}
		}

		return collectedPlanetPointIndicies;
	}

	public void SaveCurrentPlanetPoints(List<int> collectedPlanetPointIndicies)
	{
		SaveLoad.Save(HAS_SAVE, true);
		string output = string.Empty;
		foreach(var i in collectedPlanetPointIndicies)
		{
			// Each index gets a trailing comma, so [3, 7] builds "3,7," before the last comma is
			// removed.
			output += i.ToString() + ",";
		}

		// Any non-empty list yields at least two characters, so only the empty list skips this and
		// is saved as an empty string.
		if (output.Length>1)
		{
			output = output.Remove(output.Length -1);
		}

		SaveLoad.Save(CURRENT_PLANETPOINTS, output);
	}
}
