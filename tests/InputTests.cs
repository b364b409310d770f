/*
 * Tests input paths by feeding the host's virtual pad, touches and clicks, then running frames and
 * reading what the game did. Pad tests save a remap under GAMEPAD_A before or after boot and use
 * JumpsWith to check which button now jumps. The phone test sets the platform to Android, taps and
 * drags on the touch controls' screen areas, and saves the touch layout under a culture whose
 * decimal separator is a comma, then boots again under that culture. The last tests check the
 * saved resolution on a phone and the web player's fullscreen corner.
 */
using Engine.Dialog;
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;
using Xunit;

// Pad remaps through JoystickManager and the Rewired stand-in, saved and applied
// again; the phone's touch controls and the web player's fullscreen toggle.
public class InputTests {
	/// <summary>
	/// Saved as-is under GAMEPAD_A; the tests expect it to make button 3 the Jump button.
	/// </summary>
	const string JumpOnButton3 = "Button,Positive,Positive,3,0,2";

	class Log : IMessageReceiver {
		public string last;
		public void OnMessage(string message, object data) { last = message; }
	}

	/// <summary>
	/// Holds the button for one frame to read JumpButton, then releases it for another frame so the
	/// next call starts from a released button.
	/// </summary>
	static bool JumpsWith(Rennomex game, Gamepad pad, int button) {
		pad.buttons[button] = true;
		Host.Frame();
		bool jump = game.JumpButton;
		pad.buttons[button] = false;
		Host.Frame();
		return jump;
	}

	[Fact]
	public void ASavedRemapIsAppliedAtBoot() {
		TestGame.Reset();
		SaveLoad.Save(GameData.GAMEPAD_A, JumpOnButton3);
		Gamepad pad = Host.ConnectPad();
		Rennomex game = TestGame.Boot();
		Assert.True(JumpsWith(game, pad, 3));
		// Button 0 no longer jumps once the saved remap replaces it.
		Assert.False(JumpsWith(game, pad, 0));
	}

	[Fact]
	public void APadPluggedInAfterBootGetsTheSavedRemaps() {
		TestGame.Reset();
		SaveLoad.Save(GameData.GAMEPAD_A, JumpOnButton3);
		Rennomex game = TestGame.Boot();
		Gamepad pad = Host.ConnectPad();
		// One frame lets the joystick manager see the new pad and apply the saved remaps to it.
		Host.Frame();
		Assert.Equal(1, JoystickManager.GetInstance().NumberOfJoystickControllers);
		Assert.True(JumpsWith(game, pad, 3));
	}

	[Fact]
	public void WaitingForInputBindsTheNextButtonAndRefusesAConflict() {
		TestGame.Reset();
		Gamepad pad = Host.ConnectPad();
		Rennomex game = TestGame.Boot();
		Log log = new Log();
		MessageSubscription.GetInstance().Subscribe(JoystickManager.OnReassigned, log);
		MessageSubscription.GetInstance().Subscribe(JoystickManager.OnAssignmentConflict, log);

		JoystickManager.GetInstance().ReassignButtonAndWaitForInput("Jump", true);
		pad.Press(5);
		Host.Frames(2);
		Assert.Equal(JoystickManager.OnReassigned, log.last);
		Assert.True(JumpsWith(game, pad, 5));

		JoystickManager.GetInstance().ReassignButtonAndWaitForInput("Jump", true);
		pad.Press(7);
		Host.Frames(2);
		// Button 7 is refused with a conflict, so Jump stays on button 5, and button 7 does not
		// jump.
		Assert.Equal(JoystickManager.OnAssignmentConflict, log.last);
		Assert.True(JumpsWith(game, pad, 5));
		Assert.False(JumpsWith(game, pad, 7));
	}

	/// <summary>
	/// Holds the finger down for one frame, lifts it, then runs half a second so the menu can
	/// respond before the next tap.
	/// </summary>
	static void Tap(int finger, Vector2 at) { Host.Finger(finger, at.x, at.y); Host.Frame(); Host.Lift(finger); Host.Run(0.5f); }

	// Runs the steps where the decimal separator is a comma, then puts the culture back.
	static void InGerman(System.Action steps) {
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try {
			// The finally block puts the old culture back even when an assert inside steps throws,
			// so later tests keep their culture.
			steps();
		} finally {
			System.Globalization.CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void OnAPhoneTheTouchControlsDriveTheTitleMenuUntilAPadIsPluggedIn() {
		TestGame.Reset();
		Host.platform = RuntimePlatform.Android;
		Rennomex game = TestGame.ToTitle(TestGame.Boot());
		Assert.True(game.TouchInput.gameObject.activeInHierarchy);
		Rect dpad = game.TouchInput.joysticks[0].screenArea;
		// A tap 5 points in from the d-pad area's yMin edge moves the selection down one row, to
		// OPTIONS.
		Tap(0, new Vector2(dpad.center.x, dpad.yMin + 5f));
		Assert.Equal(1, TestGame.Dialog<SelectionMenu>().CurrentSelection);
		Tap(1, game.TouchInput.buttons[0].screenArea.center);
		Host.Run(1f);
		Assert.Contains("CONTROLS", TestGame.Menu());

		// CONTROLS, TOUCH: the layout editor; a control dragged 10.5 points right is saved with a
		// decimal point, even where the decimal separator is a comma.
		Tap(0, new Vector2(dpad.center.x, dpad.yMin + 5f));
		Tap(1, game.TouchInput.buttons[0].screenArea.center);
		Host.Run(1f);
		Tap(1, game.TouchInput.buttons[0].screenArea.center);
		Host.Run(1f);
		InGerman(() => {
			Host.Finger(0, dpad.center.x, dpad.center.y);
			Host.Frame();
			Host.Finger(0, dpad.center.x + 10.5f, dpad.center.y);
			Host.Frame();
			Host.Lift(0);
			Host.Run(0.5f);
			Tap(0, new Vector2(660f, 240f));        // DONE
		});
		string saved;
		SaveLoad.Load(GameData.TOUCH_JOYSTICK, out saved);
		// The dragged x comes out as -499.5, written with a point even though the culture uses a
		// comma.
		Assert.Equal("-499.5,-168,1", saved);

		Host.ConnectPad();
		Host.Frame();
		// Plugging in a pad hides the touch controls and shows a dialog naming the gamepad.
		Assert.False(game.TouchInput.gameObject.activeInHierarchy);
		Assert.Contains("GAMEPAD DETECTED", TestGame.Labels(TestGame.Dialog<StaticDialog>()));
		Assert.Empty(TestGame.errors);

		// The next run, in the same culture, puts the control where it was dragged.
		TestGame.NewRun();
		Host.platform = RuntimePlatform.Android;
		// Boot runs in the comma culture, so the saved "-499.5" must be read back with a point for
		// x to come out as -499.5.
		InGerman(() => { game = TestGame.Boot(); });
		Assert.Equal(-499.5f, game.TouchInput.joysticks[0].transform.localPosition.x);
	}

	// On a phone the saved performance resolution (the display menu's first row, 50%)
	// halves the screen at boot.
	[Fact]
	public void OnAPhoneTheSavedPerformanceResolutionHalvesTheScreenAtBoot() {
		TestGame.Reset();
		Host.platform = RuntimePlatform.Android;
		SaveLoad.Save(GameData.RESOLUTION_KEY, (int)GameData.ResolutionType.PERFORMANCE);
		TestGame.Boot();
		Assert.Equal(new[] { 960, 540 }, new[] { Screen.width, Screen.height });
		Assert.Empty(TestGame.errors);
	}

	[Fact]
	public void InAWebPlayerAClickOnTheCornerTogglesFullScreen() {
		TestGame.Reset();
		Host.platform = RuntimePlatform.WindowsWebPlayer;
		TestGame.Boot();
		// A click two pixels in from the right edge at y 2 turns fullscreen on, and the same click
		// turns it off; each needs one frame to take effect.
		Host.Click(Screen.width - 2, 2);
		Host.Frame();
		Assert.True(Screen.fullScreen);
		Host.Click(Screen.width - 2, 2);
		Host.Frame();
		Assert.False(Screen.fullScreen);
		Assert.Empty(TestGame.errors);
	}
}
