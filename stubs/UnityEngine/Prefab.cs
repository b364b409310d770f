// Stand-in for Unity's prefab and scene assets and Instantiate (no Unity code). A prefab or scene is
// a JSON file of the stand-in's own:
//   { "name": "Menu", "layer": "Dialogs", "tag": "Untagged", "active": true, "position": [0,0,0],
//     "components": [ { "type": "UILabel", "text": "HELLO", "enabled": true } ],
//     "children": [ ... ] }
// A component whose class has a field named type names its class as "component" instead:
// { "component": "Note", "type": "Note2" }. A scene file holds { "objects": [ ... ] }. A string given
// to a field of an Object type names a path inside the file ("" is the root, "Labels/Start" a
// descendant) and gives that object or its component of the field's type; in a scene file a path not
// found there starts at a top-level object ("Main Camera", "Spawns/Start/Node"). "@Some/Path" loads it
// with Resources.Load. An object given to a field of an asset type (an Object neither GameObject nor
// Component: AnimationClip, Material, Mesh) writes a new asset inline: { "name": "Launch", "length":
// 0.6, "events": [ { "time": 0.4, "functionName": "_OnLaunch" } ] }. Children take their parent's
// layer unless they name one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {
	internal static class Prefab {
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly _stubs = typeof(Object).Assembly;

		// ---- reading ----
		internal static GameObject Read(string json, string name) {
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })) {
				List<Action> links = new List<Action>();
				GameObject root = Build(doc.RootElement, null, 0, links, null);
				if (name != null) root.name = name;
				foreach (Action link in links) link();
				return root;
			}
		}

		// The top-level objects of the scene being built, where a path may also start.
		static List<GameObject> _scene;

		// Builds and links every top-level object before any of them wakes.
		internal static void BuildScene(string json) {
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })) {
				List<Action> links = new List<Action>();
				_scene = doc.RootElement.GetProperty("objects").EnumerateArray().Select(e => Build(e, null, 0, links, null)).ToList();
				foreach (Action link in links) link();
				Activate(_scene.ToArray());
				_scene = null;
			}
		}

		static GameObject Build(JsonElement e, Transform parent, int layer, List<Action> links, GameObject root) {
			GameObject go = new GameObject(Str(e, "name") ?? "GameObject", true);
			root = root ?? go;
			JsonElement v;
			go.layer = e.TryGetProperty("layer", out v) ? (v.ValueKind == JsonValueKind.Number ? v.GetInt32() : LayerMask.NameToLayer(v.GetString())) : layer;
			if (e.TryGetProperty("tag", out v)) go.tag = v.GetString();
			if (e.TryGetProperty("active", out v)) go._activeSelf = v.GetBoolean();
			if (parent != null) go.transform.SetParent(parent, false);
			if (e.TryGetProperty("position", out v)) go.transform.localPosition = (Vector3)Convert(v, typeof(Vector3), null, null);
			if (e.TryGetProperty("rotation", out v)) go.transform.localRotation = (Quaternion)Convert(v, typeof(Quaternion), null, null);
			if (e.TryGetProperty("scale", out v)) go.transform.localScale = (Vector3)Convert(v, typeof(Vector3), null, null);
			if (e.TryGetProperty("components", out v))
				foreach (JsonElement ce in v.EnumerateArray()) {
					string key = ce.TryGetProperty("component", out _) ? "component" : "type";
					string typeName = Str(ce, key);
					Type type = Scene.FindType(typeName);
					if (type == null) { Debug.LogError("Prefab: no component type " + typeName); continue; }
					Component c = type == typeof(Transform) ? go.transform : go.AddComponent(type);
					links.Add(() => {
						foreach (JsonProperty p in ce.EnumerateObject())
							if (p.Name != key) Set(c, p.Name, p.Value, root);
					});
				}
			if (e.TryGetProperty("children", out v))
				foreach (JsonElement child in v.EnumerateArray()) Build(child, go.transform, go.layer, links, root);
			return go;
		}

		static string Str(JsonElement e, string key) { JsonElement v; return e.TryGetProperty(key, out v) ? v.GetString() : null; }

		static void Set(object target, string member, JsonElement value, GameObject root) {
			if (member == "enabled" && target is Behaviour b) { b._enabled = value.GetBoolean(); return; }
			for (Type t = target.GetType(); t != null; t = t.BaseType) {
				FieldInfo f = t.GetField(member, All);
				if (f != null) { f.SetValue(target, Convert(value, f.FieldType, root, f.GetValue(target))); return; }
				PropertyInfo p = t.GetProperty(member, All);
				if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType, root, null)); return; }
			}
			Debug.LogError("Prefab: " + target.GetType().Name + " has no member " + member);
		}

		static object Convert(JsonElement v, Type type, GameObject root, object existing) {
			if (v.ValueKind == JsonValueKind.Null) return null;
			if (type == typeof(string)) return v.GetString();
			if (type == typeof(bool)) return v.GetBoolean();
			if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt32());
			if (type.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), type, CultureInfo.InvariantCulture);
			if (type == typeof(LayerMask)) return (LayerMask)v.GetInt32();
			if (typeof(Object).IsAssignableFrom(type) && (v.ValueKind == JsonValueKind.String || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))) return Reference(v.GetString(), type, root);
			if (type.IsValueType && v.ValueKind == JsonValueKind.Array) {
				float[] n = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
				float At(int i) { return i < n.Length ? n[i] : 0f; }
				if (type == typeof(Vector2)) return new Vector2(At(0), At(1));
				if (type == typeof(Vector3)) return new Vector3(At(0), At(1), At(2));
				if (type == typeof(Vector4)) return new Vector4(At(0), At(1), At(2), At(3));
				if (type == typeof(Color)) return new Color(At(0), At(1), At(2), n.Length > 3 ? n[3] : 1f);
				if (type == typeof(Rect)) return new Rect(At(0), At(1), At(2), At(3));
				if (type == typeof(Quaternion)) return n.Length == 4 ? new Quaternion(n[0], n[1], n[2], n[3]) : Quaternion.Euler(At(0), At(1), At(2));
			}
			if (type.IsArray) {
				Type et = type.GetElementType();
				object[] items = v.EnumerateArray().Select(x => Convert(x, et, root, null)).ToArray();
				Array a = Array.CreateInstance(et, items.Length);
				for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i);
				return a;
			}
			if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType) {
				IList list = (IList)Activator.CreateInstance(type);
				foreach (JsonElement x in v.EnumerateArray()) list.Add(Convert(x, type.GetGenericArguments()[0], root, null));
				return list;
			}
			object obj = existing ?? Activator.CreateInstance(type, true);
			foreach (JsonProperty p in v.EnumerateObject()) Set(obj, p.Name, p.Value, root);
			return obj;
		}

		static Object Reference(string path, Type type, GameObject root) {
			if (path.StartsWith("@")) return Resources.Load(path.Substring(1), type);
			Transform t = path == "" || path == "." ? root.transform : root.transform.Find(path) ?? FromScene(path);
			if (t == null) { Debug.LogError("Prefab: no object at " + path + " in " + root.name); return null; }
			if (type == typeof(GameObject) || type == typeof(Object)) return t.gameObject;
			Component c = t.gameObject.GetComponent(type);
			if (c == null) Debug.LogError("Prefab: no " + type.Name + " at " + path + " in " + root.name);
			return c;
		}

		static Transform FromScene(string path) {
			if (_scene == null) return null;
			string[] parts = path.Split(new[] { '/' }, 2);
			GameObject top = _scene.FirstOrDefault(go => go.name == parts[0]);
			return top == null ? null : parts.Length == 1 ? top.transform : top.transform.Find(parts[1]);
		}

		// ---- Instantiate ----
		internal static GameObject Clone(GameObject original, Transform parent) {
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(original, parent, map);
			copy.name = original.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map.ToArray())
				if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
			Activate(copy);
			return copy;
		}

		static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> map) {
			GameObject copy = new GameObject(original.name, true) { layer = original.layer, tag = original.tag, isStatic = original.isStatic };
			copy._activeSelf = original._activeSelf;
			map[original] = copy;
			map[original.transform] = copy.transform;
			if (parent != null) copy.transform.SetParent(parent, false);
			foreach (Component c in original.Live().Skip(1)) {
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc._gameObject = copy;
				copy._components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in original.transform._children.ToArray()) CopyTree(child.gameObject, copy.transform, map);
			return copy;
		}

		// Turns trees built as templates into live scene objects: registers them, then runs Awake
		// and OnEnable on the active ones, as Unity does once the whole trees exist.
		static void Activate(params GameObject[] roots) {
			List<GameObject> all = new List<GameObject>();
			foreach (GameObject root in roots) Collect(root, all);
			foreach (GameObject go in all) { go._isTemplate = false; Scene.Register(go); }
			foreach (GameObject go in all)
				if (!go._destroyed && go.activeInHierarchy)
					foreach (Component c in go._components.ToArray())
						if (!c._destroyed && c is MonoBehaviour b && !b._awoken) Scene.ComponentAdded(c);
		}
		static void Collect(GameObject go, List<GameObject> all) {
			all.Add(go);
			foreach (Transform child in go.transform._children) Collect(child.gameObject, all);
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			if (from is Transform ft) {
				Transform tt = (Transform)to;
				tt.localPosition = ft.localPosition; tt.localRotation = ft.localRotation; tt.localScale = ft.localScale;
				return;
			}
			if (from is Behaviour fb) ((Behaviour)to)._enabled = fb._enabled;
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(All))
					if (Serialized(f)) f.SetValue(to, CopyValue(f.GetValue(from), map));
		}

		// As Unity's serializer does for a new component: serialized strings, lists, arrays and
		// serializable classes of the game's own code start empty, never null.
		internal static void Defaults(Component c) {
			for (Type t = c.GetType(); t != null && t.Assembly != _stubs; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(All))
					if (f.GetValue(c) == null && Serialized(f) && !typeof(Object).IsAssignableFrom(f.FieldType)) {
						Type ft = f.FieldType;
						if (ft == typeof(string)) f.SetValue(c, "");
						else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
						else if (ft.GetConstructor(Type.EmptyTypes) != null) f.SetValue(c, Activator.CreateInstance(ft));
					}
		}

		static bool Serialized(FieldInfo f) {
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(System.NonSerializedAttribute))) return false;
			if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
			if (f.DeclaringType.Assembly == _stubs) return true;
			return (f.IsPublic || f.IsDefined(typeof(SerializeField))) && SerializableType(f.FieldType);
		}
		static bool SerializableType(Type t) {
			if (t == typeof(object)) return false;
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return SerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
			if (t.IsValueType) return t.Assembly == _stubs || t.IsSerializable;
			return t.IsSerializable || t.Assembly == _stubs;
		}

		static object CopyValue(object value, Dictionary<Object, Object> map) {
			// A null stays null in the copy, unlike Unity's serializer, which gives a copied null
			// string, array, list or serializable class an empty one.
			if (value == null) return null;
			if (value is Object o) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string || t.IsValueType) return value;
			if (value is Array a) {
				Array c = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) c.SetValue(CopyValue(a.GetValue(i), map), i);
				return c;
			}
			if (value is IList list && t.IsGenericType) {
				IList c = (IList)Activator.CreateInstance(t);
				foreach (object x in list) c.Add(CopyValue(x, map));
				return c;
			}
			if (value is Delegate || !SerializableType(t)) return value;
			object copy = Activator.CreateInstance(t, true);
			for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				foreach (FieldInfo f in bt.GetFields(All))
					if (!f.IsStatic && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(copy, CopyValue(f.GetValue(value), map));
			return copy;
		}
	}
}
