/*
 * Runs the single-player level select screen. It fills a jagged grid of panels from the current
 * campaign, spawns path lines into unlocked levels, and slides everything in from off screen while
 * input is blocked. When the slide ends, player 0 gets a menu card and a marker on panel (0, 0),
 * and the overridden move methods shift that marker with wraparound. Confirming an unlocked panel
 * hides the rest, flies it to the winning point and fires StartGame. Leaving through the dialog
 * slides everything back out and fires Back. _playerGridIndex holds the row in x and the column in
 * y, and every handler reads it to find the current panel.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Ralritor;

public class SPLevelSelectLogic : MenuItemSelectBase 
{
	#region Inspector Vars
	[SerializeField] private GameObject _titleBar;
	[SerializeField] private GameObject _bottomBar;
	[SerializeField] private GameObject _charSelectBackground;
	[SerializeField] private SPLevelPanelArray2D _levelPanels;
	[SerializeField] private Transform _winningPanelPoint;
	[SerializeField] private GameObject _inputDescription;
	[SerializeField] private Transform _levelPanelsContainer;
	[SerializeField] private InputIcon _confirmIcon;
	[SerializeField] private InputIcon _cancelIcon;
	#endregion
	/// <summary>
	/// The row index is stored in x and the column index in y, matching the [row, column] indexer;
	/// both are cast back to int before use.
	/// </summary>
	private Vector2 _playerGridIndex = Vector2.zero;
	
	List<LevelTransition> _levelTransitions = new List<LevelTransition>();

	/// <summary>
	/// These are the local y values that elements start from when sliding in and move to when
	/// sliding out; panels and transitions use the top value.
	/// </summary>
	private float offScreenTopYPosition = 20f;
	private float offScreenBottomYPosition = -30f;
	private float _screenEnterTime = .5f;
	private float _tweenDelayTime = .1f;
	/// <summary>
	/// This is the wait after the exit slides start and before Back fires. The background slide
	/// needs a 0.5 s delay plus 1 s, so 2 s covers it.
	/// </summary>
	private float screenExitTime = 2f;
	
    void Start()
    {
		// Input stays blocked until TweenLevelSelectOn has finished the slide-in and placed the
		// player marker.
		InputManager.Instance.BlockInput = true;
		
		// Panels must have their final local positions before the slide-in, because
		// TweenGameObjectToPosition takes each object's current local position as the tween
		// target.
		configurePanels();
		_confirmIcon.GetComponent<InputIcon>().StopAnimation();
		// Prompt icons show keyboard glyphs if any player uses the keyboard, otherwise controller
		// glyphs.
		_confirmIcon.GetComponent<InputIcon>().InputType = PlayerManager.Instance.AnyPlayersUsingInputType(Ralritor.InputType.Keyboard) ? 
			InputType.Keyboard : InputType.Controller;
		_cancelIcon.GetComponent<InputIcon>().StopAnimation();
		_cancelIcon.GetComponent<InputIcon>().InputType = PlayerManager.Instance.AnyPlayersUsingInputType(Ralritor.InputType.Keyboard) ? 
			InputType.Keyboard : InputType.Controller;
		
		StartCoroutine(TweenLevelSelectOn());
    }
	
	void configurePanels()
	{
		int levelIndex = 0;
        CampaignLevelDefinition[] levelDefs = ProfileManager.Instance.CurrentCampaign.Levels;
        List<string> unlockedHandles = ProfileManager.Instance.GetUnlockedLevelsInCampaign();
		
		_levelTransitions.Clear();
		foreach(var transition in ProfileManager.Instance.CurrentCampaign.LevelTransitions)
		{
			// A path line is drawn only when its destination level is unlocked, so a transition
			// into a locked level produces no line.
			if(unlockedHandles.Contains(transition.ToHandle))
			{
				// Create a level transition
				PrefabFactory.Instance.SpawnLocal("LevelTransition", Vector3.zero, Quaternion.identity,
					(GameObject go) => {
						// Flag Panels container as parent
						go.transform.parent = _levelPanelsContainer;
						// Zeroing the local position after parenting gives the line the
						// container's z, which SetPoints then uses for both endpoints.
						go.transform.localPosition = Vector3.zero;
						
						// Configure transition
						var lt = go.GetComponent<LevelTransition>();
						lt.SetPoints(
							new Vector3(transition.FromPosition.x, transition.FromPosition.y, go.transform.position.z),
							new Vector3(transition.ToPosition.x, transition.ToPosition.y, go.transform.position.z));
						// Transitions are kept in the list so the slide-in, slide-out and
						// selection code can move or hide them.
						_levelTransitions.Add(lt);
					}
				);
			}
		}
		
		
		// Level definitions are laid out row by row. With rows of 3, 3 and 4 panels and four
		// levels, levels 0–2 fill row 0 and level 3 goes to row 1, column 0; panels past the last
		// level are left as they are.
		for(int i = 0; i < _levelPanels.rows.Length; i++)
		{
			for(int j = 0; j < _levelPanels.rows[i].cols.Length; j++)
			{
				if(levelIndex < levelDefs.Length)
				{
					_levelPanels[i, j].gameObject.SetActive(true);
					_levelPanels[i, j].transform.eulerAngles = new Vector3(0, 0, levelDefs[levelIndex].Rotation);
					_levelPanels[i, j].transform.localPosition = levelDefs[levelIndex].Position;
					// Unlock state comes from whether the level's handle is in the campaign's
					// unlocked list.
					_levelPanels[i, j].ConfigurePanel(levelDefs[levelIndex], unlockedHandles.Contains(levelDefs[levelIndex].Handle));
					levelIndex++;
				}
			}
		}
	}
	
	IEnumerator TweenLevelSelectOn()
	{
        // Each element jumps to an off-screen y and slides back to the local position it had. All
        // the slides start together after the same short delay.
        TweenGameObjectToPosition(_titleBar.gameObject, false, _screenEnterTime, offScreenTopYPosition, LeanTweenType.linear, _tweenDelayTime);
        TweenGameObjectToPosition(_bottomBar.gameObject, false, _screenEnterTime, offScreenBottomYPosition, LeanTweenType.linear, _tweenDelayTime);
        for(int i = 0; i < _levelPanels.rows.Length; i++)
                {
                        for(int j = 0; j < _levelPanels.rows[i].cols.Length; j++)
                        {
                               GameObject levelPanel = _levelPanels.rows[i].cols[j].gameObject;
                               TweenGameObjectToPosition(levelPanel, false, _screenEnterTime, offScreenTopYPosition, LeanTweenType.linear, _tweenDelayTime);
                        }
                }
				
		foreach(var lt in _levelTransitions)
		{
			TweenGameObjectToPosition(lt.gameObject, false, _screenEnterTime, offScreenTopYPosition, LeanTweenType.linear, _tweenDelayTime);
		}
        
        // The marker and the release of input wait for the slide duration.
        yield return new WaitForSeconds(_screenEnterTime);
		
		configurePlayer();
		
		InputManager.Instance.BlockInput = false;
	}
	
	void configurePlayer()
	{
        // Only player 0 takes part on this screen; SPLevelSelectPanel.ConfigurePanel also uses
        // this player for the panel icons.
        Player player = PlayerManager.Instance.Players[0];
        
        // Player card
        PrefabFactory.Instance.Spawn("PlayerMenuItem", Vector3.zero, (GameObject go) =>
        {
            go.GetComponent<MenuInput>().Configure(player, false);
        });
        
        // The cursor always starts at row 0, column 0.
        _playerGridIndex = new Vector2(0, 0);
        _levelPanels[(int)_playerGridIndex.x, (int)_playerGridIndex.y].AddPlayerMarker();
	}
	
	/// <summary>
	/// With reverse false, the object snaps to startYPosition and tweens back to its current local
	/// position. With reverse true, it tweens from where it is to the same x and z with y set to
	/// startYPosition. For example, a panel at local y 2 with start 20 jumps to 20, then after the
	/// delay moves to 2 over timeToTween.
	/// </summary>
	private void TweenGameObjectToPosition(GameObject go, bool reverse, float timeToTween, float startYPosition, LeanTweenType tweenType = LeanTweenType.linear, float delay = 0)
    {
        Vector3 originalPosition = go.transform.localPosition;
        if (!reverse)
        {
            go.transform.SetY(startYPosition);
        }
        else
        {
            originalPosition.y = startYPosition;
        }

        LeanTween.moveLocal(go, originalPosition, timeToTween).setEase(tweenType).delay = delay;
    }
	
	// Event 
	public override void MoveVertical(Player player, bool up)
    {
		int gridX = (int)_playerGridIndex.x;
        int gridY = (int)_playerGridIndex.y;
 		// The old panel loses its marker before the index changes, so only one panel shows the
 		// highlight.
 		_levelPanels[gridX, gridY].RemovePlayerMarker();
        
        if(up)
        {
            // Up moves to the previous row, wrapping from row 0 to the last row.
            gridX--;
            if (gridX < 0)
                gridX = _levelPanels.rows.Length - 1;
            // Rows shorter than the current column are skipped, so the column is kept. The loop
            // ends because the starting row holds that column, so at worst it wraps back to it.
            // Example: with rows of 3, 3 and 1 columns and the cursor at (0, 2), moving up wraps
            // to row 2, skips it, and lands on (1, 2).
            while (gridY >= _levelPanels.rows[gridX].cols.Length)
            {
                gridX--;
                if (gridX < 0)
                    gridX = _levelPanels.rows.Length - 1;
            }
        }
        else
        {
            gridX++;
            if (gridX >= _levelPanels.rows.Length)
                gridX = 0;
            // Moving down skips short rows the same way: in that grid, from (1, 2) row 2 is
            // skipped and the cursor wraps to (0, 2).
            while (gridY >= _levelPanels.rows[gridX].cols.Length)
            {
                gridX++;
                if (gridX >= _levelPanels.rows.Length)
                    gridX = 0;
            }
        }
        
		_playerGridIndex = new Vector2(gridX, gridY);
		_levelPanels[gridX, gridY].AddPlayerMarker();
        
        SoundManager.Instance.Play("MenuTick");
    }
    
    public override void MoveHorizontal(Player player, bool right)
    {
		int gridX = (int)_playerGridIndex.x;
        int gridY = (int)_playerGridIndex.y;
 		_levelPanels[gridX, gridY].RemovePlayerMarker();
        
        if(right)
        {
            gridY++;
            // Columns wrap within the current row's own length. In a 3-column row, moving right
            // from column 2 goes to 0, and moving left from 0 goes to 2.
            if (gridY >= _levelPanels.rows[gridX].cols.Length)
                gridY = 0;
            
        }
        else
        {
            gridY--;
            if (gridY < 0)
                gridY = _levelPanels.rows[gridX].cols.Length - 1;
        }
        
		_playerGridIndex = new Vector2(gridX, gridY);
		_levelPanels[gridX, gridY].AddPlayerMarker();
        
        SoundManager.Instance.Play("MenuTick");
    }

    public override void PlayerReady()
    {
        int gridX = (int)_playerGridIndex.x;
        int gridY = (int)_playerGridIndex.y;
		
		// A locked panel only plays the refusal sound and leaves input and the cursor unchanged.
		if(_levelPanels[gridX, gridY].IsUnlocked)
		{
			// Disable input
			InputManager.Instance.BlockInput = true;
			
			// Stretch
			_levelPanels[gridX, gridY].LevelSelected();
			
			// Tween bottom bar off screen
			TweenGameObjectToPosition(_bottomBar.gameObject, true, .5f, offScreenBottomYPosition, LeanTweenType.linear, .1f);
			
			// Get the level scene name 
			string levelHandle = _levelPanels[gridX, gridY].LevelDef.Handle;
			
			// play sound for confirming level choice
			SoundManager.Instance.Play("MenuForward");

            // hide panels that were not selected
            for (int j = 0; j < _levelPanels.rows.Length; j++)
            {
                for (int i = 0; i < _levelPanels.rows[j].cols.Length; i++)
                {
                    // Here j is the row and i the column, so comparing against (j, i) matches the
                    // row-in-x layout of _playerGridIndex and leaves just the chosen panel
                    // visible.
                    if (i < _levelPanels.rows[j].cols.Length && _playerGridIndex != new Vector2(j, i))
                    {
                        _levelPanels[j, i].gameObject.SetActive(false);
                    }
                }
            }
			foreach(var lt in _levelTransitions)
			{
				lt.gameObject.SetActive(false);
			}
			
			SPLevelSelectPanel selectedPanel = _levelPanels[gridX, gridY];
			// Both values are set before tweenWinningPanel starts, so they are in place when
			// StartGame is triggered.
			PlayerManager.Instance.SelectedLevel = selectedPanel.LevelDef;
			ProfileManager.Instance.CurrentCampaignLevelHandle = selectedPanel.LevelDef.Handle;
			StartCoroutine(tweenWinningPanel(selectedPanel));
		}
		else
		{
			SoundManager.Instance.Play("MenuNo");
		}
	}
	
	IEnumerator tweenWinningPanel(SPLevelSelectPanel panel)
	{
        float tweenTime = 1;
        // Assigning transform.parent keeps the panel's world position, so the move to local zero
        // carries it from where it sat to the winning point.
        panel.transform.parent = _winningPanelPoint;
        LeanTween.moveLocal(panel.gameObject, Vector3.zero, tweenTime);
		
        // The scale tween runs over the same second as the move.
        LeanTween.scale(panel.gameObject, Vector3.one, tweenTime);
        SoundManager.Instance.Play("MenuSwoosh");
		yield return new WaitForSeconds(tweenTime);
		// One extra second holds the chosen panel on screen before input returns and the game
		// starts.
		yield return new WaitForSeconds(1f);
		// Re-enable input
		InputManager.Instance.BlockInput = false;
		
		// Tell the Game State Manager to start the game, it has all the data needed to handle this event
		GameStateManager.Instance.StateMachine.TriggerEvent("StartGame");
	}

    public override void DeselectMenuItem(Player player)
    {
        int gridX = (int)_playerGridIndex.x;
        int gridY = (int)_playerGridIndex.y;
		// Restores the highlight in place of the selected icon on the cursor's panel.
		_levelPanels[gridX, gridY].LevelDeselected();
        SoundManager.Instance.Play("MenuBack");
    }

    public override void RemovePlayer(MenuInput playerMI)
    {
		// leave the game
		leaveOfflineDialog();
	}
	
	private void leaveOfflineDialog()
	{
		string title = Localisation.LocalisedText("levelselect_leaveoffline_title");
		string message = Localisation.LocalisedText("levelselect_leaveoffline_message");
		// Only the confirm event is subscribed, so the exit slide starts only on confirmation.
		QuitGameDialog quit = QuitGameDialog.ShowDialog(title, message, QuitGameDialog.iconSprites.confirm, QuitGameDialog.exitOptions.both, true);
		quit.ConfirmInputEvent += BackToCharacterSelect;
	}
	
	void BackToCharacterSelect()
	{
		StartCoroutine(TweenLevelSelectOff());
	}
	
	IEnumerator TweenLevelSelectOff()
	{
		// Disable input
		InputManager.Instance.BlockInput = true;
		
        // Reverse tweens slide each element from its current spot to the off-screen y used on
        // entry, leaving x and z unchanged.
        TweenGameObjectToPosition(_titleBar.gameObject, true, .5f, offScreenTopYPosition, LeanTweenType.linear, .1f);
		TweenGameObjectToPosition(_bottomBar.gameObject, true, .5f, offScreenBottomYPosition, LeanTweenType.linear, .1f);
		for(int i = 0; i < _levelPanels.rows.Length; i++)
		{
			for(int j = 0; j < _levelPanels.rows[i].cols.Length; j++)
			{
				GameObject levelPanel = _levelPanels.rows[i].cols[j].gameObject;
                TweenGameObjectToPosition(levelPanel, true, .5f, offScreenTopYPosition, LeanTweenType.linear, .1f);
			}
		}
		foreach(var lt in _levelTransitions)
		{
			TweenGameObjectToPosition(lt.gameObject, true, _screenEnterTime, offScreenTopYPosition, LeanTweenType.linear, _tweenDelayTime);
		}
		// The character select background slides to local y 0 over 1 s after a 0.5 s delay, so it
		// ends 1.5 s in, before the 2 s wait is over.
		TweenGameObjectToPosition(_charSelectBackground.gameObject, true, 1, 0, LeanTweenType.linear, .5f);
		yield return new WaitForSeconds(screenExitTime);
		// Re-enable input
		InputManager.Instance.BlockInput = false;
		// Input is released just before Back, once every exit slide has had time to end.
		GameStateManager.Instance.StateMachine.TriggerEvent("Back");
	}
}
