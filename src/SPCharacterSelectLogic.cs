/*
 * Runs a single-player character select screen laid out as shelves of character boxes. On start it
 * configures each shelf for the one player, spawns a menu cursor, highlights the first box and
 * tweens the shelves and heading into view with input blocked. Moves wrap around, unhighlighting
 * the old box before highlighting the new one. Confirming a playable box stores the character and
 * campaign, plays its jump-out animation, tweens the screen away and fires LevelSelect; removing
 * the player asks for confirmation, then clears players and fires Quit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ralritor;

public class SPCharacterSelectLogic : MenuItemSelectBase 
{
	[SerializeField] List<SPCharacterSelectShelf> _shelves;
	[SerializeField] Transform _shelvesParent;
	[SerializeField] Transform _levelSelectBG;
	[SerializeField] Transform _headingParent;

	[SerializeField] int _maxNumberOfBoxesPerShelf = 7;

	[SerializeField] float _transitionTime = 1f;

	int _currentShelfIndex;
	int _currentBoxIndex;

	private void Start()
	{
		ConfigureScene();
		StartCoroutine(TransitionTween(true));
	}

	/// <summary>
	/// Shelves move to or from local y -25 over the full time and the heading to or from y 20 over
	/// half, delayed by a tenth. Input stays blocked throughout and is released only when
	/// unblockInputOnCompletion is true.
	/// </summary>
	IEnumerator TransitionTween(bool isTransitionOn, bool unblockInputOnCompletion = true)
	{
		ManualSingleton<InputManager>.Instance.BlockInput = true;
		TweenGameObjectToPosition(_shelvesParent.gameObject, !isTransitionOn, _transitionTime, -25);
		TweenGameObjectToPosition(_headingParent.gameObject, !isTransitionOn, _transitionTime * 0.5f, 20f, LeanTweenType.linear, _transitionTime * 0.1f);

		yield return new WaitForSeconds(_transitionTime);
		if (unblockInputOnCompletion)
		{
			ManualSingleton<InputManager>.Instance.BlockInput = false;
		}
	}

	/// <summary>
	/// Unreversed, the object snaps to startYPosition and tweens back to its current local
	/// position; reversed, it tweens from where it is to startYPosition.
	/// </summary>
	void TweenGameObjectToPosition(GameObject go, bool reverse, float timeToTween, float startYPosition, LeanTweenType tweenType = LeanTweenType.linear, float delay = 0)
	{
		Vector3 finish = go.transform.localPosition;
		if (!reverse)
		{
			go.transform.SetY(startYPosition);	
		}
		else
		{
			finish.y = startYPosition;
		}

		LeanTween.moveLocal(go, finish, timeToTween).setEase(tweenType).setDelay(delay);
	}

	void ConfigureScene()
	{
		if (ManualSingleton<PlayerManager>.Instance.Players.Length == 1) 
		{
			//should only ever be 1
			Player player = ManualSingleton<PlayerManager>.Instance.Players[0];
			//Configure all the boxes
			for (int i = 0; i < _shelves.Count; i++) 
			{
				_shelves[i].ConfigureShelf(player);
			}
			//spawn a cursor
			ManualSingleton<PrefabFactory>.Instance.Spawn("PlayerMenuItem", Vector3.zero, (GameObject go) => { go.GetComponent<MenuInput>().Configure(player, false); });

			//always start in top left most corner with character highlighted
			_currentShelfIndex = 0;
			_currentBoxIndex = 0;
			_shelves[_currentShelfIndex].HighlightBox(_currentBoxIndex);
		}
		else 
		{
			Debug.LogWarning("not the correct number of players");
		}
    }

    public override void MoveHorizontal(Player player, bool right) 
	{
		_shelves[_currentShelfIndex].UnhighlightBox(_currentBoxIndex);
        if (right)
		{
			_currentBoxIndex++;
            // Wraps by _maxNumberOfBoxesPerShelf, not a shelf's panel count; with 7, moving right
            // from box 6 returns to box 0.
            if (_currentBoxIndex >= _maxNumberOfBoxesPerShelf)
            {
                _currentBoxIndex = 0;
            }
		}
		else 
		{
			_currentBoxIndex--;
            if (_currentBoxIndex < 0)
            {
                _currentBoxIndex = _maxNumberOfBoxesPerShelf - 1;
            }
		}
		_shelves[_currentShelfIndex].HighlightBox(_currentBoxIndex);
	}

	public override void MoveVertical(Player player, bool up)
	{
		
		_shelves[_currentShelfIndex].UnhighlightBox(_currentBoxIndex);
        // Up lowers the shelf index; the box index is kept across shelves.
        if (up)
		{
			_currentShelfIndex--;
            if (_currentShelfIndex < 0)
            {
                _currentShelfIndex = _shelves.Count - 1;
            }
		}
		else 
		{
			_currentShelfIndex++;
            if (_currentShelfIndex >= _shelves.Count)
            {
                _currentShelfIndex = 0;
            }
		}


		_shelves[_currentShelfIndex].HighlightBox(_currentBoxIndex);


	}

    public override void PlayerReady() 
	{
        if (_shelves[_currentShelfIndex].IsPlayable(_currentBoxIndex))
        {
            // Released only at the end of MoveToLevelSelect, so no moves or confirms arrive during
            // the animation.
            ManualSingleton<InputManager>.Instance.BlockInput = true;
            CharacterDefinition charDef = _shelves[_currentShelfIndex].BoxCharacterDefinition(_currentBoxIndex);

            ManualSingleton<ProfileManager>.Instance.SetCharacterCampaign(charDef.Handle);
            ManualSingleton<PlayerManager>.Instance.Players[0].CharacterDefinition = charDef;

            ManualSingleton<SoundManager>.Instance.Play("MenuForward"); 

            StartCoroutine(MoveToLevelSelect(_shelves[_currentShelfIndex].GetPanel(_currentBoxIndex)));
        }
        else 
		{
			ManualSingleton<SoundManager>.Instance.Play("MenuNo");
		}
    }

    IEnumerator MoveToLevelSelect(SPCharacterSelectPanel panel)
    {
		panel.Select();
		yield return StartCoroutine(panel.CharacterJumpOutOfBoxAnim());
        yield return StartCoroutine(TransitionTween(false, false));
        // The background tweens to local y 0 over one second after a 0.5 s delay; this coroutine
        // does not wait for it.
        TweenGameObjectToPosition(_levelSelectBG.gameObject, true, 1f, 0, LeanTweenType.linear, 0.5f);
        ManualSingleton<InputManager>.Instance.BlockInput = false;
        ManualSingleton<GameStateManager>.Instance.StateMachine.TriggerEvent("LevelSelect");
    }

	IEnumerator BackToMainMenu() 
	{
		yield return StartCoroutine(TransitionTween(false, false));
        ManualSingleton<InputManager>.Instance.BlockInput = false;
        ManualSingleton<GameStateManager>.Instance.StateMachine.TriggerEvent("Quit");
	}

    public override void RemovePlayer(MenuInput playerMI)
    {
		string header = Localisation.LocalisedText("characterselect_exitpopup_title");
		string warning = Localisation.LocalisedText("characterselect_exitpopup_text");

		QuitGameDialog dlg = QuitGameDialog.ShowDialog(header, warning, QuitGameDialog.iconSprites.confirm, QuitGameDialog.exitOptions.both, true);
		// Returning to the main menu happens only when the dialog raises its confirm event.
		dlg.ConfirmInputEvent += ConfirmBackToMainMenuEvent;
	}

    private void ConfirmBackToMainMenuEvent()
    {
		ManualSingleton<PlayerManager>.Instance.clearPlayers();
        StartCoroutine(BackToMainMenu());
    }
}
