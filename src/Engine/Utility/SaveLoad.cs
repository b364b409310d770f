/*
 * Typed wrappers over Unity's PlayerPrefs. Bools are stored as ints (1 or 0), and the other types
 * map directly onto the matching PlayerPrefs call, so all types share one key space.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;

namespace Engine.Utility
{
	public static class SaveLoad
	{
		public static void Save(string key, bool value)
		{
			PlayerPrefs.SetInt(key, (value) ? 1 : 0);
		}
		
		public static void Load(string key, out bool value)
		{
			// Any stored value other than 1, including a missing key (GetInt returns 0), reads as
			// false.
			value = PlayerPrefs.GetInt(key) == 1 ? true : false;
		}

		public static void Save(string key, int value)
		{
			PlayerPrefs.SetInt(key, value);
		}
		
		public static void Load(string key, out int value)
		{
			value = PlayerPrefs.GetInt(key);
		}

		public static void Save(string key, float value)
		{
			PlayerPrefs.SetFloat(key, value);
		}
		
		public static void Load(string key, out float value)
		{
			value = PlayerPrefs.GetFloat(key);
		}

		public static void Save(string key, string value)
		{
			PlayerPrefs.SetString(key, value);
		}
		
		public static void Load(string key, out string value)
		{
			value = PlayerPrefs.GetString(key);
		}

		public static void DeleteData(string key)
		{
			PlayerPrefs.DeleteKey(key);
		}

		public static void DeleteAll()
		{
			PlayerPrefs.DeleteAll();
		}
		
		public static bool HasData(string key)
		{
			return PlayerPrefs.HasKey(key);
		}
	}
}
