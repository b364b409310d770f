// Stand-in for the NGUI package's tweeners (written from what the game calls, no NGUI code).
// A tweener really moves its value: each Update advances its factor by Time.deltaTime / duration
// and calls OnUpdate; a Once tween then samples its end, disables itself and calls onFinished;
// a PingPong tween goes back and forth and never finishes. It does not: delays, animation curves,
// easing methods, looping, tween groups or ignoring time scale.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour {
	public enum Style { Once, PingPong }
	public Style style = Style.Once;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	float mFactor;
	float mDirection = 1f;

	protected abstract void OnUpdate(float factor, bool isFinished);

	public void Sample(float factor, bool isFinished) { OnUpdate(Mathf.Clamp01(factor), isFinished); }

	// Plays toward the end (forward) or back toward the start, from where the tween stands.
	public void Play(bool forward) {
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	void Update() {
		mFactor += (duration > 0f ? Time.deltaTime / duration : 1f) * mDirection;
		if (style == Style.PingPong) {
			if (mFactor > 1f) { mFactor = Mathf.Max(0f, 2f - mFactor); mDirection = -1f; }
			else if (mFactor < 0f) { mFactor = Mathf.Min(1f, -mFactor); mDirection = 1f; }
		} else if (mDirection > 0f ? mFactor >= 1f - 1e-5f : mFactor <= 1e-5f) {
			mFactor = mDirection > 0f ? 1f : 0f;
			Sample(mFactor, true);
			enabled = false;
			EventDelegate.Execute(onFinished);
			return;
		}
		Sample(mFactor, false);
	}

	// A tween of no duration takes its end value at once, without calling onFinished.
	protected void EndIfInstant() {
		if (duration <= 0f) { Sample(1f, true); enabled = false; }
	}

	// Finds the tweener on the object (or adds one; always a fresh one when makeNew), sets it to
	// run once over duration from the start, and enables it. onFinished is kept.
	public static T Begin<T>(GameObject go, float duration) where T : UITweener { return Begin<T>(go, duration, false); }
	public static T Begin<T>(GameObject go, float duration, bool makeNew) where T : UITweener {
		T comp = makeNew ? null : go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.style = Style.Once;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mDirection = 1f;
		comp.enabled = true;
		return comp;
	}
}

// Tweens the local position.
public class TweenPosition : UITweener {
	public Vector3 from, to;
	protected override void OnUpdate(float factor, bool isFinished) { transform.localPosition = Vector3.Lerp(from, to, factor); }
	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos) {
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.from = go.transform.localPosition;
		comp.to = pos;
		comp.EndIfInstant();
		return comp;
	}
}

// Tweens the local scale.
public class TweenScale : UITweener {
	public Vector3 from = Vector3.one, to = Vector3.one;
	protected override void OnUpdate(float factor, bool isFinished) { transform.localScale = Vector3.Lerp(from, to, factor); }
	public static TweenScale Begin(GameObject go, float duration, Vector3 scale) {
		TweenScale comp = Begin<TweenScale>(go, duration);
		comp.from = go.transform.localScale;
		comp.to = scale;
		comp.EndIfInstant();
		return comp;
	}
}

// Tweens the colour of the widget on the object.
public class TweenColor : UITweener {
	public Color from = Color.white, to = Color.white;
	protected override void OnUpdate(float factor, bool isFinished) {
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.color = Color.Lerp(from, to, factor);
	}
	public static TweenColor Begin(GameObject go, float duration, Color color) {
		TweenColor comp = Begin<TweenColor>(go, duration);
		UIWidget w = go.GetComponent<UIWidget>();
		comp.from = w != null ? w.color : Color.white;
		comp.to = color;
		comp.EndIfInstant();
		return comp;
	}
}

// Tweens the local rotation between two sets of Euler angles, or along the shortest arc between
// the two rotations when quaternionLerp is set.
public class TweenRotation : UITweener {
	public Vector3 from, to;
	public bool quaternionLerp;
	protected override void OnUpdate(float factor, bool isFinished) {
		transform.localRotation = quaternionLerp
			? Quaternion.Slerp(Quaternion.Euler(from), Quaternion.Euler(to), factor)
			: Quaternion.Euler(Vector3.Lerp(from, to, factor));
	}
	public static TweenRotation Begin(GameObject go, float duration, Quaternion rot) {
		TweenRotation comp = Begin<TweenRotation>(go, duration);
		comp.from = go.transform.localEulerAngles;
		comp.to = rot.eulerAngles;
		comp.EndIfInstant();
		return comp;
	}
}

// Tweens the volume of the AudioSource on the object.
public class TweenVolume : UITweener {
	public float from = 1f, to = 1f;
	protected override void OnUpdate(float factor, bool isFinished) {
		AudioSource source = GetComponent<AudioSource>();
		if (source != null) source.volume = Mathf.Lerp(from, to, factor);
	}
	public static TweenVolume Begin(GameObject go, float duration, float targetVolume) {
		TweenVolume comp = Begin<TweenVolume>(go, duration);
		AudioSource source = go.GetComponent<AudioSource>();
		comp.from = source != null ? source.volume : 1f;
		comp.to = targetVolume;
		comp.EndIfInstant();
		return comp;
	}
}
