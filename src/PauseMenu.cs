/*
 * Pause menu built on UIMenu. It wires whichever items are assigned to their handlers, in a fixed
 * order, and starts with index 1 selected. Music is ducked while the menu is enabled and restored
 * when it is disabled or resumed. Restart asks for confirmation, then resets time scale, music and
 * player scores, destroys the challenge manager and reloads the single-player scene.
 */
using UnityEngine;
using System.Collections.Generic;
using Ralritor;

public class PauseMenu : UIMenu
{
    public delegate void MenuClosedDelegate();

    [SerializeField]
    private UIMenuItem _homeItem;

    [SerializeField]
    private UIMenuItem _resumeItem;

    [SerializeField]
    private UIMenuItem _restartItem;

    [SerializeField]
    private UIMenuItem _settingsItem;

    [SerializeField]
    private string _restartEventName;

    [SerializeField]
    private float _musicDuck = 0.4f;

    /// <summary>
    /// Raised only from OnResumeSelected.
    /// </summary>
    public MenuClosedDelegate OnMenuClosed;

	// Use this for initialization
	void Start () 
    {
        List<UIMenuItem> menuItems = new List<UIMenuItem>();

        if (_homeItem != null)
        {
            _homeItem.OnUsed = OnHomeSelected;
            menuItems.Add(_homeItem);
        }

        if (_resumeItem != null)
        {
            _resumeItem.OnUsed = OnResumeSelected;
            menuItems.Add(_resumeItem);
        }

        if (_restartItem != null)
        {
            _restartItem.OnUsed = OnRestartSelected;
            menuItems.Add(_restartItem);
        }

        if (_settingsItem != null)
        {
            _settingsItem.OnUsed = OnSettingsSelected;
            menuItems.Add(_settingsItem);
        }

        // Index 1 is a position in the array built above, not a fixed item. With all four assigned
        // it is resume, but without a home item it is restart, and with fewer than two items
        // nothing is selected.
        _currentItemIndex = 1;
        Items = menuItems.ToArray();

        for (int i = 0; i < Items.Length; i++ )
        {
            if(i != _currentItemIndex)
            {
                Items[i].Deselect();
            }
            else
            {
                Items[i].Select();
            }
        }
	}

    void OnEnable()
    {
        reduceMusicVolume();

        SoundManager.Instance.Play("MenuForward");
    }

    void OnDisable()
    {
        resetMusicVolume();
    }

    private void OnHomeSelected(UIMenuItem item)
    {
        SoundManager.Instance.Play("MenuForward");
        GameplayManager.Instance.LeaveGame();
    }

    public void OnResumeSelected(UIMenuItem item)
    {
        SoundManager.Instance.Play("MenuForward");
        // Restores the volume here as well as in OnDisable, so music is back to full even if the
        // menu stays enabled.
        resetMusicVolume();
        GameplayManager.Instance.Resume();
        if (OnMenuClosed != null)
            OnMenuClosed();
    }

    private void OnSettingsSelected(UIMenuItem item)
    {
        SoundManager.Instance.Play("MenuForward");
        DialogManager.Instance.CreateDialog<InGameSettingsDialog>();
    }

    private void OnRestartSelected(UIMenuItem item)
    {
        var title = Localisation.LocalisedText("singleplayer_restartchallenge_title");
        var message = Localisation.LocalisedText("singleplayer_restartchallenge_message");
        var confirmButtonText = Localisation.LocalisedText("singleplayer_restartchallenge_confirm");
        var cancelButtonText = Localisation.LocalisedText("singleplayer_restartchallenge_cancel");
        
        // The cleanup runs only when confirmed; cancel does nothing. Time.timeScale carries across
        // scene loads, so it is set back to 1 before loading.
        GeneralDialog.ShowConfirmationDialog(title, message, () => {
            Time.timeScale = 1.0f;
            SoundManager.Instance.SetMusicDuck(1.0f);

            foreach(var p in PlayerManager.Instance.Players)
            {
                p.Score = 0;
            }

            Destroy(ManualSingleton<ChallengeManager>.Instance.gameObject);
            DialogManager.Instance.CloseAllDialogs();
            Application.LoadLevel("GameSinglePlayer");
        }, confirmButtonText, () => {}, cancelButtonText);
    }

    private void reduceMusicVolume()
    {
        SoundManager.Instance.SetMusicDuck(_musicDuck);
    }

    private void resetMusicVolume()
    {
        SoundManager.Instance.SetMusicDuck(1.0f);
    }
}
