// Stand-in for Unity's player loop (no Unity code): the live objects, lifecycle calls found by
// reflection as Unity does, deferred destroys and the frame. The host drives it through UnityEngine.Host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	internal static class Scene {
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static bool buildingTemplate;
		static readonly List<KeyValuePair<Object, float>> _pendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly List<Tuple<MonoBehaviour, string, float>> _invokes = new List<Tuple<MonoBehaviour, string, float>>();
		static readonly Dictionary<Tuple<Type, string>, MethodInfo[]> _methods = new Dictionary<Tuple<Type, string>, MethodInfo[]>();
		internal static string pendingLevel;

		internal static void Reset() {
			foreach (GameObject go in objects.ToArray()) { go._destroyed = true; foreach (Component c in go._components) c._destroyed = true; }
			objects.Clear(); _pendingDestroys.Clear(); _invokes.Clear(); pendingLevel = null;
		}
		internal static void Register(GameObject go) { objects.Add(go); }
		internal static IEnumerable<GameObject> Live() { return objects.Where(g => !g._destroyed).ToArray(); }

		internal static Type FindType(string name) {
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				Type t = a.GetType(name, false);
				if (t != null) return t;
			}
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				Type t = types.FirstOrDefault(x => x.Name == name || x.FullName == name);
				if (t != null) return t;
			}
			return null;
		}

		// The most derived declaration of a method, private ones in base classes included.
		static MethodInfo[] Methods(Type type, string name) {
			var key = Tuple.Create(type, name);
			MethodInfo[] found;
			if (_methods.TryGetValue(key, out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				MethodInfo[] ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod).ToArray();
				if (ms.Length > 0) { list.AddRange(ms); break; }
			}
			return _methods[key] = list.ToArray();
		}

		// Calls a message on one component; false when it has no such method.
		internal static bool Call(Component c, string name, object arg) {
			MethodInfo[] ms = Methods(c.GetType(), name);
			if (ms.Length == 0) return false;
			MethodInfo m = ms.FirstOrDefault(x => x.GetParameters().Length == 1 && (arg == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
				?? ms.FirstOrDefault(x => x.GetParameters().Length == 0);
			if (m == null) return false;
			try {
				m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
			return true;
		}
		static void Lifecycle(MonoBehaviour b, string name) { if (!b._destroyed) Call(b, name, null); }

		internal static void ComponentAdded(Component c) {
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || !c.gameObject.activeInHierarchy) return;
			b._awoken = true;
			Lifecycle(b, "Awake");
			if (b._enabled && !b._destroyed && b.gameObject.activeInHierarchy) Lifecycle(b, "OnEnable");
		}

		internal static void ActivationChanged(GameObject go, bool active) {
			foreach (Component c in go._components.ToArray()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || b._destroyed) continue;
				if (active) {
					if (!b._awoken) { b._awoken = true; Lifecycle(b, "Awake"); }
					if (b._enabled) Lifecycle(b, "OnEnable");
				} else if (b._enabled && b._awoken) Lifecycle(b, "OnDisable");
			}
			foreach (Transform child in go.transform._children.ToArray())
				if (child.gameObject._activeSelf) ActivationChanged(child.gameObject, active);
		}

		internal static void EnabledChanged(Behaviour b) {
			MonoBehaviour m = b as MonoBehaviour;
			if (m == null || m._destroyed || m.gameObject._isTemplate || !m.gameObject.activeInHierarchy) return;
			if (!m._awoken) return;
			Lifecycle(m, m._enabled ? "OnEnable" : "OnDisable");
		}

		internal static void ScheduleDestroy(Object obj, float delay) {
			_pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		internal static void DestroyNow(Object obj) {
			if (obj._destroyed || obj._destroying) return;
			obj._destroying = true;
			GameObject go = obj as GameObject;
			if (go != null) {
				foreach (Transform child in go.transform._children.ToArray()) DestroyNow(child.gameObject);
				bool active = go.activeInHierarchy;
				// Every component's OnDisable and OnDestroy run before any of them counts as destroyed.
				Component[] components = go._components.ToArray();
				foreach (Component c in components) TearDown(c, active);
				foreach (Component c in components) c._destroyed = true;
				go._destroyed = true;
				if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
				objects.Remove(go);
				return;
			}
			Component comp = obj as Component;
			if (comp is Transform) { DestroyNow(comp.gameObject); return; }
			if (comp != null) {
				TearDown(comp, comp.gameObject.activeInHierarchy);
				comp._destroyed = true;
				comp.gameObject._components.Remove(comp);
				return;
			}
			obj._destroyed = true;
		}
		static void TearDown(Component c, bool active) {
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && !c.gameObject._isTemplate) {
				if (active && b._enabled && b._awoken) Lifecycle(b, "OnDisable");
				if (b._awoken) Lifecycle(b, "OnDestroy");
			}
		}

		internal static void ScheduleInvoke(MonoBehaviour b, string name, float delay) { _invokes.Add(Tuple.Create(b, name, Time.time + delay)); }
		internal static void CancelInvoke(MonoBehaviour b, string name) { _invokes.RemoveAll(i => i.Item1 == b && (name == null || i.Item2 == name)); }

		static List<T> Running<T>() where T : Behaviour {
			List<T> list = new List<T>();
			foreach (GameObject go in objects.ToArray())
				if (!go._destroyed && go.activeInHierarchy)
					foreach (Component c in go._components.ToArray())
						if (c is T b && b._enabled && !b._destroyed) list.Add(b);
			return list;
		}
		static List<MonoBehaviour> Running() { return Running<MonoBehaviour>(); }

		internal static void Frame() {
			foreach (MonoBehaviour b in Running())
				if (!b._started && b.isActiveAndEnabled && !b._destroyed) { b._started = true; Lifecycle(b, "Start"); }
			foreach (MonoBehaviour b in Running())
				if (b._started && b.isActiveAndEnabled) Lifecycle(b, "Update");
			foreach (var inv in _invokes.Where(i => i.Item3 <= Time.time).ToArray()) {
				_invokes.Remove(inv);
				if (inv.Item1) Call(inv.Item1, inv.Item2, null);
			}
			foreach (Animation a in Running<Animation>()) if (a.isActiveAndEnabled) a.Step();
			foreach (MonoBehaviour b in Running())
				if (b._started && b.isActiveAndEnabled) Lifecycle(b, "LateUpdate");
			// Physics steps once here, after LateUpdate, unlike Unity, where fixed-timestep
			// physics runs before Update and can step several times or not at all in a frame.
			Physics.Fall();
			Physics.Step();
			foreach (var d in _pendingDestroys.Where(p => p.Value <= Time.time).ToArray()) {
				_pendingDestroys.Remove(d);
				DestroyNow(d.Key);
			}
			if (pendingLevel != null) Application.FinishLoad();
		}

		internal static void RunGUI() {
			foreach (MonoBehaviour b in Running()) if (b._started) Lifecycle(b, "OnGUI");
		}
	}
}
