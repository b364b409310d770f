// Stand-in for Unity's rendering, screen and quality types (no Unity code): they hold their values
// and report them back; nothing is drawn. GUI buttons answer the host's mouse clicks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Color = 2, Depth = 3, Nothing = 4 }
	public enum LightType { Spot, Directional, Point, Area }
	public enum LightShadows { None, Hard, Soft }
	public enum ShadowProjection { CloseFit, StableFit }
	public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Camera : Behaviour {
		/// <summary>
		/// aspect starts at a fixed 16:9 and never follows the screen, whereas Unity derives it
		/// from the camera's pixel size until it is set.
		/// </summary>
		public float fieldOfView = 60f, orthographicSize = 5f, nearClipPlane = 0.3f, farClipPlane = 1000f, depth, aspect = 16f / 9f;
		public bool orthographic;
		public bool isOrthoGraphic { get { return orthographic; } set { orthographic = value; } }
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public int cullingMask = -1;
		public Rect rect = new Rect(0, 0, 1, 1);
		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }
		public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); } }
		/// <summary>
		/// Unity gives the camera now rendering here, and null outside rendering; this stub always
		/// gives main.
		/// </summary>
		public static Camera current { get { return main; } }
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z)); }
		public Vector3 ViewportToWorldPoint(Vector3 p) {
			float h = orthographic ? orthographicSize : p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return transform.TransformPoint(new Vector3((p.x - 0.5f) * 2f * h * aspect, (p.y - 0.5f) * 2f * h, p.z));
		}
	}

	public class GUILayer : Behaviour {}
	public class FlareLayer : Behaviour {}
	// Unity's halo component, reached by name (GetComponent("Halo")) as the game does.
	public class Halo : Behaviour {}
	public class AudioListener : Behaviour { public static float volume = 1f; public static bool pause; }

	public class Light : Behaviour {
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float shadowBias = 0.05f;
		public LightShadows shadows;
		public int cullingMask = -1;
	}

	public class Shader : Object {
		/// <summary>
		/// Unity returns null for a shader it cannot find; this stub always returns a new Shader
		/// with that name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Texture : Object {
		public int width, height;
		public TextureWrapMode wrapMode;
	}
	public class Texture2D : Texture {
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) {}
		/// <summary>
		/// SetPixel keeps no pixel data, unlike Unity, which writes the pixel into the texture.
		/// </summary>
		public void SetPixel(int x, int y, Color c) {}
		public void Apply() {}
	}

	public class Material : Object {
		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;
		public Vector2 mainTextureOffset, mainTextureScale = Vector2.one;
		readonly Dictionary<string, object> _props = new Dictionary<string, object>();
		Material() {} // written inline in a prefab or scene file
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; mainTextureOffset = source.mainTextureOffset; mainTextureScale = source.mainTextureScale; }
		public void SetFloat(string name, float f) { _props[name] = f; }
		public float GetFloat(string name) { object v; return _props.TryGetValue(name, out v) ? (float)v : 0f; }
		public void SetTextureOffset(string name, Vector2 offset) { if (name == "_MainTex") mainTextureOffset = offset; else _props[name + "_ST"] = offset; }
		public Vector2 GetTextureOffset(string name) { object v; return name == "_MainTex" ? mainTextureOffset : _props.TryGetValue(name + "_ST", out v) ? (Vector2)v : Vector2.zero; }
	}

	public class Mesh : Object {
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Color[] colors = new Color[0];
		public int[] triangles = new int[0];
		public int subMeshCount = 1;
		public Bounds bounds;
		/// <summary>
		/// Only vertices and triangles are emptied; Unity's Mesh.Clear also drops normals, colors
		/// and other vertex data.
		/// </summary>
		public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; }
	}
	public class MeshFilter : Component { public Mesh mesh, sharedMesh; }

	public class Renderer : Component {
		bool _enabled = true;
		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		/// <summary>
		/// Two plain fields here; in Unity, reading material makes a copy of the shared material
		/// for this renderer.
		/// </summary>
		public Material material, sharedMaterial;
		public Material[] materials = new Material[0], sharedMaterials = new Material[0];
		public bool castShadows = true, receiveShadows = true;
		/// <summary>
		/// A box at the position sized by lossyScale, not Unity's world bounds of the rendered
		/// geometry.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}
	public class MeshRenderer : Renderer {}
	public class SkinnedMeshRenderer : Renderer {}
	public class LineRenderer : Renderer {
	}

	public class GUITexture : Behaviour { public Texture texture; public Color color = Color.gray; public Rect pixelInset; }

	public struct Resolution {
		public int width, height, refreshRate;
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}


	public static class Screen {
		public static int width { get; private set; }
		public static int height { get; private set; }
		public static bool fullScreen;
		public static bool showCursor = true;
		public static int sleepTimeout;
		public static Resolution[] resolutions { get; internal set; }
		public static Resolution currentResolution { get; private set; }
		internal static void Reset() {
			resolutions = new[] { R(800, 600), R(1024, 768), R(1280, 720), R(1600, 900), R(1920, 1080) };
			currentResolution = resolutions[resolutions.Length - 1];
			width = currentResolution.width; height = currentResolution.height;
			fullScreen = false; showCursor = true;
		}
		static Resolution R(int w, int h) { return new Resolution { width = w, height = h, refreshRate = 60 }; }
		public static void SetResolution(int w, int h, bool full) { SetResolution(w, h, full, 60); }
		public static void SetResolution(int w, int h, bool full, int refreshRate) {
			width = w; height = h; fullScreen = full;
			currentResolution = R(w, h);
		}
	}

	public static class QualitySettings {
		public static int antiAliasing;
		public static float shadowDistance;
		public static ShadowProjection shadowProjection;
		public static AnisotropicFiltering anisotropicFiltering;
		internal static void Reset() { antiAliasing = 0; shadowDistance = 150f; shadowProjection = ShadowProjection.StableFit; anisotropicFiltering = AnisotropicFiltering.Enable; }
		public static string[] names { get { return new[] { "Default" }; } }
	}

	public static class GUI {
		public static Color backgroundColor = Color.white, color = Color.white;
		public static int depth;
		// True on the frame of a click inside the rect; GUI rects count from the top left.
		public static bool Button(Rect r, string text) { return Input.GetMouseButtonDown(0) && r.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)); }
		public static bool Button(Rect r, Texture t) { return Button(r, ""); }
		public static bool Button(Rect r, Texture t, GUIStyle style) { return Button(r, ""); }
		public static bool Button(Rect r, string text, GUIStyle style) { return Button(r, text); }
		public static void Label(Rect r, string text) {}
		public static void DrawTexture(Rect r, Texture t) {}
		public static void DrawTexture(Rect r, Texture t, ScaleMode mode) {}
	}
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
	public class GUIStyle { public static GUIStyle none { get { return new GUIStyle(); } } }

	public static class Gizmos {
		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static void DrawCube(Vector3 center, Vector3 size) {}
		public static void DrawSphere(Vector3 center, float radius) {}
		public static void DrawLine(Vector3 from, Vector3 to) {}
	}

	public class TouchScreenKeyboard {
		public bool active;
		public string text = "";
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string placeholder = "") {
			return new TouchScreenKeyboard { text = text, active = true };
		}
	}
	public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

	public static class GeometryUtility {
		/// <summary>
		/// Unity computes the camera's six frustum planes; this stub returns six default planes.
		/// </summary>
		public static Plane[] CalculateFrustumPlanes(Camera camera) { return new Plane[6]; }
		// Nothing is rendered here, so every box counts as in view.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds) { return true; }
	}
}
