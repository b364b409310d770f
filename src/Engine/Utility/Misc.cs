/*
 * Static helpers for Unity scenes: they answer geometry and visibility questions, compare floats
 * and vectors with a tolerance, format numbers as hex, convert and multiply vectors, and poll
 * touches and key presses. The object lookups also search GameObjectBookkeeping's gameObjectMap
 * and nameToObjectMap, so an object recorded there can be found where Unity's own search finds
 * nothing. Apart from those maps and the input systems they read, the helpers keep no state and
 * can be called in any order.
 */
using UnityEngine;
using System.Collections.Generic;
using Rewired;

namespace Engine.Utility
{
	public static class Misc
	{
		/// <summary>
		/// Sweeps all of the rigidbody's colliders straight down by dist and returns the nearest
		/// hit distance, or -1 when nothing is hit within dist; e.g. hits at 0.4 and 1.2 with dist
		/// 1 return 0.4, and a single hit at 1.2 returns -1.
		/// </summary>
		public static float DoesRigidBodyHitGround(Rigidbody rigidBody, float dist)
		{
			float distance = float.MaxValue;
			RaycastHit[] hitInfoList = rigidBody.SweepTestAll(Vector3.down * dist);
			foreach(RaycastHit rcHit in hitInfoList)
			{
				if(rcHit.distance < distance){ distance = rcHit.distance; }
			}
			if(distance == float.MaxValue || distance > dist)
			{
				distance = -1f;
			}
			return distance;
		}

		/// <summary>
		/// Lights are enabled first and disabled second, so a light that appears in both lists ends
		/// up disabled.
		/// </summary>
		public static void EnableDisableLights(List<Light> lightsToTurnOn, List<Light> lightsToTurnOff)
		{
			foreach(Light light in lightsToTurnOn)
			{
				light.enabled = true;
			}
			foreach(Light light in lightsToTurnOff)
			{
				light.enabled = false;
			}
		}

		/// <summary>
		/// Returns the first T on each descendant, parent before its own children, in depth-first
		/// order; components on root itself are not included.
		/// </summary>
		public static List<T> GetComponentsInChildrenRecursive<T>(this GameObject root) where T : MonoBehaviour
		{
			List<T> list = new List<T>();
			_StoreComponentsInChildrenRecursive<T>(root.transform, list);

			return list;
		}

		/// <summary>
		/// The test is inclusive; with the default epsilon, 1.0 and 1.00005 compare equal.
		/// </summary>
		public static bool FloatEquals(this float a, float b, float epsilon = 0.0001f)
		{
			return (Mathf.Abs(a-b) <= epsilon);
		}

		/// <summary>
		/// Each axis is checked on its own, so this is a box test rather than a distance test: a
		/// difference of epsilon on all three axes still counts as equal.
		/// </summary>
		public static bool Vector3Equals(Vector3 a, Vector3 b, float epsilon = 0.0001f)
		{
			return(	FloatEquals(a.x, b.x, epsilon) &&
					FloatEquals(a.y, b.y, epsilon) &&
					FloatEquals(a.z, b.z, epsilon));
		}

		/// <summary>
		/// Tests the collider's world-space bounding box against the camera frustum, so an object
		/// that is hidden behind others, or whose box only touches the frustum, still counts as
		/// visible; a null camera gives false.
		/// </summary>
		public static bool IsObjectVisibleByCamera(Camera camera, Collider collider)
		{
			if(camera != null)
			{
				Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);
				return GeometryUtility.TestPlanesAABB(planes, collider.bounds);
			}
			return false;
		}

		/// <summary>
		/// Lookup order: Unity's scene search, then the first object stored in gameObjectMap under
		/// the full key, then nameToObjectMap, then a gameObjectMap key whose text after its last
		/// slash matches; null when all of these fail.
		/// </summary>
		public static GameObject FindGameObjectExt(string name)
		{
			GameObject obj = GameObject.Find(name);
			if(obj == null)
			{
				if(GameObjectBookkeeping.gameObjectMap.ContainsKey(name))
				{
					obj = GameObjectBookkeeping.gameObjectMap[name][0];
				}
				else
				if(GameObjectBookkeeping.nameToObjectMap.ContainsKey(name))
				{
					obj = GameObjectBookkeeping.nameToObjectMap[name];
				}
				else
				{
					// Search for an exact match in shortname
					foreach(KeyValuePair<string, List<GameObject>> kvp in GameObjectBookkeeping.gameObjectMap)
					{
						string shortName = kvp.Key;
						// Keys without a slash are skipped in this pass; "Root/Door" matches
						// "Door", and the first match in dictionary enumeration order wins.
						int lastSlashIndex = shortName.LastIndexOf("/");
						if(lastSlashIndex >= 0)
						{
							shortName = shortName.Substring(lastSlashIndex + 1);
							if(shortName == name)
							{
								obj = kvp.Value[0];
								break;	
							}
						}
					}
				}
			}
			return obj;
		}

		/// <summary>
		/// Starts at obj itself, not its parent, and walks up to the root; null when no level
		/// carries T or when obj is null.
		/// </summary>
		public static T FindInParents<T>(Transform obj) where T : Component
		{
			while(obj != null)
			{
				T script = obj.GetComponent<T>();
				if(script != null)
				{
					return script;
				}
				obj = obj.parent;
			}
			return null;
		}

		/// <summary>
		/// Objects held in gameObjectMap take priority; Unity's scene search is used only when no
		/// mapped object carries T.
		/// </summary>
		public static T FindObjectOfType<T>() where T : Behaviour
		{
			foreach(KeyValuePair<string, List<GameObject>> kvp in GameObjectBookkeeping.gameObjectMap)
			{
				foreach(GameObject obj in kvp.Value)
				{
					T component = obj.GetComponent<T>();
					if(component != null)
					{
						return component;
					}
				}
			}
			
			return GameObject.FindObjectOfType<T>();
		}

		public static List<T> FindObjectsOfType<T>() where T : Behaviour
		{
			// Unity's results come first, and a mapped component is appended only if it is not
			// already in the list, so each component appears once.
			List<T> list = new List<T>(GameObject.FindObjectsOfType(typeof(T)) as T[]);
			foreach(KeyValuePair<string, List<GameObject>> kvp in GameObjectBookkeeping.gameObjectMap)
			{
				foreach(GameObject obj in kvp.Value)
				{
					T component = obj.GetComponent<T>();
					if(component != null && list.Contains(component) == false)
					{
						list.Add(component);
					}
				}
			}
			
			return list;
		}

		/// <summary>
		/// Pre-order recursion: the child's component is added before that child's descendants are
		/// visited.
		/// </summary>
		private static void _StoreComponentsInChildrenRecursive<T>(Transform root, List<T> list) where T : MonoBehaviour
		{
			foreach(Transform child in root)
			{
				T t = child.GetComponent<T>();
				if(t != null)
				{
					list.Add(t);
				}
				_StoreComponentsInChildrenRecursive<T>(child, list);
			}
		}

		/// <summary>
		/// Masks to the low 8 bits before formatting, so 0x1FF gives "FF" and -1 also gives "FF".
		/// </summary>
		public static string DecimalToHex8(int num)
		{
			// Decimal to Hexadecimal
			num = num & 0xff;
			return num.ToString("X2");
		}

		/// <summary>
		/// Keeps the low 24 bits and pads to six digits; e.g. 0x123456 gives "123456" and 0xAB
		/// gives "0000AB".
		/// </summary>
		public static string DecimalToHex24(int num)
		{
			// Decimal to Hexadecimal
			num = num & 0xffffff;
			return num.ToString("X6");
		}

		/// <summary>
		/// No mask is applied; negative values print in two's complement, e.g. -1 gives "FFFFFFFF".
		/// </summary>
		public static string DecimalToHex32(int num)
		{
			// Decimal to Hexadecimal
			return num.ToString("X8");
		}

		/// <summary>
		/// True only for the iOS and Android players.
		/// </summary>
		public static bool IsMobile
		{
			get
			{
				return(Application.platform == RuntimePlatform.IPhonePlayer ||
						Application.platform == RuntimePlatform.Android);
			}
		}
		
		/// <summary>
		/// The mean of all current touch positions on mobile, and zero on other platforms or with no
		/// touch.
		/// </summary>
		public static Vector2 CenterOfAllTouches
		{
		    get
		    {
		        // Each read of GetTouchPositions builds a new list from ReInput, so this getter
		        // builds up to three lists per call.
		        if(IsMobile && GetTouchPositions.Count > 0)
		        {
		            Vector2 center = Vector2.zero;
		            foreach(Vector2 pos in GetTouchPositions)
		            {
		                center += pos;
		            }
		            center /= GetTouchPositions.Count;
		            return center;
		        }
		        return Vector2.zero;
		    }
		}

		/// <summary>
		/// Builds a new list on every access, in the order ReInput reports its touches.
		/// </summary>
		public static List<Vector2> GetTouchPositions
		{
 		    get
		    {
		        List<Vector2> touchPoses = new List<Vector2>();
		        foreach(Touch touch in ReInput.touch.touches)
		        {
		            touchPoses.Add(touch.position);
		        }
		        return touchPoses;
		    }
		}

		/// <summary>
		/// Values 0-9 map to '0'-'9' and 10-15 map to 'A'-'F', e.g. 11 gives 'B'; any value above
		/// 15 gives 'F'.
		/// </summary>
		public static char DecimalToHexChar(int num)
		{
			// Decimal to Hexadecimal Char
			if(num > 15)
			{
				return 'F';
			}
			if(num < 10)
			{
				return (char)('0' + num);
			}
			else
			{
				return (char)('A' + num - 10);
			}
		}
		
		/// <summary>
		/// Drops z.
		/// </summary>
		public static Vector2 ToVector2(Vector3 vec)
		{
			return new Vector2(vec.x, vec.y);
		}
		
		/// <summary>
		/// The new z defaults to 0.
		/// </summary>
		public static Vector3 ToVector3(this Vector2 vec, float z = 0)
		{
			return new Vector3(vec.x, vec.y, z);
		}
		
		/// <summary>
		/// Component-wise product, e.g. (2,3) and (4,5) give (8,15).
		/// </summary>
		public static Vector2 MultiplyVector2Components(Vector2 left, Vector2 right)
		{
			return new Vector2(left.x * right.x, left.y * right.y);
		}

		public static Vector3 MultiplyVector3Components(this Vector3 left, Vector3 right)
		{
			return new Vector3(left.x * right.x, left.y * right.y, left.z * right.z);
		}

		/// <summary>
		/// Checks A-Z, then 1-9, then 0, and returns the first of these keys pressed down this
		/// frame, so only one key is reported when several go down together; returns KeyCode.None
		/// otherwise.
		/// </summary>
		public static KeyCode GetKeyPressed()
		{
			// More at: http://unity3d.com/support/documentation/ScriptReference/Input.GetKeyDown.html
			if(Input.GetKeyDown(KeyCode.A)){ return KeyCode.A; }
			if(Input.GetKeyDown(KeyCode.B)){ return KeyCode.B; }
			if(Input.GetKeyDown(KeyCode.C)){ return KeyCode.C; }
			if(Input.GetKeyDown(KeyCode.D)){ return KeyCode.D; }
			if(Input.GetKeyDown(KeyCode.E)){ return KeyCode.E; }
			if(Input.GetKeyDown(KeyCode.F)){ return KeyCode.F; }
			if(Input.GetKeyDown(KeyCode.G)){ return KeyCode.G; }
			if(Input.GetKeyDown(KeyCode.H)){ return KeyCode.H; }
			if(Input.GetKeyDown(KeyCode.I)){ return KeyCode.I; }
			if(Input.GetKeyDown(KeyCode.J)){ return KeyCode.J; }
			if(Input.GetKeyDown(KeyCode.K)){ return KeyCode.K; }
			if(Input.GetKeyDown(KeyCode.L)){ return KeyCode.L; }
			if(Input.GetKeyDown(KeyCode.M)){ return KeyCode.M; }
			if(Input.GetKeyDown(KeyCode.N)){ return KeyCode.N; }
			if(Input.GetKeyDown(KeyCode.O)){ return KeyCode.O; }
			if(Input.GetKeyDown(KeyCode.P)){ return KeyCode.P; }
			if(Input.GetKeyDown(KeyCode.Q)){ return KeyCode.Q; }
			if(Input.GetKeyDown(KeyCode.R)){ return KeyCode.R; }
			if(Input.GetKeyDown(KeyCode.S)){ return KeyCode.S; }
			if(Input.GetKeyDown(KeyCode.T)){ return KeyCode.T; }
			if(Input.GetKeyDown(KeyCode.U)){ return KeyCode.U; }
			if(Input.GetKeyDown(KeyCode.V)){ return KeyCode.V; }
			if(Input.GetKeyDown(KeyCode.W)){ return KeyCode.W; }
			if(Input.GetKeyDown(KeyCode.X)){ return KeyCode.X; }
			if(Input.GetKeyDown(KeyCode.Y)){ return KeyCode.Y; }
			if(Input.GetKeyDown(KeyCode.Z)){ return KeyCode.Z; }
			if(Input.GetKeyDown(KeyCode.Alpha1)){ return KeyCode.Alpha1; }
			if(Input.GetKeyDown(KeyCode.Alpha2)){ return KeyCode.Alpha2; }
			if(Input.GetKeyDown(KeyCode.Alpha3)){ return KeyCode.Alpha3; }
			if(Input.GetKeyDown(KeyCode.Alpha4)){ return KeyCode.Alpha4; }
			if(Input.GetKeyDown(KeyCode.Alpha5)){ return KeyCode.Alpha5; }
			if(Input.GetKeyDown(KeyCode.Alpha6)){ return KeyCode.Alpha6; }
			if(Input.GetKeyDown(KeyCode.Alpha7)){ return KeyCode.Alpha7; }
			if(Input.GetKeyDown(KeyCode.Alpha8)){ return KeyCode.Alpha8; }
			if(Input.GetKeyDown(KeyCode.Alpha9)){ return KeyCode.Alpha9; }
			if(Input.GetKeyDown(KeyCode.Alpha0)){ return KeyCode.Alpha0; }
			return KeyCode.None;
		}
	}
}
