using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SoundTests : EngineTest
{
	private static void RegisterBank(string name, params SoundEvent[] events)
	{
		SoundEventBank bank = new SoundEventBank();
		bank.SoundEvents = new List<SoundEvent>(events);
		EngineHost.RegisterResource(name, bank);
	}

	private static AudioSource Playing(SoundEmitter emitter)
	{
		return emitter.gameObject.GetComponents<AudioSource>().Single(s => s.isPlaying);
	}

	[Fact]
	public void LoadedBankEventPlaysOnItsChannelAtEventChannelAndDuckVolume()
	{
		// Looping keeps the source playing, so Playing finds exactly one source.
		RegisterBank("TestBank", new SoundEvent { EventName = "Boom", Volume = 0.5f, AudioClip = new AudioClip(), Loop = true });
		SoundManager.Instance.LoadEventBank("TestBank");
		SoundManager.Instance.ChannelVolumes[(int)SoundManager.Channel.FX] = 0.5f;
		SoundManager.Instance.ChannelDucks[(int)SoundManager.Channel.FX] = 0.5f;

		SoundEmitter emitter = SoundManager.Instance.Play("Boom", SoundManager.Channel.FX);

		// 0.5 event × 0.5 channel × 0.5 duck = 0.125.
		Assert.Equal(0.125f, Playing(emitter).volume, 3);
		Assert.Same(SoundManager.Instance.transform, emitter.transform.parent);
		SoundManager.Instance.ChannelVolumes[(int)SoundManager.Channel.FX] = 1f;
		// The volume is worked out again each frame: 0.5 × 1 × 0.5 = 0.25.
		Frames(1);
		Assert.Equal(0.25f, Playing(emitter).volume, 3);
	}

	[Fact]
	public void WeightsChooseAmongSameNamedEvents()
	{
		RegisterBank("TestBank",
			new SoundEvent { EventName = "Hit", Weight = 3f, AudioClip = new AudioClip { name = "Often" }, Loop = true },
			new SoundEvent { EventName = "Hit", Weight = 1f, AudioClip = new AudioClip { name = "Rarely" }, Loop = true },
			new SoundEvent { EventName = "Hit", Weight = 0f, AudioClip = new AudioClip { name = "Never" }, Loop = true });
		SoundManager.Instance.LoadEventBank("TestBank");

		Dictionary<string, int> counts = new Dictionary<string, int> { { "Often", 0 }, { "Rarely", 0 }, { "Never", 0 } };
		// With weights 3:1, the expected counts are 300 and 100. The ranges allow for random
		// spread, and a zero weight is never chosen.
		for (int i = 0; i < 400; i++)
			counts[Playing(SoundManager.Instance.Play("Hit")).clip.name]++;

		Assert.Equal(0, counts["Never"]);
		Assert.InRange(counts["Often"], 240, 360);
		Assert.InRange(counts["Rarely"], 40, 160);
	}

	[Fact]
	public void BankIsCountedAndItsEventsStopPlayingOnceUnloaded()
	{
		// Banks are counted, so after two loads and one unload its events still play.
		SoundManager.Instance.LoadEventBank("AudioBank");
		SoundManager.Instance.LoadEventBank("AudioBank");
		SoundManager.Instance.UnloadEventBank("AudioBank");
		Assert.Equal(1, SoundManager.Instance.GetEventBankRefCount("AudioBank"));
		Assert.False(SoundManager.Instance.PlayMusic("MenuMusic").Finished);

		SoundManager.Instance.UnloadEventBank("AudioBank");
		// An event that cannot be found still gives an emitter, already finished, which is
		// destroyed by the next frame.
		SoundEmitter unknown = SoundManager.Instance.Play("MenuTick");

		Assert.Equal(0, SoundManager.Instance.GetEventBankRefCount("AudioBank"));
		Assert.NotNull(unknown);
		Assert.True(unknown.Finished);
		Frames(1);
		Assert.False(unknown);
	}

	[Fact]
	public void MusicReplacesMusic()
	{
		SoundManager.Instance.LoadEventBank("AudioBank");
		SoundEmitter menu = SoundManager.Instance.PlayMusic("MenuMusic");
		// With true, asking for the music already playing gives back its emitter.
		Assert.Same(menu, SoundManager.Instance.PlayMusic("MenuMusic", true));

		SoundEmitter level = SoundManager.Instance.PlayMusic("RooftopsMusic");
		// New music finishes the old one, and the duck scales the new one.
		SoundManager.Instance.SetMusicDuck(0.5f);

		Assert.True(menu.Finished);
		Assert.False(level.Finished);
		Assert.Equal(0.5f, Playing(level).volume, 3);
	}
}
