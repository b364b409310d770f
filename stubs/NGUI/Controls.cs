// Stand-in for the NGUI package's progress bar, slider and sprite animation (written from what the
// game calls, no NGUI code). A progress bar or slider holds its value and calls onChange when the
// value changes; it draws nothing and takes no mouse, touch or key input (the game sets value).
// UISpriteAnimation really steps its sprite's spriteName through the frames: the sprite names in
// the sprite's atlas (UIAtlas.spriteNames) that start with namePrefix, in numeric order; with no
// atlas, no listed names or an empty prefix it has no frames and leaves the sprite alone.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class UIProgressBar : MonoBehaviour {
	[SerializeField] float mValue = 1f;
	public UIWidget foregroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	public float value {
		get { return mValue; }
		set {
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			// A value read from a prefab file is data, not a change: no call on a template.
			if (!gameObject._isTemplate) EventDelegate.Execute(onChange);
		}
	}
}

public class UISlider : UIProgressBar {}

public class UISpriteAnimation : MonoBehaviour {
	public string namePrefix = "";
	public bool loop = true;
	public float framesPerSecond = 30f;
	int mIndex;
	float mDelta;
	bool mActive = true;
	[System.NonSerialized] readonly List<string> mFrames = new List<string>();
	[System.NonSerialized] UIAtlas mFramesAtlas;
	[System.NonSerialized] string mFramesPrefix;
	[System.NonSerialized] int mFramesCount = -1;

	UISprite sprite { get { return GetComponent<UISprite>(); } }

	public int frames { get { return Frames().Count; } }

	// The game's own addition to NGUI: the frame shown, settable.
	public int currentFrame {
		get { return mIndex; }
		set { mIndex = value; mDelta = 0f; Show(); }
	}

	public void Play() { mActive = true; enabled = true; }

	public void ResetToBeginning() {
		mActive = true;
		mIndex = 0;
		mDelta = 0f;
		Show();
	}

	void Update() {
		List<string> names = Frames();
		if (!mActive || names.Count == 0 || framesPerSecond <= 0f) return;
		mDelta += Time.deltaTime;
		float rate = 1f / framesPerSecond;
		bool changed = false;
		while (mDelta >= rate) {
			mDelta -= rate;
			if (mIndex + 1 < names.Count) mIndex++;
			else if (loop) mIndex = 0;
			else { mActive = false; break; }
			changed = true;
		}
		if (changed) Show();
	}

	void Show() {
		List<string> names = Frames();
		UISprite s = sprite;
		if (names.Count == 0 || s == null) return;
		mIndex = Mathf.Clamp(mIndex, 0, names.Count - 1);
		s.spriteName = names[mIndex];
	}

	List<string> Frames() {
		UISprite s = sprite;
		UIAtlas atlas = s != null && s.atlas != null ? s.atlas.Resolved() : null;
		int count = atlas != null ? atlas.spriteNames.Count : 0;
		if (atlas == mFramesAtlas && namePrefix == mFramesPrefix && count == mFramesCount) return mFrames;
		mFramesAtlas = atlas; mFramesPrefix = namePrefix; mFramesCount = count;
		mFrames.Clear();
		if (atlas != null && !string.IsNullOrEmpty(namePrefix))
			mFrames.AddRange(atlas.spriteNames.Where(n => n != null && n.StartsWith(namePrefix))
				.OrderBy(n => Number(n.Substring(namePrefix.Length))).ThenBy(n => n, System.StringComparer.Ordinal));
		return mFrames;
	}
	static long Number(string suffix) {
		Match m = Regex.Match(suffix, "[0-9]+");
		long n;
		return m.Success && long.TryParse(m.Value, out n) ? n : -1;
	}
}
