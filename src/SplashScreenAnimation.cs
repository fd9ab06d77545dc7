/*
 * Runs the startup splash sequence once the "SplashScreen" event bank reports a loaded reference:
 * a movie with audio, a logo fade-in and splat, then a fade to black. Afterwards it either joins a
 * lobby named on the command line or raises "OnLoaded" on the game state machine.
 */
using UnityEngine;
using System.Collections;

public class SplashScreenAnimation : MonoBehaviour 
{

	[SerializeField]
	private GameObject team17SplashObject;

	[SerializeField]
	private GameObject ralritorSplashObject;

	[SerializeField]
	private GameObject ralritorSplashLogoObject;

	[SerializeField]
	private GameObject ralritorSplashSplatsObject;

	[SerializeField]
	private SpriteRenderer _fadeOverlay;

	private MovieTexture team17SplashMovie;

	private bool hasPlayedPellatia = false;
	private bool hasPlayedRalritor = false;

	private float alphaFadeInDelay = 1.5f;
	private float alphaFadeAmount = 0.025f;
	private float alphaFadeOutDelay = 2.0f;

	// Use this for initialization
	void Start () 
	{
		// With increment false the value is subtracted, so a logo starting at full alpha becomes
		// fully transparent before the sequence shows it.
		SetRalritorLogoAlpha(1, false);
		SetupTeam17Splash();
	}

	void SetupTeam17Splash()
	{
		SoundManager.Instance.LoadEventBank("SplashScreen");
		team17SplashMovie = team17SplashObject.renderer.material.mainTexture as MovieTexture;
	}
	
	void SetRalritorLogoAlpha(float alphaValue, bool increment = true, bool fadeSplat = false)
	{
		Color color = ralritorSplashLogoObject.renderer.material.color;

		if(increment)
		{
			color.a += alphaValue;
		}
		else
		{
			color.a -= alphaValue;

			if(fadeSplat)
			{
				Color splatColor = ralritorSplashSplatsObject.renderer.material.color;
				splatColor.a -= alphaValue;
				ralritorSplashSplatsObject.renderer.material.color = splatColor;
			}
		}

		ralritorSplashLogoObject.renderer.material.color = color;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Polled every frame until the bank is loaded; the flag keeps the coroutine from being
		// started twice.
		if (SoundManager.Instance.GetEventBankRefCount("SplashScreen") > 0 && !hasPlayedPellatia) 
		{
			hasPlayedPellatia = true;
			StartCoroutine(PlaySplashScreens());
		}
	}
	
	IEnumerator PlaySplashScreens()
	{
		yield return new WaitForSeconds(3.0f);
		team17SplashMovie.Play();
		SoundManager.Instance.Play("Team17SplashAudio");

		while(team17SplashMovie.isPlaying)
			yield return null;

		team17SplashObject.SetActive(false);

		yield return new WaitForSeconds(alphaFadeInDelay);

		if(ralritorSplashLogoObject.renderer.material.color.a <= 0)
		{
			ralritorSplashObject.gameObject.SetActive(true);
			ralritorSplashLogoObject.gameObject.SetActive(true);
		}

		// Steps alpha by 0.025 per frame, so from 0 the logo takes 40 frames to reach full alpha,
		// whatever the frame rate.
		while(ralritorSplashLogoObject.renderer.material.color.a < 1)
		{
			SetRalritorLogoAlpha(alphaFadeAmount);
			yield return null;
		}

		SoundManager.Instance.Play("RalritorSplat");
		ralritorSplashSplatsObject.gameObject.SetActive(true);

		yield return new WaitForSeconds(alphaFadeOutDelay);

		var fade = new Color(0,0,0,0);

		while(fade.a < 1)
		{
			// The fade is scaled by time: 0.025 × 60 = 1.5 alpha per second, so the overlay turns
			// opaque in about two thirds of a second.
			fade.a += alphaFadeAmount * 60 * Time.deltaTime;
			_fadeOverlay.color = fade;
			yield return null;
		}

		string[] args = System.Environment.GetCommandLineArgs();
		
		if (args.Length >= 3)
		{
			for (int i = 0; i < args.Length; i++)
			{
				// The argument after "+connect_lobby" is read as the lobby id; when it is found,
				// "OnLoaded" is never raised.
				if(args[i].Contains("+connect_lobby"))
				{
					Debug.Log("Joining friend");
					ulong id = System.Convert.ToUInt64(args[i + 1]);

					Environment.NetworkServices.JoinLobbyFromInvite(id);
					GameStateManager.Instance.StateMachine.TriggerEvent("JoinGame");
					yield break;
				}
			}
		}
		
		GameStateManager.Instance.StateMachine.TriggerEvent("OnLoaded");

	}
}
