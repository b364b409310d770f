/*
 * Registers each object in two static lookups: its slash-joined hierarchy path maps to all objects
 * sharing that path, and its plain name maps to the first object registered under it. Awake adds,
 * OnDestroy removes, and UpdateName moves an object to new keys.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Engine.Utility
{
	/// <summary>
	/// Unity does not support searching for a GameObject using a string path. This is my solution to that problem
	/// </summary>
	public class GameObjectBookkeeping : MonoBehaviour
	{
		public static Dictionary<string, List<GameObject>> gameObjectMap = new Dictionary<string, List<GameObject>>();
		public static Dictionary<string, GameObject> nameToObjectMap = new Dictionary<string, GameObject>();
		
		private string _cachedFullName;
		private string _cachedName;
		
		private void Awake()
		{
			// The cached keys let OnDestroy find the entries even after the live path has changed.
			_cachedFullName = ConstructFullName(gameObject);
			_cachedName = name;
			
			if(!gameObjectMap.ContainsKey(_cachedFullName))
			{
				gameObjectMap.Add(_cachedFullName, new List<GameObject>());
			}
			
			if(!nameToObjectMap.ContainsKey(_cachedName))
			{
				nameToObjectMap.Add(_cachedName, gameObject);
			}
			
			gameObjectMap[_cachedFullName].Add(gameObject);
		}
		
		/// <summary>
		/// Re-registers under the new path after a rename or reparent.
		/// </summary>
		public void UpdateName()
		{
			if(_cachedFullName != ConstructFullName(gameObject))
			{
				OnDestroy();
				Awake();
			}
		}
		
		private void OnDestroy()
		{
			if(gameObjectMap.ContainsKey(_cachedFullName))
			{
				gameObjectMap[_cachedFullName].Remove(gameObject);
				
				if(gameObjectMap[_cachedFullName].Count == 0)
				{
					gameObjectMap.Remove(_cachedFullName);
				}
			}
			
			// Removes the name entry only when this object owns it.
			if(nameToObjectMap.ContainsKey(_cachedName) && nameToObjectMap[_cachedName] == gameObject)
			{
				nameToObjectMap.Remove(_cachedName);
			}
		}
		
		private static string ConstructFullName(GameObject go)
		{
			string str = string.Empty;
			// Prepends each ancestor's name, so Grip under Arm under Robot gives Robot/Arm/Grip.
			for (Transform t = go.transform; t != null; t = t.parent)
			{
			    if (str != string.Empty)
			    {
			        str = t.name + "/" + str;
			    }
				else
				{
					str = t.name;
				}
			}
			
			return str;
		}
	}
}
