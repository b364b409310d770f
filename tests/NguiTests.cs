// The game's own tweens and FlashingSprite, run through the NGUI stand-in.
using UnityEngine;
using Xunit;

/// <summary>
/// Runs the game's tweeners and FlashingSprite frame by frame and checks sizes, positions,
/// visibility and onFinished calls.
/// </summary>
public class NguiTests {
	// Counts the onFinished calls that reach it by name.
	public class FinishCounter : MonoBehaviour { public int calls; void Finished() { calls++; } }

	/// <summary>
	/// Registers the counter's Finished method by name on this tweener, so the count covers only
	/// this tweener's onFinished calls.
	/// </summary>
	static FinishCounter WatchFinish(UITweener tween) {
		FinishCounter counter = tween.gameObject.AddComponent<FinishCounter>();
		tween.onFinished.Add(new EventDelegate(counter, "Finished"));
		return counter;
	}

	[Fact]
	public void TweenSpriteSizeReachesItsSizeThenFinishes() {
		Host.Reset(null);
		UISprite sprite = new GameObject("dpad").AddComponent<UISprite>();
		sprite.SetDimensions(100, 50);
		TweenSpriteSize tween = TweenSpriteSize.Begin(sprite.gameObject, 0.5f, new Vector2(200f, 80f));
		FinishCounter counter = WatchFinish(tween);
		Host.Frames(15);
		// The ranges centre on the halfway sizes, 150 between 100 and 200 and 65 between 50 and
		// 80, so 15 frames count as half of the 0.5 s run.
		Assert.InRange(sprite.width, 145, 155);
		Assert.InRange(sprite.height, 62, 68);
		Assert.Equal(0, counter.calls);
		// At 35 frames the run is over: the exact size, a disabled tweener and one onFinished
		// call.
		Host.Frames(20);
		Assert.Equal(new Vector2(200f, 80f), sprite.localSize);
		Assert.False(tween.enabled);
		Assert.Equal(1, counter.calls);
	}

	[Fact]
	public void TweenPositionAxisMovesOneAxisThenFinishes() {
		Host.Reset(null);
		GameObject go = new GameObject("platform");
		go.transform.position = new Vector3(2f, 3f, 4f);
		TweenPositionAxis tween = TweenPositionAxis.Begin(go, 1f, 10f, TweenPositionAxis.Axis.X);
		FinishCounter counter = WatchFinish(tween);
		Host.Frames(15);
		// A quarter of the 1 s run takes x a quarter of the way from 2 to 10, which is about 4.
		Assert.InRange(go.transform.position.x, 3.9f, 4.1f);
		// Y is moved by hand mid-run, and the final position keeps it at 7, so only X is written.
		go.transform.position = new Vector3(go.transform.position.x, 7f, 4f);
		Host.Frames(50);
		Assert.Equal(new Vector3(10f, 7f, 4f), go.transform.position);
		Assert.Equal(1, counter.calls);
		// makeNew adds a second tweener instead of restarting the first.
		TweenPositionAxis.Begin(go, 1f, 0f, TweenPositionAxis.Axis.Y, true);
		Assert.Equal(2, go.GetComponents<TweenPositionAxis>().Length);
		Host.Frames(61);
		Assert.Equal(new Vector3(10f, 0f, 4f), go.transform.position);
		// Still 1, because the counter watches only the first tweener.
		Assert.Equal(1, counter.calls);
	}

	[Fact]
	public void FlashingSpriteFlashesThenStopsVisible() {
		Host.Reset(null);
		GameObject go = new GameObject("tip", typeof(UISprite), typeof(UILabel));
		FlashingSprite flashing = go.AddComponent<FlashingSprite>();
		flashing.fps = 5f;
		// Turning it off and on runs Unity's disable and enable callbacks with fps already at 5.
		flashing.enabled = false;
		flashing.enabled = true;
		UISprite sprite = go.GetComponent<UISprite>();
		UILabel label = go.GetComponent<UILabel>();
		Host.Frames(6);
		Assert.True(sprite.Visible && label.Visible);
		Host.Frames(9);
		Assert.False(sprite.Visible || label.Visible);
		Host.Frames(15);
		Assert.True(sprite.Visible && label.Visible);
		Host.Frames(15);
		Assert.False(sprite.Visible);
		// Disabling the component shows both at once, and they stay shown.
		flashing.enabled = false;
		Assert.True(sprite.Visible && label.Visible);
		Host.Frames(30);
		Assert.True(sprite.Visible && label.Visible);
	}
}
