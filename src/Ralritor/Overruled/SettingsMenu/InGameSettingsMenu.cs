/*
 * A volume settings menu whose three bar items are bound to the music, effects and voice-over
 * channels of SoundManager. Moving a bar writes that channel's volume at once and marks the
 * settings as changed. OK makes the current volumes the new baseline and persists them. Cancel
 * restores the baseline, and both OK and Cancel fire the state machine's Back event. Input is read
 * directly in Update, and each accepted move starts a cooldown that is counted in frames.
 */
using UnityEngine;
using System.Collections.Generic;

using Ralritor;


namespace Ralritor.Overruled.SettingsMenu
{
    public class InGameSettingsMenu : UIMenu
    {
        [SerializeField]
        BarMenuItem _musicVolumeItem;
        [SerializeField]
        BarMenuItem _effectsVolumeItem;
        [SerializeField]
        BarMenuItem _voiceOverVolumeItem;

        #region private variables
        private bool hasOptionInFocus = false;
        private bool allowInput = true;

        /// <summary>
        /// Set by any bar change and cleared only after SaveSounds persists the volumes;
        /// RevertSounds leaves it set.
        /// </summary>
        private bool soundSettingHasChanged = false;
        /// <summary>
        /// Baseline volumes captured by SaveSounds: RevertSounds writes them back, and
        /// SFXVolumeChangeSound compares against savedVolumeSFX.
        /// </summary>
        private float savedVolumeMusic;
        private float savedVolumeSFX;
        private float savedVolumeVO;


        /// <summary>
        /// The cooldown drops by a fixed amount each frame, not by elapsed time, so 0.2 / 0.025
        /// gives about 8 frames of ignored input after each move.
        /// </summary>
        private float menuCooldownTime = 0.2f;
        private float menuCooldownTimeDeduction = 0.025f;
        private float menuCooldown = 0.2f;
        private SoundEmitter _voSound;
        #endregion

        void Start()
        {
            setupMenuItems();
        }

        private void setupMenuItems()
        {
            List<UIMenuItem> items = new List<UIMenuItem>();

            // The bar starts at the channel's current volume, and its handler is attached
            // afterwards, so the handler does not run for this assignment.
            _musicVolumeItem.Progress = SoundManager.Instance.ChannelVolumes[(int)SoundManager.Channel.Music];
            _musicVolumeItem.OnProgressChanged += OnMusicVolumeChanged;
            items.Add(_musicVolumeItem);

            _effectsVolumeItem.Progress = SoundManager.Instance.ChannelVolumes[(int)SoundManager.Channel.FX];
            _effectsVolumeItem.OnProgressChanged += OnEffectsVolumeChanged;
            items.Add(_effectsVolumeItem);

            _voiceOverVolumeItem.Progress = SoundManager.Instance.ChannelVolumes[(int)SoundManager.Channel.VO];
            _voiceOverVolumeItem.OnProgressChanged += OnVoiceOverVolumeChanged;
            items.Add(_voiceOverVolumeItem);

            // Captures the opening volumes as the revert baseline; no change has been flagged yet,
            // so nothing is persisted here.
            SaveSounds();

            Items = items.ToArray();

            // Selects only the item at the base class's current index and deselects every other
            // item.
            for (int i = 0; i < Items.Length; i++)
            {
                if (i != _currentItemIndex)
                    Items[i].Deselect();
                else
                    Items[i].Select();
            }
        }

        private void OnVoiceOverVolumeChanged(BarMenuItem item)
        {
            SoundManager.Instance.ChannelVolumes[(int)SoundManager.Channel.VO] = item.Progress;
            VOVolumeChangeSound();

            soundSettingHasChanged = true;
        }

        private void OnEffectsVolumeChanged(BarMenuItem item)
        {
            SoundManager.Instance.ChannelVolumes[(int)SoundManager.Channel.FX] = item.Progress;
            SFXVolumeChangeSound(item.Progress);

            soundSettingHasChanged = true;
        }

        private void OnMusicVolumeChanged(BarMenuItem item)
        {
            SoundManager.Instance.SetMusicDuck(1.0f);
            SoundManager.Instance.ChannelVolumes[(int)SoundManager.Channel.Music] = item.Progress;

            soundSettingHasChanged = true;
        }

        private void SFXVolumeChangeSound(float newValue)
        {
            string clip = string.Empty;
            // The new value is compared with the baseline, not with the previous value: with a
            // baseline of 0.5, moving from 0.8 down to 0.7 still plays MenuForward.
            if (newValue > savedVolumeSFX)
            {
                clip = "MenuForward";
            }
            else
            {
                clip = "MenuBack";
            }

            SoundManager.Instance.Play(clip);
        }

        private void VOVolumeChangeSound()
        {
            // A new speech clip starts only when none is playing, so rapid changes do not stack
            // overlapping clips.
            if (_voSound == null || _voSound.Finished)
            {
                _voSound = SoundManager.Instance.PlaySpeech("SettingsVOChange");
            }
        }

        private void SaveSounds()
        {
            savedVolumeMusic = SoundManager.Instance.ChannelVolumes[(int)SoundManager.Channel.Music];
            savedVolumeSFX = SoundManager.Instance.ChannelVolumes[(int)SoundManager.Channel.FX];
            savedVolumeVO = SoundManager.Instance.ChannelVolumes[(int)SoundManager.Channel.VO];

            // The volumes are persisted only when a bar has moved since the last save, but the
            // baseline above is refreshed every time.
            if (soundSettingHasChanged)
            {
                Settings.Instance.SetVolumeSettings(savedVolumeMusic, savedVolumeSFX, savedVolumeVO);
                Settings.Instance.Save();
                soundSettingHasChanged = false;
            }
        }

        public void RevertSounds()
        {
            SoundManager.Instance.ChannelVolumes[(int)SoundManager.Channel.Music] = savedVolumeMusic;
            SoundManager.Instance.ChannelVolumes[(int)SoundManager.Channel.FX] = savedVolumeSFX;
            SoundManager.Instance.ChannelVolumes[(int)SoundManager.Channel.VO] = savedVolumeVO;
        }


        private void MenuCooldown()
        {
            allowInput = false;
        }

        void Update()
        {
            // Vertical input wins: a vertical move returns before the horizontal axis and the
            // buttons are read in that frame.
            if (allowInput)
            {
                float v = InputManager.Instance.GetAxis("Vertical");
                // Values below -0.5 move to the next item and values above 0.5 to the previous
                // one, so small stick tilts in between are ignored.
                if (v < -0.5f)
                {
                    NextItem();
                    MenuCooldown();
                    return;
                }
                else if (v > 0.5f)
                {
                    PreviousItem();
                    MenuCooldown();
                    return;
                }

                // Horizontal input steps the focused bar, and OK and Cancel are checked only when
                // the horizontal axis is within the dead zone.
                float h = InputManager.Instance.GetAxis("Horizontal");
                if (h < -0.5f)
                {
                    FocusedItemPrevious();
                    MenuCooldown();
                }
                else if (h > 0.5f)
                {
                    FocusedItemNext();
                    MenuCooldown();
                }
                else if (InputManager.Instance.GetButtonDown("OK"))
                {
                    SoundManager.Instance.Play("MenuForward");
                    SaveSounds();
                    // OK saves before triggering Back, so the new volumes become the baseline and
                    // are written to settings.
                    GameStateManager.Instance.StateMachine.TriggerEvent("Back");

                }
                else if (InputManager.Instance.GetButtonDown("Cancel"))
                {
                    // Cancel restores the baseline taken at setup or at the last OK, then leaves
                    // through the same Back event.
                    RevertSounds();
                    GameStateManager.Instance.StateMachine.TriggerEvent("Back");
                }
            }
            else
            {
                // The cooldown is counted per frame, so its real length in seconds depends on the
                // frame rate.
                menuCooldown -= menuCooldownTimeDeduction;
                if (menuCooldown <= 0.0f)
                {
                    allowInput = true;
                    menuCooldown = menuCooldownTime;
                }
            }
        }

        /// <summary>
        /// The focused item is cast to SettingsMenuItem and stepped forward; FocusedItemPrevious
        /// steps it backward in the same way.
        /// </summary>
        private void FocusedItemNext()
        {
            (Items[_currentItemIndex] as SettingsMenuItem).Next();
        }

        private void FocusedItemPrevious()
        {
            (Items[_currentItemIndex] as SettingsMenuItem).Previous();
        }
    }
}
