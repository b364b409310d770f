/*
 * Checks the engine's rules by logging every call as a string and comparing the whole sequence, so
 * the order and the number of calls both count, not only that a call happened. The nested Log
 * turns each message into one entry, and Recording states write their lifecycle calls into that
 * same Log. Test parallelization is off for the assembly, so tests that share the static host and
 * the singletons run one at a time.
 */
using System.Collections.Generic;
using System.IO;
using Engine.Messaging;
using Engine.StateMachine;
using Engine.Utility;
using UnityEngine;
using Xunit;

// The rules src/Engine gives every job: the state stack, the message hub, timers, the text parser,
// saves and the singleton.
public class EngineTests {
	/// <summary>
	/// A message whose data is a List&lt;string&gt; is logged as message, colon, then the items
	/// joined by commas: message X with data ["Jump", "Start"] gives "X:Jump,Start"; any other data
	/// is dropped and only the message name is kept.
	/// </summary>
	class Log : IMessageReceiver {
		public readonly List<string> lines = new List<string>();
		public void OnMessage(string message, object data) { lines.Add(data is List<string> ? message + ":" + string.Join(",", (List<string>)data) : message); }
	}
	/// <summary>
	/// Each override adds "name.call" to the log, so one Log shows the order in which the machine
	/// called its states.
	/// </summary>
	class Recording : State {
		readonly string _name; readonly Log _log;
		public Recording(string name, Log log) : base(log) { _name = name; _log = log; }
		public override void Enter() { _log.lines.Add(_name + ".Enter"); }
		public override void Exit() { _log.lines.Add(_name + ".Exit"); }
		public override void Return() { _log.lines.Add(_name + ".Return"); }
		public override void OnMessage(string message, object data) { _log.lines.Add(_name + "." + message); }
	}

	/// <summary>
	/// xUnit builds a new instance for every test, so each test starts right after
	/// Host.Reset(null).
	/// </summary>
	public EngineTests() { Host.Reset(null); }

	[Fact]
	public void StateStackEntersOnProcessReturnsOnPopAndMessagesTheTop() {
		Log log = new Log();
		StateMachine machine = new StateMachine();
		machine.Push(new Recording("A", log));
		machine.Process();
		machine.Push(new Recording("B", log));
		machine.Process();
		machine.DistributeMessageToTopState("Hi");
		machine.Pop();
		machine.DistributeMessageToTopState("Again");
		// A push is entered only at the next Process, Pop exits the top and calls Return on the
		// state below, and messages reach only the top state.
		Assert.Equal(new[] { "A.Enter", "B.Enter", "B.Hi", "B.Exit", "A.Return", "A.Again" }, log.lines);
	}

	[Fact]
	public void PopWithAPendingPushSkipsReturn() {
		Log log = new Log();
		StateMachine machine = new StateMachine();
		machine.Push(new Recording("A", log));
		machine.Process();
		machine.Push(new Recording("B", log));
		machine.Push(new Recording("C", log));
		machine.Process();
		// B was covered by C before any Process, so it is never entered, and A gets neither Exit
		// nor Return.
		Assert.Equal(new[] { "A.Enter", "C.Enter" }, log.lines);
		// A push popped before the next Process is neither entered nor exited, and C runs on.
		machine.Push(new Recording("D", log));
		machine.Pop();
		machine.Process();
		Assert.Equal(new[] { "A.Enter", "C.Enter" }, log.lines);
	}

	// The shadow warning's wait for Jump or Start hears only the button that went down.
	[Fact]
	public void AButtonPressStateReportsOnlyTheButtonThatWentDown() {
		TestGame.Reset();
		TestGame.Boot();
		Log log = new Log();
		// The state is given both Jump and Start, and Space presses Jump, so the log should hold
		// one entry whose list names only Jump.
		StandAloneState.RunStandAloneState(new NotifyButtonPressState(log, new List<string> { "Jump", "Start" }), NotifyButtonPressState.OnButtonPressed);
		TestGame.Press(KeyCode.Space);
		Assert.Equal(new[] { NotifyButtonPressState.OnButtonPressed + ":Jump" }, log.lines);
	}

	[Fact]
	public void HubDispatchesToEachSubscriberOnceUntilUnsubscribed() {
		Log log = new Log();
		MessageSubscription hub = MessageSubscription.GetInstance();
		hub.Subscribe("Ping", log);
		// A second Subscribe of the same receiver to the same message must not make it hear the
		// message twice.
		hub.Subscribe("Ping", log);
		hub.Dispatch("Ping");
		hub.Unsubscribe("Ping", log);
		hub.Dispatch("Ping");
		Assert.Equal(new[] { "Ping" }, log.lines);
	}

	[Fact]
	public void TimersFireWhenDueAndNotWhilePausedOrCancelled() {
		Log log = new Log();
		TimerManager timers = TimerManager.GetInstance();
		TimerManager.Timer fires = timers.StartTimer(0.5f, log, "Fired");
		TimerManager.Timer paused = timers.StartTimer(0.5f, log, "Paused");
		timers.StartTimer(0.5f, log, "Cancelled");
		timers.StartTimer(0.5f, log, "ByMessage");
		paused.Pause();
		// Both timers named Cancelled go: the 0.1 s one by CancelTimer and the 0.5 s one by
		// CancelTimersWithMessage below.
		timers.CancelTimer(timers.StartTimer(0.1f, log, "Cancelled"));
		timers.CancelTimersWithMessage("ByMessage");
		timers.CancelTimersWithMessage("Cancelled");
		Host.Run(0.4f);
		Assert.Empty(log.lines);
		// At 0.6 s only Fired is due; Paused was paused before any time passed, so all of its 0.5
		// s is still left.
		Host.Run(0.2f);
		Assert.Equal(new[] { "Fired" }, log.lines);
		Assert.False(fires.IsRunning);
		paused.Resume();
		// After Resume, the 0.6 s run covers Paused's remaining 0.5 s, so it fires once.
		Host.Run(0.6f);
		Assert.Equal(new[] { "Fired", "Paused" }, log.lines);
	}

	[Fact]
	public void TextParserSkipsCommentLinesAndReadsWordsAndLines() {
		// The comment line and the leading spaces are skipped, ParseLine returns the rest of the
		// line without its leading space or the \r, and "12" counts as a number.
		TextParser parser = new TextParser("// a comment\n  chat hello world\r\n12 next\n");
		Assert.Equal("chat", parser.ParseWord());
		Assert.Equal("hello world", parser.ParseLine());
		Assert.True(parser.PeekIsNumber());
		Assert.Equal("12", parser.ParseWord());
		Assert.True(parser.PeekIsWord());
		Assert.Equal("next", parser.ParseLine());
		Assert.True(parser.EOF);
		// Text with no trailing newline still ends in EOF after its last word.
		parser = new TextParser("one two");
		Assert.Equal("one", parser.ParseWord());
		Assert.Equal("two", parser.ParseWord());
		Assert.True(parser.EOF);
	}

	[Fact]
	public void SavesSurviveARestartOfThePrefs() {
		string file = Path.GetTempFileName();
		// Resetting the host twice with the same file stands for a restart; the values must come
		// back from that file.
		Host.Reset(file);
		SaveLoad.Save("flag", true);
		SaveLoad.Save("lives", 3);
		SaveLoad.Save("name", "Josh");
		Host.Reset(file);
		bool flag; int lives; string name; float missing;
		SaveLoad.Load("flag", out flag);
		SaveLoad.Load("lives", out lives);
		SaveLoad.Load("name", out name);
		SaveLoad.Load("missing", out missing);
		Assert.True(flag);
		Assert.Equal(3, lives);
		Assert.Equal("Josh", name);
		// A key that was never saved loads as the type's default, here 0, and HasData reports it
		// missing.
		Assert.Equal(0f, missing);
		Assert.False(SaveLoad.HasData("missing"));
		File.Delete(file);
	}

	[Fact]
	public void ASecondSingletonCopyRemovesItself() {
		TimerManager first = TimerManager.GetInstance();
		GameObject copy = new GameObject("copy");
		copy.AddComponent<TimerManager>();
		// No frame runs between AddComponent and this check, so the copy must be gone at once, not
		// by a destroy scheduled for a later frame.
		Assert.True(copy == null);
		Assert.Same(first, TimerManager.GetInstance());
	}
}
