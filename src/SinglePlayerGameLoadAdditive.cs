/*
 * Runs the single-player loading screen. Start picks control hints from the players' input types
 * and starts LoadAndSetup, which plays the level music, adds the gameplay manager, loads voice
 * banks and the level scene additively, then waits for the gameplay manager to report loaded.
 * After that, Update waits for any player's OK press, which starts the card countdown.
 * TweenCardDeckToCenter then hands over to CountdownTimer, which sets the starting game type and
 * advances the network state at zero. isLoaded and isCountdown gate this order.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Ralritor;

public class SinglePlayerGameLoadAdditive : MonoBehaviour
{
	/// <summary>
	/// Set by AllPlayersReady; Update ignores OK presses until then.
	/// </summary>
	private bool	  isLoaded;
	/// <summary>
	/// Set when the countdown begins, so StartGame runs its body only once.
	/// </summary>
	private bool  	  isCountdown;
	/// <summary>
	/// Filled in Start from each player's input type; when both are true, the combined hint panels
	/// are chosen.
	/// </summary>
	private bool 	  hasKeyboardPlayer;
	private bool 	  hasJoypadPlayer;

	[SerializeField] // Initial pause post-load
	private float _loadingPauseTime = 5f;

	[SerializeField]
	private Transform loadingScreen;
    [SerializeField]
    private Transform keyboardControls;
    [SerializeField]
    private Transform joypadControls;
    [SerializeField]
    private Transform bothControls;
    [SerializeField]
    private Transform keyboardContinue;
    [SerializeField]
    private Transform joypadContinue;
    [SerializeField]
    private Transform bothContinue;
    [SerializeField]
    private Transform continueOverlay;
	[SerializeField]
	private GameObject countdownCard;
    [SerializeField]
    private Transform loadingOverlay;
    [SerializeField]
    private Transform loadingAnim;

    // Use this for initialization
	void Start()
	{
        loadingScreen.gameObject.SetActive(true);
        foreach (Player player in ManualSingleton<PlayerManager>.Instance.Players)
        {
            InputType inputType = ManualSingleton<PlayerManager>.Instance.GetPlayerInputType(player);
            if (inputType == InputType.Keyboard)
            {
                hasKeyboardPlayer = true;
            }
            if (inputType == InputType.Controller)
            {
                hasJoypadPlayer = true;
            }
        }

        // Exactly one of the three control panels is shown when any player uses a keyboard or a
        // controller. Keyboard only shows the keyboard panel, controller only shows the joypad
        // panel, and both show the combined panel. With neither, all three stay hidden.
        joypadControls.gameObject.SetActive(!hasKeyboardPlayer && hasJoypadPlayer);
        keyboardControls.gameObject.SetActive(hasKeyboardPlayer && !hasJoypadPlayer);
        // The combined panel starts at local y -2 and is tweened to the origin later in
        // TweenContinue.
        Vector3 controlPosition = bothControls.gameObject.transform.localPosition;
        controlPosition.y = -2f;
        bothControls.transform.localPosition = controlPosition;
        bothControls.gameObject.SetActive(hasKeyboardPlayer && hasJoypadPlayer);

        StartCoroutine(LoadAndSetup());
	}

	IEnumerator LoadAndSetup()
	{
        // Each end-of-frame yield spreads the setup steps over separate frames.
        yield return new WaitForEndOfFrame();
        ManualSingleton<SoundManager>.Instance.PlayMusic(ManualSingleton<PlayerManager>.Instance.SelectedLevel.LevelMusicHandle, false);
        yield return new WaitForEndOfFrame();
        gameObject.AddComponent<SinglePlayerGameplayManager>();
        yield return new WaitForEndOfFrame();

		// Load VO event banks for the every character before loading map.
		foreach(Player player in ManualSingleton<PlayerManager>.Instance.Players)
		{
			// Alternate characters reuse the base character's voice bank, e.g. the handle MinerAlt
			// becomes Miner and loads MinerSoundBank.
			string VOEventBankHandle = player.CharacterDefinition.Handle;
				//.. Deal with VO: Dialogue Use the Miner's VO for Miner Alt...
				if (VOEventBankHandle.EndsWith("Alt"))
					VOEventBankHandle = VOEventBankHandle.Replace("Alt", string.Empty);

			// Banks that already hold references are skipped, and a frame passes after each new
			// load.
			if(ManualSingleton<SoundManager>.Instance.GetEventBankRefCount(string.Format("{0}SoundBank", VOEventBankHandle)) <= 0)
			{
				ManualSingleton<SoundManager>.Instance.LoadEventBank(string.Format("{0}SoundBank", VOEventBankHandle));
				yield return new WaitForEndOfFrame();
			}
		}
		
        // Only logs the problem; loading then continues with the profile's current campaign level
        // below.
        if (ManualSingleton<PlayerManager>.Instance.SelectedLevel == null)
        {
            Debug.LogError("level handle does not exist in player manager");
        }

        // The level scene is loaded on top of this one, so this loading screen keeps running and
        // polls the operation each frame until it is done.
        AsyncOperation op = Application.LoadLevelAdditiveAsync(ManualSingleton<ProfileManager>.Instance.CurrentCampaignLevel.LevelSceneHandle);
		while (!op.isDone)
			yield return null;

        ManualSingleton<ChallengeManager>.Instance.SetupChallengeRules();

        // Wait until GameplayManager has been loaded on other side
		while(!ManualSingleton<GameplayManager>.Instance.IsLoaded)
			yield return null;	
        AllPlayersReady();
	}

	void Update()
	{
		// OK presses count only after loading finishes and before the countdown starts; the first
		// player found pressing it starts the game.
		if(isLoaded && !isCountdown)
		{
			// Check for player input
			foreach(Player player in ManualSingleton<PlayerManager>.Instance.Players)
			{
				if(ManualSingleton<InputManager>.Instance.GetButtonDown("OK", player.DeviceNumber))
				{
					StartGame();
					break;
				}
			}
        }
        // Spins the loading indicator at 180 degrees per second on every frame, whatever the
        // state.
        loadingAnim.Rotate(0, Time.deltaTime * 180f, 0);
	}

	private void AllPlayersReady()
	{
		isLoaded = true;
		StartCoroutine(TweenContinue());
	}

    private IEnumerator TweenContinue()
    {
        // Slides the loading overlay to local x 35 over a quarter second.
        LeanTween.moveLocalX(loadingOverlay.gameObject, 35f, 0.25f);
        yield return null;
        // Uses the same selection rule as the control panels in Start, applied here to the
        // continue prompts.
        joypadContinue.gameObject.SetActive(!hasKeyboardPlayer && hasJoypadPlayer);
        keyboardContinue.gameObject.SetActive(hasKeyboardPlayer && !hasJoypadPlayer);
        bothContinue.gameObject.SetActive(hasKeyboardPlayer && hasJoypadPlayer);
        Vector3 finishPosition = continueOverlay.gameObject.transform.localPosition;
        // The continue overlay is dropped to y -15.25 and then tweened back up to its authored
        // position.
        Vector3 startPosition = finishPosition;
        startPosition.y = -15.25f;
        continueOverlay.gameObject.transform.localPosition = startPosition;
        continueOverlay.gameObject.SetActive(true);
        LeanTween.moveLocal(continueOverlay.gameObject, finishPosition, 0.25f);
        LeanTween.moveLocal(bothControls.gameObject, Vector3.zero, 0.25f);
    }

    private void StartGame()
    {
        if (!isCountdown)
        {
            ManualSingleton<GameplayManager>.Instance.CountDownStarted();
            ManualSingleton<SoundManager>.Instance.Play("MenuForward", SoundManager.Channel.FX);
            loadingScreen.gameObject.SetActive(false);
            countdownCard.gameObject.SetActive(true);
            isCountdown = true;
            StartCoroutine(TweenCardDeckToCenter());
        }
    }

    private IEnumerator TweenCardDeckToCenter()
    {
        // The card is shrunk to 0.18 on x and y and raised to y 7.94. It is then tweened back to
        // its authored position and scale, and a half turn starts after a 0.5 s delay. Counting
        // begins 0.75 s after these tweens are launched.
        Vector3 cardNormalSize = countdownCard.transform.localScale;
        Vector3 cardNewSize = cardNormalSize;
        cardNewSize.y = 0.18f;
        cardNewSize.x = 0.18f;
        Vector3 cardNormalPosition = countdownCard.transform.localPosition;
        Vector3 cardStartingPosition = cardNormalPosition;
        cardStartingPosition.y = 7.94f;
        countdownCard.transform.localScale = cardNewSize;
        countdownCard.transform.localPosition = cardStartingPosition;
        LeanTween.moveLocal(countdownCard, cardNormalPosition, 0.5f);
        LeanTween.scale(countdownCard, cardNormalSize, 0.5f).delay = 0.1f;
        LeanTween.rotateAround(countdownCard, Vector3.up, 180.0f, 0.5f).delay = 0.5f;

        yield return new WaitForSeconds(0.75f);
        StartCoroutine(CountdownTimer());
        yield break;
    }
	
    private IEnumerator CountdownTimer()
    {
        // Voice lines use the first player character's handle, e.g. Handle:Countdown3.
        string VOHandle = ManualSingleton<GameplayManager>.Instance.PlayerCharacters[0].Player.CharacterDefinition.Handle;

        // Counts 4 seconds down by frame time. Truncating gives 3 while the remaining time is
        // between 3 and 4, then 2, then 1, then 0 below one second.
        float countdownTime = 4;
        bool bl_played3 = false;
        bool bl_played2 = false;
        bool bl_played1 = false;
        bool bl_playedGo = false;
        float cardSpinToFrontTime = 0.5f;
        while (countdownTime > 0)
        {
            countdownTime -= Time.deltaTime;
            int seconds = (int)countdownTime;

            // CUE SFX ONLY
            if (seconds == 3 && !bl_played3)
            {
                bl_played3 = true;
                ManualSingleton<SoundManager>.Instance.PlaySpeech(VOHandle + ":Countdown3");
            }
            if (seconds == 2 && !bl_played2)
            {
                bl_played2 = true;
            }
            if (seconds == 1 && !bl_played1)
            {
                bl_played1 = true;
            }

            // At zero, and only once, the starting game type is set, the card is hidden, and a
            // loading server or client moves to its running network state.
            if (seconds == 0 && !bl_playedGo)
            {
                bl_playedGo = true;
                ManualSingleton<GameplayManager>.Instance.SetStartingGameType();
                countdownCard.gameObject.SetActive(false);

                if (ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.LOADING_SERVER)
                {
                    ManualSingleton<NetworkManager>.Instance.CurrentNetworkState = NetworkManager.NetworkState.SERVER;
                }
                if (ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.LOADING_CLIENT)
                {
                    ManualSingleton<NetworkManager>.Instance.CurrentNetworkState = NetworkManager.NetworkState.CLIENT;
                }
            }

            // When the whole-second value differs from the card's text, the card spins a full
            // turn. The new number is written halfway through the spin, and the matching voice
            // line plays after the spin ends.
            if (seconds > 0 && seconds != float.Parse(countdownCard.GetComponentInChildren<TextMesh>().text))
            {
                LeanTween.rotateAround(countdownCard.gameObject, Vector3.up, 360, cardSpinToFrontTime);
                yield return new WaitForSeconds(cardSpinToFrontTime/2);
                countdownCard.GetComponentInChildren<TextMesh>().text = seconds == 0 ? "1" : seconds.ToString();
                yield return new WaitForSeconds(cardSpinToFrontTime/2);
                ManualSingleton<SoundManager>.Instance.PlaySpeech(VOHandle + ":Countdown" + seconds);
            }

            // Yielding 0 resumes on the next frame, the same as yielding null.
            yield return 0;
        }

        yield break;
    }
}
