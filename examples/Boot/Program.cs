// The start: does what the Unity player does with the boot scene, then runs the frame loop.
// Options: --frames N (stop after N frames), --dt SECONDS (frame time, default 1/60); other
// arguments (e.g. +connect_lobby <id>) are left for the game to read.
using System;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = int.MaxValue;
		float dt = 1f / 60f;
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i] == "--frames")
				frames = int.Parse(args[i + 1]);
			else if (args[i] == "--dt")
				dt = float.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
		}

		GameObject boot = BootScene.Build();
		boot.GetComponent<StateMachine>().OnStateChangedEvent += (machine, state) =>
		{
			Console.WriteLine("[State] " + state);
			if (state == "MainMenu" && Config.Exists())
				Console.WriteLine("[Loaded] " + Config.Instance + ", language " + Ralritor.Localisation.Instance.CurrentLanguage
					+ ", AudioBank loaded " + SoundManager.Instance.GetEventBankRefCount("AudioBank") + "x");
		};

		int frame = 0;
		while (frame < frames && !EngineHost.QuitRequested)
		{
			EngineHost.Step(dt);
			frame++;
		}
		Console.WriteLine(EngineHost.QuitRequested ? "[Quit] after " + frame + " frames" : "[Stopped] after " + frame + " frames");
		return 0;
	}
}
