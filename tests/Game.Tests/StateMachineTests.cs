using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StateMachineTests : EngineTest
{
	private class RecordingScript : Script
	{
		public List<string> Calls = new List<string>();
		public override void OnEnter() { Calls.Add("Enter"); }
		public override void OnExit() { Calls.Add("Exit"); }
	}

	private static StateMachine Machine(out State first, out State second)
	{
		// The first state added is the one the machine starts in.
		StateMachine machine = new GameObject("Machine").AddComponent<StateMachine>();
		first = machine.AddState();
		second = machine.AddState();
		return machine;
	}

	private static void Link(StateMachine machine, State from, string eventName, State to)
	{
		StateEvent stateEvent = new StateEvent { Name = eventName };
		from.AddEvent(stateEvent);
		machine.AddTransition(stateEvent, from, to);
	}

	private static T Attach<T>(StateMachine machine, State state) where T : Script
	{
		T script = machine.gameObject.AddComponent<T>();
		// A state finds its script by this Guid.
		script.Guid = System.Guid.NewGuid().ToString();
		state.ScriptGuid = script.Guid;
		return script;
	}

	[Fact]
	public void EventMovesToItsTargetOnTheNextUpdate()
	{
		StateMachine machine = Machine(out State first, out State second);
		Link(machine, first, "Go", second);
		RecordingScript firstScript = Attach<RecordingScript>(machine, first);
		RecordingScript secondScript = Attach<RecordingScript>(machine, second);
		List<string> changes = new List<string>();
		machine.OnStateChangedEvent += (m, name) => changes.Add(name);

		// The first frame enters the start state.
		Frames(1);
		Assert.Same(first, machine.CurrentState);
		// Triggering only queues the change for the next update, and an unknown event is ignored.
		machine.TriggerEvent("Go");
		machine.TriggerEvent("Unknown");
		Assert.Same(first, machine.CurrentState);

		Frames(1);
		Assert.Same(second, machine.CurrentState);
		Assert.Equal(new[] { "Enter", "Exit" }, firstScript.Calls);
		Assert.Equal(new[] { "Enter" }, secondScript.Calls);
		// Both entering the first state and moving to the second raise the change event.
		Assert.Equal(new[] { first.Name, second.Name }, changes);
	}

	[Fact]
	public void WaitScriptRaisesItsEventAfterItsTime()
	{
		StateMachine machine = Machine(out State first, out State second);
		Link(machine, first, "Done", second);
		WaitScript wait = Attach<WaitScript>(machine, first);
		wait.SecondsToWait = 1f;
		wait.FinishedEvent = "Done";

		Seconds(0.5f);
		Assert.Same(first, machine.CurrentState);
		Seconds(0.6f);
		Assert.Same(second, machine.CurrentState);
	}

	[Fact]
	public void LoadSceneStateScriptLoadsItsSceneAndRaisesItsEvent()
	{
		StateMachine machine = Machine(out State first, out State second);
		// Kept alive so the machine survives the scene it loads.
		Object.DontDestroyOnLoad(machine.gameObject);
		Link(machine, first, "Loaded", second);
		LoadSceneStateScript loader = Attach<LoadSceneStateScript>(machine, first);
		loader.SceneName = "MainMenu";
		loader.FinishedEvent = "Loaded";
		bool built = false;
		EngineHost.RegisterScene("MainMenu", () => built = true);

		// One frame loads the scene and the next raises the event.
		Frames(2);
		Assert.True(built);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.Same(second, machine.CurrentState);
	}

	[Fact]
	public void AppLoadStateScriptRaisesItsEventOnceLoaded()
	{
		StateMachine machine = Machine(out State first, out State second);
		Link(machine, first, "Loaded", second);
		Attach<AppLoadStateScript>(machine, first).FinishedEvent = "Loaded";

		// Enough frames for the app load to finish. The bank is loaded once.
		Frames(40);
		Assert.Equal(1, SoundManager.Instance.GetEventBankRefCount("AudioBank"));
		Assert.Same(second, machine.CurrentState);
	}

	[Fact]
	public void DebugPanelListsTheEventsAndAPressTriggersOne()
	{
		GameStateManager manager = new GameObject("Boot").AddComponent<GameStateManager>();
		// GameStateManager comes with its own StateMachine.
		StateMachine machine = manager.GetComponent<StateMachine>();
		State first = machine.AddState();
		State second = machine.AddState();
		Link(machine, first, "Go", second);
		Link(machine, first, "Stay", first);

		Frames(1);
		// The panel lists the current state's name, then its events.
		Assert.Equal(new[] { first.Name, "Go", "Stay" }, EngineHost.GuiLabels);
		EngineHost.PressGuiButton("Go");
		Frames(2);
		Assert.Same(second, GameStateManager.Instance.StateMachine.CurrentState);
	}
}
