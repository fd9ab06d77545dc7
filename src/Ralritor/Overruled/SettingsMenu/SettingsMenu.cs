/*
 * Drives an in-game settings screen. It builds the list of volume, graphics, language, credits and
 * apply items, moves the selection with vertical input and changes the focused item's value with
 * horizontal input. Volume sliders write straight to the SoundManager channel volumes so the
 * change is heard at once. A snapshot of volumes and language taken on opening lets Cancel roll
 * those previews back. Graphics choices stay on their items until Apply compares them with
 * Settings and saves whatever differs, then shows a confirmation dialog.
 */
namespace Ralritor.Overruled.SettingsMenu
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	public class SettingsMenu : UIMenu
	{
		[SerializeField] private BarMenuItem _musicVolumeItem;
		[SerializeField] private BarMenuItem _effectsVolumeItem;
		[SerializeField] private BarMenuItem _voiceOverVolumeItem;

		[SerializeField] private ResolutionMenuItem _resolutionItem;
		[SerializeField] private FullscreenMenuItem _fullScreenItem;
		[SerializeField] private AAMenuItem _aaItem;

		[SerializeField] private LanguageMenuItem _languageItem;

		[SerializeField] private UIMenuItem _applyItem;
		[SerializeField] private UIMenuItem _creditItem;

		private bool hasOptionInFocus = false;
		/// <summary>
		/// Set by any volume slider change and cleared after Apply; SaveSounds only writes volumes
		/// to Settings while this is true.
		/// </summary>
		private bool soundSettingHasChanged = false;
		private bool graphicSettingHasChanged = false;

		/// <summary>
		/// Volume snapshot from opening or from the last Apply; Cancel restores it, and the SFX
		/// slider's feedback sound compares against it.
		/// </summary>
		float savedVolumeMusic;
		float savedVolumeSFX;
		float savedVolumeVO;
		/// <summary>
		/// Language from opening or from the last Apply; Apply saves when Localisation's current
		/// language differs from it, and Cancel restores it.
		/// </summary>
		string savedLanguage;

		/// <summary>
		/// Last voice-over clip played for the VO slider, kept so a new one isn't started until it
		/// finishes and so Cancel can stop it.
		/// </summary>
		SoundEmitter _voSound;
		/// <summary>
		/// Cleared for 0.2 seconds by MenuCooldown; Update ignores all input while it is false.
		/// </summary>
		private bool allowInput = true;

		void Start()
		{
			// Captured before the items are set up, so it holds the language in effect when the
			// menu opens.
			savedLanguage = ManualSingleton<Localisation>.Instance.CurrentLanguage;
			setupMenuItems();
		}

		private void setupMenuItems()
		{
			List<UIMenuItem> items = new List<UIMenuItem>();

			// Music
			_musicVolumeItem.Progress = ManualSingleton<SoundManager>.Instance.ChannelVolumes[(int)SoundManager.Channel.Music];
			_musicVolumeItem.OnProgressChanged += OnMusicVolumeChanged;
			items.Add(_musicVolumeItem);

			// SFX
			_effectsVolumeItem.Progress = ManualSingleton<SoundManager>.Instance.ChannelVolumes[(int)SoundManager.Channel.FX];
			_effectsVolumeItem.OnProgressChanged += OnEffectsVolumeChanged;
			items.Add(_effectsVolumeItem);

			// Vo
			_voiceOverVolumeItem.Progress = ManualSingleton<SoundManager>.Instance.ChannelVolumes[(int)SoundManager.Channel.VO];
			_voiceOverVolumeItem.OnProgressChanged += OnVoiceOverVolumeChanged;
			items.Add(_voiceOverVolumeItem);

			// save setting incase they exit without applying
			SaveSounds();

			// Graphics
			_resolutionItem.CurrentResolution = ManualSingleton<Settings>.Instance.CurrentResolution;
			items.Add(_resolutionItem);

			_fullScreenItem.IsFullScreen = ManualSingleton<Settings>.Instance.IsFullScreen;
			items.Add(_fullScreenItem);

			_aaItem.AntiAliasing = ManualSingleton<Settings>.Instance.AntiAliasing;
			items.Add(_aaItem);

			// Language
			_languageItem.Initialise();
			items.Add(_languageItem);

			_creditItem.OnUsed = this.OnCreditsButton;
			items.Add(_creditItem);

			_applyItem.OnUsed = this.OnApplyButton;
			items.Add(_applyItem);

			// The array order is the navigation order: music, SFX, VO, resolution, fullscreen, AA,
			// language, credits, apply.
			Items = items.ToArray();

			// Only the item at _currentItemIndex starts selected and every other item is
			// deselected, so exactly one shows focus.
			for (int i = 0; i < Items.Length; i++)
			{
				if (i != _currentItemIndex)
				{
					Items[i].Deselect();
				}
				else
				{
					Items[i].Select();
				}
			}
		}

		void OnCreditsButton(UIMenuItem obj)
		{
			ManualSingleton<SoundManager>.Instance.Play("MenuForward");
			ManualSingleton<GameStateManager>.Instance.StateMachine.TriggerEvent("Credits");
		}

		void OnApplyButton(UIMenuItem obj)
		{
			// Compares the items against Settings; if any graphic value differs, all three values
			// are saved together.
			graphicSettingHasChanged = ResolutionChanged();
			if (graphicSettingHasChanged)
			{
				ManualSingleton<Settings>.Instance.SaveGraphicOptions(_resolutionItem.CurrentResolution, _fullScreenItem.IsFullScreen, _aaItem.AntiAliasing);
			}

			// Check Language change
			bool languageHasChanged = savedLanguage != ManualSingleton<Localisation>.Instance.CurrentLanguage;
			if (languageHasChanged)
			{
				savedLanguage = ManualSingleton<Localisation>.Instance.CurrentLanguage;
				ManualSingleton<Settings>.Instance.SetLanguage(savedLanguage);
			}

			// SaveSounds must run before the flags are cleared below, because it only writes
			// volumes to Settings while soundSettingHasChanged is true.
			if (soundSettingHasChanged)
			{
				SaveSounds();
			}

			// Save and open Dialog
			if (graphicSettingHasChanged || soundSettingHasChanged || languageHasChanged)
			{
				// One Save covers any mix of changes; with nothing changed, Apply neither saves
				// nor opens the dialog.
				ManualSingleton<Settings>.Instance.Save();
				ManualSingleton<DialogManager>.Instance.CreateDialog<SettingsSavedDialog>();

				graphicSettingHasChanged = false;
				soundSettingHasChanged = false;
				languageHasChanged = false;
			}
		}

		private bool ResolutionChanged()
		{
			Resolution prevResolution = ManualSingleton<Settings>.Instance.CurrentResolution;
			Resolution newResolution = _resolutionItem.CurrentResolution;

			// Width, height, refresh rate and fullscreen are compared field by field, so 1920x1080
			// at 60 against 1920x1080 at 144 counts as changed.
			bool linkedResolutionChanged = prevResolution.height != newResolution.height || prevResolution.refreshRate != newResolution.refreshRate || prevResolution.width != newResolution.width || ManualSingleton<Settings>.Instance.IsFullScreen != _fullScreenItem.IsFullScreen;
			bool antiAliasingChanged = ManualSingleton<Settings>.Instance.AntiAliasing != _aaItem.AntiAliasing;

			return (linkedResolutionChanged || antiAliasingChanged);
		}

		void OnVoiceOverVolumeChanged(BarMenuItem item)
		{
			// The level is heard immediately but is only persisted on Apply and is undone by
			// Cancel through the snapshot.
			ManualSingleton<SoundManager>.Instance.ChannelVolumes[(int)SoundManager.Channel.VO] = item.Progress;
			VOVolumeChangeSound();
			soundSettingHasChanged = true;
		}

		void OnEffectsVolumeChanged(BarMenuItem item)
		{
			ManualSingleton<SoundManager>.Instance.ChannelVolumes[(int)SoundManager.Channel.FX] = item.Progress;
			SFXVolumeChangeSound(item.Progress);
			soundSettingHasChanged = true;
		}

		void OnMusicVolumeChanged(BarMenuItem item)
		{
			ManualSingleton<SoundManager>.Instance.ChannelVolumes[(int)SoundManager.Channel.Music] = item.Progress;
			soundSettingHasChanged = true;
		}

		void Update()
		{
			if (allowInput && !ManualSingleton<DialogManager>.Instance.PauseWhileActiveDialog)
			{
				float v = ManualSingleton<InputManager>.Instance.GetAxis("Vertical");
				// A downward stick (below -0.5) moves to the next item and an upward stick to the
				// previous one; the ±0.5 dead zone ignores small deflections.
				if (v < -0.5f)
				{
					NextItem();
					StartCoroutine(MenuCooldown());
				}
				else if (v > 0.5f)
				{
					PreviousItem();
					StartCoroutine(MenuCooldown());
				}
				else
				{
					// Horizontal is only read when vertical is inside the dead zone, so diagonal
					// input navigates rather than changing a value.
					float h = ManualSingleton<InputManager>.Instance.GetAxis("Horizontal");
					if (h < -0.5f)
					{
						FocusedItemPrevious();
						StartCoroutine(MenuCooldown());
					}
					else if (h > 0.5f)
					{
						FocusedItemNext();
						StartCoroutine(MenuCooldown());
					}
					else if (ManualSingleton<InputManager>.Instance.GetButtonDown("OK"))
					{
						// ok allows you to use actions
						if (ActivateSelectedItem())
						{
							// The result of ActivateSelectedItem picks the feedback sound: forward
							// when the item acted, back otherwise.
							ManualSingleton<SoundManager>.Instance.Play("MenuForward");
						}
						else
						{
							ManualSingleton<SoundManager>.Instance.Play("MenuBack");
						}
					}
					else if (ManualSingleton<InputManager>.Instance.GetButtonDown("Cancel"))
					{
						// Cancel undoes only the live previews (volumes and language); the
						// graphics items never wrote to Settings, so nothing is reverted there.
						RevertSounds();
						ManualSingleton<Localisation>.Instance.CurrentLanguage = savedLanguage;

						if (_voSound != null)
						{
							_voSound.Stop();
						}

						ManualSingleton<GameStateManager>.Instance.StateMachine.TriggerEvent("Back");
					}
				}
			}

		}

		void SFXVolumeChangeSound(float newValue)
		{
			string clip = string.Empty;

			// Compares with the snapshot, not the previous slider value: with a saved 0.5, moving
			// from 0.8 down to 0.7 still plays MenuForward.
			if (newValue > savedVolumeSFX)
			{
				clip = "MenuForward";
			}
			else
			{
				clip = "MenuBack";

			}
			ManualSingleton<SoundManager>.Instance.Play(clip);
		}

		void VOVolumeChangeSound()
		{
			// A new VO line only starts when none exists or the last one has finished, so dragging
			// the slider doesn't stack speech.
			if (_voSound == null || _voSound.Finished)
			{
				_voSound = ManualSingleton<SoundManager>.Instance.PlaySpeech("SettingsVOChange");
			}
		}

		/// <summary>
		/// Copies the live channel volumes into the snapshot and, only when a volume changed, also
		/// writes them to Settings and saves. Called from setup, where the flag is still false, it
		/// only takes the snapshot.
		/// </summary>
		void SaveSounds()
		{
			savedVolumeMusic = ManualSingleton<SoundManager>.Instance.ChannelVolumes[(int)SoundManager.Channel.Music];
			savedVolumeSFX = ManualSingleton<SoundManager>.Instance.ChannelVolumes[(int)SoundManager.Channel.FX];
			savedVolumeVO = ManualSingleton<SoundManager>.Instance.ChannelVolumes[(int)SoundManager.Channel.VO];

			// Save only when setting has changed
			if (soundSettingHasChanged)
			{
				ManualSingleton<Settings>.Instance.SetVolumeSettings(savedVolumeMusic, savedVolumeSFX, savedVolumeVO);
				ManualSingleton<Settings>.Instance.Save();
			}

		}

		public void RevertSounds()
		{
			ManualSingleton<SoundManager>.Instance.ChannelVolumes[(int)SoundManager.Channel.Music] = savedVolumeMusic;
			ManualSingleton<SoundManager>.Instance.ChannelVolumes[(int)SoundManager.Channel.FX] = savedVolumeSFX;
			ManualSingleton<SoundManager>.Instance.ChannelVolumes[(int)SoundManager.Channel.VO] = savedVolumeVO;
		}

		private void FocusedItemNext()
		{
			// Items that aren't a SettingsMenuItem give null from the as-cast and ignore
			// horizontal input.
			SettingsMenuItem item = Items[_currentItemIndex] as SettingsMenuItem;
			if (item != null)
			{
				item.Next();
			}
		}

		private void FocusedItemPrevious()
		{
			SettingsMenuItem item = Items[_currentItemIndex] as SettingsMenuItem;
			if (item != null)
			{
				item.Previous();
			}
		}

		private void DialogClosed()
		{
			StartCoroutine(MenuCooldown());
		}

		/// <summary>
		/// Each navigation action starts one of these, and input returns 0.2 seconds later, so a
		/// held stick steps about five times a second.
		/// </summary>
		private IEnumerator MenuCooldown()
		{
			allowInput = false;
			yield return new WaitForSeconds(0.2f);
			allowInput = true;
		}
	}
}
