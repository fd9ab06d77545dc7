/*
 * Configures and animates one character box on a single-player selection screen. ConfigureBox
 * reads the profile to decide whether the handle has a campaign and is unlocked, loads the
 * matching definition and sets up the avatar and input icon. Highlighting toggles the prompt text,
 * Select plays the character's voice line and taunt, and CharacterJumpOutOfBoxAnim is a coroutine
 * for the exit animation. ConfigureBox must run first, since the other calls rely on the
 * definition it loads.
 */
using UnityEngine;
using System.Collections;

public class SPCharacterSelectPanel : MonoBehaviour
{
	[SerializeField] CharacterSelectAvatarBox _avatarBox;
	[SerializeField] string _avatarHandle;
	[SerializeField] GameObject _selectCharacterText;
	[SerializeField] GameObject _cancelCharacterText;
	/// <summary>
	/// Stays true until ConfigureBox reads the profile's unlock state.
	/// </summary>
	[SerializeField] bool _locked = true;
	[SerializeField] bool _hasCampaign;
	private CharacterDefinition _characterDef;

	public CharacterDefinition CharacterDefinition { get { return _characterDef; } }
	public bool BoxedUnlocked { get { return !_locked; } }
	public bool HasCampaign { get { return _hasCampaign; } }


	public void ConfigureBox(Player player)
	{
		// The ComingSoon handle never counts as having a campaign; without a campaign, the
		// ComingSoon definition is shown instead.
		_hasCampaign = _avatarHandle != "ComingSoon" && ManualSingleton<ProfileManager>.Instance.CampaignExistsFor(_avatarHandle);
		_characterDef = ManualSingleton<Config>.Instance.GetCharacterDefinition(_hasCampaign ? _avatarHandle : "ComingSoon");
		_locked = !ManualSingleton<ProfileManager>.Instance.IsCampaignUnlockedFor(_avatarHandle);
		_avatarBox.ConfigureBox(_characterDef, player.Number, player.Name);

		if (_locked || !HasCampaign)
		{
			_avatarBox.HideCharacter();
		}

		// Set Up Icons
		_selectCharacterText.GetComponent<Ralritor.InputIcon>().StopAnimation();
		// Shows keyboard prompts if any player uses a keyboard, and controller prompts otherwise.
		_selectCharacterText.GetComponent<Ralritor.InputIcon>().InputType = ManualSingleton<PlayerManager>.Instance.AnyPlayersUsingInputType(Ralritor.InputType.Keyboard) ? Ralritor.InputType.Keyboard : Ralritor.InputType.Controller;
	}

	public void HighLightBox()
	{
		_avatarBox.HighlightBox();
		_selectCharacterText.SetActive(true);
	}

	public void UnhighLightBox()
	{
		_avatarBox.UnhighlightBox();
		_selectCharacterText.SetActive(false);
	}

	public void Select()
	{
		ManualSingleton<SoundManager>.Instance.PlaySpeech(_characterDef.Handle + ":SelectedVO");

		// Play Character taunt anim
		Animator anim = _avatarBox.GetComponentInChildren<CharacterAvatar>().Animator;
		anim.SetTrigger("Taunt");
	}

	/// <summary>
	/// Timeline: the jump trigger fires at 0.8 speed, an upward tween to local Y 13 over 1.5 s
	/// starts at 0.2 s, and at 0.5 s the mesh renderers on the box's direct children are hidden
	/// while the tween continues.
	/// </summary>
	public IEnumerator CharacterJumpOutOfBoxAnim()
	{
		CharacterAvatar characterAv = _avatarBox.GetComponentInChildren<CharacterAvatar>();
		characterAv.Animator.speed = 0.8f;
		characterAv.Animator.SetTrigger("Jump");

		yield return new WaitForSeconds(0.2f);

		LeanTween.moveLocalY(characterAv.gameObject, 13f, 1.5f);

		yield return new WaitForSeconds(0.3f);

		foreach (Transform child in _avatarBox.transform)
		{
			if (child.GetComponent<SkinnedMeshRenderer>())
			{
				child.GetComponent<SkinnedMeshRenderer>().enabled = false;
			}
			if (child.GetComponent<MeshRenderer>())
			{
				child.GetComponent<MeshRenderer>().enabled = false;
			}
		}
	}
}
