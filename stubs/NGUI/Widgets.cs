// Stand-in for the NGUI package's widgets (written from what the game calls, no NGUI code).
// Nothing is drawn: widgets hold their values (size, colour, alpha, sprite name, text, Visible).
// It does not: build meshes, read fonts or atlas textures, lay out, clip, or handle mouse/touch
// events. MakePixelPerfect and UpdateDrawingDimensions keep the size as it is (no art to measure).
// A label never wraps or clamps: processedText is the whole text (as a label that shrinks to fit),
// and printedSize is a fixed 8 x 16 per character and line.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour {
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect {
	[SerializeField] Color mColor = Color.white;
	[SerializeField] int mWidth = 100, mHeight = 100;
	[SerializeField] bool mVisible = true;
	// Where the widget's origin sits in its rectangle, (0,0) bottom left to (1,1) top right.
	public Vector2 pivotOffset = new Vector2(0.5f, 0.5f);

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public int width { get { return mWidth; } set { mWidth = value; } }
	public int height { get { return mHeight; } set { mHeight = value; } }
	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }
	// The game's own addition to NGUI: whether the widget is drawn, apart from enabled.
	public bool Visible { get { return mVisible; } set { mVisible = value; } }

	public void SetDimensions(int w, int h) { mWidth = w; mHeight = h; }
	public virtual void MakePixelPerfect() {}
}

public class UIBasicSprite : UIWidget {
	public enum Flip { Nothing, Horizontally }
	public Flip flip = Flip.Nothing;
	[SerializeField] float mFillAmount = 1f;
	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite {
	public UIAtlas atlas;
	public string spriteName;
	// The game's own addition to NGUI: refreshes the drawn size after a sprite change.
	public void UpdateDrawingDimensions() {}
}

// An atlas prefab. spriteNames stands for the sprite data of the real atlas: it lists the sprite
// names the atlas holds, which UISpriteAnimation reads to find its frames.
public class UIAtlas : MonoBehaviour {
	public UIAtlas replacement;
	public List<string> spriteNames = new List<string>();

	// The atlas that really serves sprites: the end of the replacement chain.
	internal UIAtlas Resolved() {
		UIAtlas a = this;
		for (int i = 0; i < 8 && a.replacement != null; i++) a = a.replacement;
		return a;
	}
}

public class UILabel : UIWidget {
	const float glyphWidth = 8f, lineHeight = 16f;
	[SerializeField] string mText = "";

	public string text { get { return mText; } set { mText = value ?? ""; } }
	public string processedText { get { return mText; } }
	public Vector2 printedSize {
		get {
			if (mText.Length == 0) return Vector2.zero;
			string[] lines = mText.Split('\n');
			int longest = 0;
			foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
			return new Vector2(longest * glyphWidth, lines.Length * lineHeight);
		}
	}
	// processedText and printedSize are always up to date.
	public void ProcessText() {}
}

public class UIPanel : UIRect {
	[SerializeField] float mAlpha = 1f;
	public bool generateNormals;
	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public void Refresh() {}
}
