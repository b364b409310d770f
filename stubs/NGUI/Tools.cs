// Stand-in for the NGUI package's EventDelegate, NGUITools and RealTime (written from what the game
// calls, no NGUI code). EventDelegate calls a parameterless method by name on its target (private
// ones included); it takes no parameters and no C# delegates. NGUITools has only FindInParents.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

[System.Serializable]
public class EventDelegate {
	public MonoBehaviour target;
	public string methodName;

	public EventDelegate() {}
	public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

	// Calls the method. When the target lacks it, the other scripts on the target's object are
	// tried (a prefab file names the target by its object). False when nothing could be called.
	public bool Execute() {
		if (target == null || string.IsNullOrEmpty(methodName)) return false;
		foreach (MonoBehaviour b in Candidates()) {
			MethodInfo m = Find(b.GetType());
			if (m == null) continue;
			try {
				m.Invoke(b, null);
			} catch (TargetInvocationException e) {
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
			return true;
		}
		Debug.LogError("EventDelegate: " + target.GetType().Name + " has no method " + methodName + "()");
		return false;
	}

	IEnumerable<MonoBehaviour> Candidates() {
		yield return target;
		foreach (MonoBehaviour b in target.GetComponents<MonoBehaviour>())
			if (b != target) yield return b;
	}

	MethodInfo Find(System.Type type) {
		for (System.Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
			MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
			if (m != null) return m;
		}
		return null;
	}

	// Calls each delegate of the list in order (a copy, so a callback may change the list).
	internal static void Execute(List<EventDelegate> list) {
		if (list == null) return;
		foreach (EventDelegate d in list.ToArray())
			if (d != null) d.Execute();
	}
}

public static class NGUITools {
	// The first T on the object or its nearest parent that has one.
	public static T FindInParents<T>(GameObject go) where T : Component {
		return go == null ? null : FindInParents<T>(go.transform);
	}
	public static T FindInParents<T>(Transform trans) where T : Component {
		for (Transform t = trans; t != null; t = t.parent) {
			T found = t.GetComponent<T>();
			if (found != null) return found;
		}
		return null;
	}
}

public static class RealTime {
	// Seconds since the last frame, not scaled by Time.timeScale.
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
