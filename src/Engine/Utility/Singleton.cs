using UnityEngine;

namespace Engine.Utility
{

	public class Singleton<T> :  MonoBehaviour where T : Singleton<T>
	{
		private static T instance = null;
		private static int count = 0;
		public static T GetInstance()
		{
			if(Application.isPlaying)
			{
				if(instance == null)
					instance = _CreateInstance();
			}
			else
			{
				// In edit mode the cached field is not relied on; the object is looked up by the
				// type name, the same name _CreateInstance gives it.
				GameObject goSingleton = GameObject.Find(typeof(T).ToString() );
				if(goSingleton == null)
					instance = _CreateInstance();
				else
					instance = goSingleton.GetComponent<T>();
			}
			return instance;
		}
		
		public static void DestroySingleton()
		{
			if(DoesSingletonExist() )
			{
				Object.Destroy(instance.gameObject);
			}
		}
		
		public static bool DoesSingletonExist()
		{
			return instance != null;
		}
		
		
		private static T _CreateInstance()
		{
			GameObject goSingleton = new GameObject(typeof(T).ToString() );
			return goSingleton.AddComponent<T>();
		}

		
		// NOTE!!!: Any class that overrides this method must call base.Awake() otherwise GetInstance() will create a new one.
		protected virtual void Awake()
		{
			count++;
			if( instance != null )
			{
				// A later copy removes itself at once, so the first registered instance stays the
				// singleton.
				DestroyImmediate(this.gameObject);
				return;
			}
			instance = this as T; // get the script component attached to a game object and declare it a singleton
		}
		
		void OnDestroy()
		{
			// count also includes destroyed duplicates, so the instance is cleared only when every
			// counted Awake has a matching destroy.
			if( --count <= 0 )
			{
				count = 0;
				instance = null;
			}
		}
	}
	
}
