/*
 * Runs the title menu. Start plays the menu music, clears players, sets the network state to
 * offline and wires four menu items to their handlers. It then animates the characters, updates
 * panel, items and logo onto the screen. Update reads the vertical axis and the OK and Cancel
 * buttons only while allowInput is true. Each tween sequence, dialog and cooldown clears
 * allowInput, and a timed coroutine or dialog callback restores it. Choosing an option tweens
 * everything off, slides the next page background in, waits screenExitTime and then fires the
 * option name as an event on the game state machine. Exit and Cancel both open a quit dialog, and
 * confirming it quits the application.
 */
using UnityEngine;
using System.Collections;

public class MainMenu : UIMenu 
{
	#region Variables

	[SerializeField]
	private UIMenuItem _multiplayerItem = null;

	[SerializeField]
	private UIMenuItem _singlePlayerItem = null;

	[SerializeField]
	private UIMenuItem _settingsItem = null;

	[SerializeField]
	private UIMenuItem _exitItem = null;
	
	[SerializeField]
	private GameObject _gameLogo = null;
	
	[SerializeField]
	private GameObject _characterImageWereWanda = null;
	
	[SerializeField]
	private GameObject _characterImageIndie = null;
	
	[SerializeField]
	private GameObject _characterImageBunny = null;
	
	[SerializeField]
	private GameObject _characterImageSasol = null;
	
	[SerializeField]
	private GameObject _characterImageAntiHero = null;
	
	[SerializeField]
	private GameObject _characterImageNea = null;
	
	[SerializeField]
	private GameObject _characterImageFP = null;
	
	[SerializeField]
	private GameObject _updatesPanel = null;
	
	[SerializeField]
	private GameObject _charSelectBG = null;

	[SerializeField]
	private GameObject _settingsBG = null;

	/// <summary>
	/// Matches the longest entry tween: the logo starts after a 1.0 delay and runs 2.0, ending at
	/// 3.0 seconds.
	/// </summary>
	private float screenEnterTime = 3.0f; //3 seconds
	/// <summary>
	/// Matches the longest exit tween: the next page background starts after a 1.5 delay and runs
	/// 1.0, ending at 2.5 seconds.
	/// </summary>
	private float screenExitTime = 2.5f;
	/// <summary>
	/// These are local y values. Objects are moved vertically only, keeping their x and z.
	/// </summary>
	private float offScreenTopYPosition = 20.0f;
	private float offScreenBottomYPosition = -30.0f;

	private bool allowInput = true;

	#endregion
	
	private void Start() 
	{
		SoundManager.Instance.PlayMusic("MenuMusic", true);
		PlayerManager.Instance.clearPlayers();
		NetworkManager.Instance.CurrentNetworkState = NetworkManager.NetworkState.OFFLINE;
		setupMenuItems();
	}
	
	IEnumerator TweenMainMenuOn()
	{
		allowInput = false;
		SetupCharacterAnimations();

		// Each character is snapped to offScreenBottomYPosition and slides back to its scene
		// position over one second.
		TweenGameObjectToPosition(_characterImageWereWanda, false, 1.0f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition(_characterImageIndie, false, 1.0f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition(_characterImageBunny, false, 1.0f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition(_characterImageSasol, false, 1.0f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition(_characterImageAntiHero, false, 1.0f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition(_characterImageNea, false, 1.0f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition(_characterImageFP, false, 1.0f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition(_updatesPanel.gameObject, false, 1.0f, offScreenBottomYPosition, LeanTweenType.linear, 0f);

		// Items enter bottom-up, staggered by 0.2s. With four items, index 3 starts at 0.2s and
		// index 0 at 0.8s.
		for (int i = Items.Length - 1; i >= 0; i--) 
		{
			TweenGameObjectToPosition(Items[i].gameObject, false, 1.0f, offScreenTopYPosition, LeanTweenType.linear, (Items.Length - i) * 0.2f);
		}

		TweenGameObjectToPosition(_gameLogo.gameObject, false, 2.0f, offScreenTopYPosition, LeanTweenType.easeOutBounce, 1.0f);

		yield return new WaitForSeconds(screenEnterTime);

		StartCoroutine (MakeGameLogoPulse());

		allowInput = true;
	}
	
	//reverse is true to animate the object off screen
	private void TweenGameObjectToPosition(GameObject go, bool reverse, float timeToTween, float startYPosition, LeanTweenType tweenType = LeanTweenType.linear, float delay = 0)
	{
		// Non-reverse snaps the object to startYPosition and tweens it back to where it was.
		// Reverse tweens it from where it is to startYPosition. The delay is set on the returned
		// tween descriptor.
		Vector3 vecTarget = go.transform.localPosition;
		if(!reverse)
		{
			go.transform.SetY(startYPosition);
		}
		else
		{
			vecTarget.y = startYPosition;
		}
		
		LeanTween.moveLocal(go, vecTarget, timeToTween).setEase(tweenType).delay = delay;
	}
	
	private IEnumerator TweenMainMenuOff(GameObject nextPageBG)
	{
		allowInput = false;

		TweenGameObjectToPosition(_characterImageWereWanda, true, 0.5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition(_characterImageIndie, true, 0.5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition(_characterImageBunny, true, 0.5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition(_characterImageSasol, true, 0.5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition(_characterImageAntiHero, true, 0.5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition(_characterImageNea, true, 0.5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition(_characterImageFP, true, 0.5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition(_updatesPanel.gameObject, true, 0.5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		
		for (int i = 0; i < Items.Length; i++) 
		{
			// Items leave top-down, staggered by 0.4s: index 0 starts at 0.4s and index 3 at 1.6s.
			TweenGameObjectToPosition(Items[i].gameObject, true, 0.5f, offScreenTopYPosition, LeanTweenType.linear, (i + 1) * 0.4f);
		}
		
		TweenGameObjectToPosition(_gameLogo.gameObject, true, 1.0f, offScreenTopYPosition, LeanTweenType.easeOutBounce, 0.25f);
		
		// The next page background is tweened to local y 0, arriving at 2.5 seconds.
		TweenGameObjectToPosition(nextPageBG.gameObject, true, 1.0f, 0f, LeanTweenType.linear, 1.5f);
		
		yield return new WaitForSeconds(screenExitTime);

		allowInput = true;
	}
	
	private void SetupCharacterAnimations()
	{
		
		// Each character image needs a CharacterAvatar component. Its animator gets a Win or Lose
		// trigger before sliding on.
		Animator antiHeroAnim = _characterImageAntiHero.GetComponent<CharacterAvatar>().Animator;
		antiHeroAnim.SetTrigger("Win");
		
		Animator neaAnim = _characterImageNea.GetComponent<CharacterAvatar>().Animator;
		neaAnim.SetTrigger("Lose");
		
		Animator indieAnim = _characterImageIndie.GetComponent<CharacterAvatar>().Animator;
		indieAnim.SetTrigger("Win");
		
		Animator sasolAnim = _characterImageSasol.GetComponent<CharacterAvatar>().Animator;
		sasolAnim.SetTrigger("Win");
		
		Animator bunnyAnim = _characterImageBunny.GetComponent<CharacterAvatar>().Animator;
		bunnyAnim.SetTrigger("Lose");
		
		Animator wwAnim = _characterImageWereWanda.GetComponent<CharacterAvatar>().Animator;
		wwAnim.SetTrigger("Win");
		
		Animator fpAnim = _characterImageFP.GetComponent<CharacterAvatar>().Animator;
		fpAnim.SetTrigger("Win");
	}
	
	private IEnumerator MakeGameLogoPulse()
	{
		// The target is 0.1 larger than the current scale in x and y. The ping-pong loop then
		// swings the logo between its current scale and that target every 0.5s.
		Vector3 logoTargetSize = new Vector3();
		logoTargetSize.x = _gameLogo.transform.localScale.x + 0.1f;
		logoTargetSize.y = _gameLogo.transform.localScale.y + 0.1f;

		LTDescr logoTween = LeanTween.scale(_gameLogo.gameObject, logoTargetSize, 0.5f);
		logoTween.setLoopPingPong();
		
		// The coroutine ends as soon as the looping tween is started, and the loop keeps running
		// on its own.
		yield return new WaitForSeconds(0);
	}
	
	private void setupMenuItems()
	{
		_multiplayerItem.OnUsed  = OnMultiplayerSelected;
		_singlePlayerItem.OnUsed = OnSinglePlayerSelected;
		_settingsItem.OnUsed     = OnSettingsSelected;
		_exitItem.OnUsed         = OnExitSelected;
		
		// This fixed order defines both navigation order and tween order. _currentItemIndex
		// decides which item starts selected.
		Items    = new UIMenuItem[4];
		Items[0] = _multiplayerItem;
		Items[1] = _singlePlayerItem;
		Items[2] = _settingsItem;
		Items[3] = _exitItem;

		for (int i = 0; i < Items.Length; i++) 
		{
			if (i != _currentItemIndex)
			{
				Items[i].Deselect (); 
			}
			else
			{
				Items[i].Select();
			}
		}

		StartCoroutine(TweenMainMenuOn());
	}
	
	private void OnMultiplayerSelected(UIMenuItem item)
	{
		StartCoroutine (OptionSelected("Quickmatch"));
	}
	
	private void OnSinglePlayerSelected(UIMenuItem item)
	{
		PlayerManager.Instance.clearPlayers();

		// Single player starts with exactly one player, bound to the sort order of the device that
		// is active at that moment.
		PlayerManager.Instance.AddPlayer(InControl.InputManager.ActiveDevice.SortOrder);
		
		StartCoroutine (OptionSelected("SinglePlayer"));
	}
	
	private void OnSettingsSelected(UIMenuItem item) {

		StartCoroutine(OptionSelected("Settings"));
	}
	
	private void OnExitSelected(UIMenuItem item) 
	{
		allowInput = false;

		string msgTitle = Ralritor.Localisation.LocalisedText("mainmenu_exitpopup_title");
		string msgText = Ralritor.Localisation.LocalisedText("mainmenu_exitpopup_text");
		QuitGameDialog diag = QuitGameDialog.ShowDialog(msgTitle, msgText, QuitGameDialog.iconSprites.confirm, QuitGameDialog.exitOptions.both, false);

		diag.ConfirmInputEvent += CloseApplication;
		diag.CancelInputEvent += DialogClosed;
	}
	
	private IEnumerator OptionSelected(string optionSelected)
	{
		// Waits the same screenExitTime as the exit tween, then fires the option string as a state
		// machine event, so option names must match the event names there.
		StartCoroutine (TweenMainMenuOff(GetNextPageBG(optionSelected)));
		yield return new WaitForSeconds(screenExitTime);
		GameStateManager.Instance.StateMachine.TriggerEvent(optionSelected);
	}

	private GameObject GetNextPageBG(string optionSelected)
	{
		GameObject retObj = null;

		// Only "Quickmatch" slides in the character-select background. "SinglePlayer" and
		// "Settings" both use the settings background.
		if(optionSelected == "Quickmatch")
		{
			retObj = _charSelectBG;
		}
		else
		{
			retObj = _settingsBG;
		}

		return retObj;
	}

	private void Update() 
	{
		if (allowInput)
		{
			float inputYAxis = Ralritor.InputManager.Instance.GetAxis("Vertical");
			// A stick value below -0.5 moves to the next item and one above 0.5 to the previous.
			// The 0.2s cooldown means a held stick repeats roughly every 0.2s.
			if (inputYAxis < -0.5f) 
			{
				NextItem();
				StartCoroutine(MenuCooldown());
			}
			else if (inputYAxis > 0.5f) 
			{
				PreviousItem();
				StartCoroutine(MenuCooldown());
			}
			else if (Ralritor.InputManager.Instance.GetButtonDown("OK"))
			{
				SoundManager.Instance.Play("MenuForward");
				ActivateSelectedItem();
			}
			else if (Ralritor.InputManager.Instance.GetButtonDown("Cancel")) 
			{
				// Input stays off while the dialog is open. Cancel re-enables it through
				// DialogClosed after the cooldown, and confirm quits.
				allowInput = false;

				string msgTitle = Ralritor.Localisation.LocalisedText("mainmenu_exitpopup_title");
				string msgText = Ralritor.Localisation.LocalisedText("mainmenu_exitpopup_text");
				QuitGameDialog diag = QuitGameDialog.ShowDialog(msgTitle, msgText, QuitGameDialog.iconSprites.confirm, QuitGameDialog.exitOptions.both, false);
				
				diag.ConfirmInputEvent += CloseApplication;
				diag.CancelInputEvent += DialogClosed;
			}
		}
	}

	private void CloseApplication() 
	{
		Application.Quit();
	}

	private void DialogClosed()
	{
		StartCoroutine(MenuCooldown());
	}

	private IEnumerator MenuCooldown()
	{
		allowInput = false;
		yield return new WaitForSeconds(.2f);
		allowInput = true;
	}
}
