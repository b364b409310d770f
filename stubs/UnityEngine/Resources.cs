// Stand-in for Unity's Resources and LayerMask (no Unity code): Resources.Load reads
// Resources/<path>.* beside the build, else (for what the build lacks, such as a level's own cinema
// scripts) from a Resources folder inside the scenes folder the host names: text files give a
// TextAsset, .prefab files a GameObject template (not in the scene), .wav/.ogg files an AudioClip,
// .png files a Texture2D (its size read from the file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public class TextAsset : Object {
		public string text { get; internal set; }
	}

	public static class Resources {
		static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
		internal static void Reset() { _cache.Clear(); }

		public static Object Load(string path) {
			Object found;
			if (_cache.TryGetValue(path, out found)) return found;
			string file = Find(Host.resourcesFolder, path) ?? (Host.scenesFolder != null ? Find(Path.Combine(Host.scenesFolder, "Resources"), path) : null);
			return _cache[path] = file == null ? null : LoadFile(file);
		}
		static string Find(string folder, string path) {
			string dir = Path.Combine(folder, Path.GetDirectoryName(path) ?? "");
			return Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault() : null;
		}
		public static T Load<T>(string path) where T : Object {
			Object o = Load(path);
			if (o is GameObject go && typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent<T>();
			return o as T;
		}
		public static Object Load(string path, Type type) {
			Object o = Load(path);
			if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			return type.IsInstanceOfType(o) ? o : null;
		}
		public static Object[] LoadAll(string path) {
			List<Object> all = new List<Object>();
			string dir = Path.Combine(Host.resourcesFolder, path);
			if (Directory.Exists(dir))
				foreach (string f in Directory.GetFiles(dir).OrderBy(f => f)) all.Add(Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f))));
			else {
				Object one = Load(path);
				if (one != null) {
					all.Add(one);
					if (one is GameObject go) all.AddRange(go.GetComponentsInChildren<Component>(true).Where(c => !(c is Transform)));
				}
			}
			return all.Where(o => o != null).ToArray();
		}

		static Object LoadFile(string file) {
			string name = Path.GetFileNameWithoutExtension(file);
			switch (Path.GetExtension(file).ToLowerInvariant()) {
				case ".prefab": return Prefab.Read(File.ReadAllText(file), name);
				case ".wav": return new AudioClip { name = name, length = WavLength(file) };
				case ".ogg": case ".mp3": return new AudioClip { name = name };
				case ".png": byte[] png = File.ReadAllBytes(file); return new Texture2D(BigEndian(png, 16), BigEndian(png, 20)) { name = name };
				case ".jpg": return new Texture2D(1, 1) { name = name };
				default: return new TextAsset { name = name, text = File.ReadAllText(file) };
			}
		}
		// A PNG's width and height stand in its header at bytes 16 and 20.
		static int BigEndian(byte[] b, int at) { return b.Length < at + 4 ? 1 : b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]; }
		static float WavLength(string file) {
			byte[] b = File.ReadAllBytes(file);
			if (b.Length < 44) return 0f;
			int byteRate = BitConverter.ToInt32(b, 28);
			int dataSize = BitConverter.ToInt32(b, 40);
			return byteRate > 0 ? (float)dataSize / byteRate : 0f;
		}
	}

	public struct LayerMask {
		static readonly string[] _names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Dialogs", "PlayerAttack", "Consumables", "Environment", "Player", "Enemies" };
		public int value;
		public static implicit operator int(LayerMask m) { return m.value; }
		public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
		public static int NameToLayer(string layerName) { return Array.IndexOf(_names, layerName); }
	}
}
