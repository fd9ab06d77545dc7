/*
 * Drives one player's slot on the character-select screen: a prefab avatar box drops in from an
 * offscreen point when the player joins, swaps avatars as they browse, moves forward when they
 * lock in a character, and rises back out when they leave. CreateSelectionPanel must run first,
 * because every later call uses the box it instantiates. Moves in and out are a manual lerp that
 * Update steps while _boxDropping is set, whereas lock-in and release use LeanTween. A lock-in
 * that arrives during a move is deferred until the lerp ends. Update also switches the join
 * prompt's input icon when any player starts or stops using a keyboard.
 */
using UnityEngine;
using System.Collections;

public class CharacterSelectPanel : MonoBehaviour {

	[SerializeField]
	private GameObject _textBox; //A box to hide text that is selectable when player has not joined
	[SerializeField]
	private GameObject _reservedText; //A place holder text that the user has taken
	[SerializeField]
	private GameObject _startTextMesh; //A box to display that the user can join
	[SerializeField]
	private GameObject _selectCharacterText; //A box to diplay You can select character
	[SerializeField]
	private GameObject _cancelCharacterText; //A box to show you can cancel
	[SerializeField]
	private GameObject _selector; //Directional selector arrows
	[SerializeField]
	private TextMesh _leftArrow; //left selection arrow
	[SerializeField]
	private TextMesh _rightArrow; //right selection arrow
	/// <summary>
	/// Local position the box starts from and returns to; its y also scales the move durations.
	/// </summary>
	[SerializeField]
	private Transform _offscreenPoint;

	[SerializeField]
	GameObject _joinButton, _joinKey, _selectButton, _selectKey, _cancelButton, _cancelKey;

	private GameObject _boxedAvatar; //Contains just the avatar for placement in box
	private string _playerUserName; //Players selected username
	private SoundEmitter _selectedCharacterVO;
	/// <summary>
	/// True while a character is locked in; BoxLockedDown exposes it, and WaitForBoxDrop checks it
	/// before it applies a deferred lock-in.
	/// </summary>
	private bool _selected;
	
	//For the box drop anim
	private bool _boxDropping;
	/// <summary>
	/// Lerp endpoints, duration (_time) and elapsed time (_tweenTime), set by DropBox or
	/// DeactivateSelectionPanel and consumed in Update.
	/// </summary>
	private Vector3 _destination, _startPosition;
	private float _time, _tweenTime;

	private float buttonKeyFlashTime = 1.0f;
	private float buttonOffScreenZPosition = 35f;
	
	private int _playerNumber = 1;
	private float screenEnterTime = 5f;
	
	private bool _keyBoardInUse;
	/// <summary>
	/// Set when the active player's input type is Remote; such players never have the text box
	/// shown.
	/// </summary>
	private bool remote;

	public bool BoxLockedDown
	{ 
		get{ return _selected;}
	}
	
	private CharacterDefinition _characterDef;
	public CharacterDefinition CharacterDefinition{ get{ return _characterDef;}}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// The flag makes each branch run once, when keyboard use by any player starts or stops,
		// rather than on every frame.
		if(!_keyBoardInUse && ManualSingleton<PlayerManager>.Instance.AnyPlayersUsingInputType(Ralritor.InputType.Keyboard))
		{
			_keyBoardInUse = true;
			_startTextMesh.GetComponent<Ralritor.InputIcon>().StopAnimation();
			_startTextMesh.GetComponent<Ralritor.InputIcon>().InputType = Ralritor.InputType.Controller;
		}
		else if(_keyBoardInUse && !ManualSingleton<PlayerManager>.Instance.AnyPlayersUsingInputType(Ralritor.InputType.Keyboard))
		{
			_keyBoardInUse = false;
			_startTextMesh.GetComponent<Ralritor.InputIcon>().InputType = Ralritor.InputType.Keyboard;
			_startTextMesh.GetComponent<Ralritor.InputIcon>().ShowAvailableInputTypes(2f);
		}

		if(_boxDropping)
		{
			_tweenTime += Time.deltaTime;

			// Vector3.Lerp clamps its fraction, so the last frame lands exactly on _destination
			// even when _tweenTime overshoots _time.
			_boxedAvatar.transform.localPosition = Vector3.Lerp (_startPosition, _destination, _tweenTime/_time);
			if(_tweenTime >= _time)
			{
				_boxDropping = false;
			}
		}
	}
	
	public void HideTextBox()
	{
		_textBox.SetActive (false);
	}

	public void ReserveBox(bool reserve)
	{
			_reservedText.SetActive (reserve);
		if (reserve) {
			_textBox.SetActive (false);
		} else if (!remote) {
			_textBox.SetActive (true);
		}
	}
	
	public void CreateSelectionPanel()
	{
		_reservedText.gameObject.SetActive (false);
		
		// Loads the box prefab from Resources, parents it to this panel and parks it inactive at
		// the offscreen point, where DropBox later measures its start.
		_boxedAvatar = GameObject.Instantiate(Resources.Load<GameObject>("BaseAvatarBox")) as GameObject;
		_boxedAvatar.transform.parent = this.transform;
		_boxedAvatar.transform.localPosition = _offscreenPoint.localPosition;
		_boxedAvatar.SetActive (false);
	}
	
	public void ActivateSelectionPanel(Player player)
    {
        ManualSingleton<SoundManager>.Instance.Play("MenuForward", SoundManager.Channel.FX);

		_characterDef = player.CharacterDefinition;
		_playerNumber = player.Number;
		_playerUserName = player.Name;
		
		Ralritor.InputType inputType = ManualSingleton<PlayerManager>.Instance.GetPlayerInputType(player);
		remote = inputType == Ralritor.InputType.Remote;

		_textBox.SetActive(!remote);

		_selectCharacterText.GetComponent<Ralritor.InputIcon>().StopAnimation();
		_selectCharacterText.GetComponent<Ralritor.InputIcon>().InputType = inputType;
		_cancelCharacterText.GetComponent<Ralritor.InputIcon>().StopAnimation();
		_cancelCharacterText.GetComponent<Ralritor.InputIcon>().InputType = inputType;
		
		_startTextMesh.gameObject.SetActive (false);

		_selectCharacterText.gameObject.SetActive (true);
		_selector.gameObject.SetActive (true);

		// The box is configured and activated before the drop starts, so DropBox reads its current
		// offscreen position as the start.
		_boxedAvatar.GetComponent<CharacterSelectAvatarBox>().ConfigureBox(player.CharacterDefinition, _playerNumber, _playerUserName);

		_boxedAvatar.SetActive (true);

		StartCoroutine(DropBox());
	}

	IEnumerator DropBox()
	{
		_boxDropping = true;
		
		_tweenTime = 0.0f;
		
		
		// Duration scales with the distance left to the origin: from the offscreen point it is
		// 0.35 s, and from halfway it is 0.175 s.
		_time = _boxedAvatar.transform.localPosition.y/_offscreenPoint.localPosition.y * 0.35f;

		_startPosition = _boxedAvatar.transform.localPosition;
		_destination = Vector3.zero;

		// The drop sound plays 0.2 s before landing, or at once for shorter drops; for a 0.35 s
		// drop it plays after 0.15 s.
		float soundTime = _time-0.2f;
		soundTime = Mathf.Max(soundTime, 0f);
		yield return new WaitForSeconds(soundTime);
		ManualSingleton<SoundManager>.Instance.Play("BoxDrop", SoundManager.Channel.FX);
	}

	public void DeactivateSelectionPanel()
	{
		// Reuses the Update lerp to send the box back up; no coroutine runs here, so no landing
		// sound plays.
		_boxDropping = true;
		remote = false;
		ManualSingleton<SoundManager>.Instance.Play("MenuBack", SoundManager.Channel.FX);

        _textBox.SetActive(true);
		_startTextMesh.gameObject.SetActive(true);
		_selectCharacterText.gameObject.SetActive(false);
		_selector.gameObject.SetActive (false);
		_tweenTime = 0.0f;

		// Proportional to the distance still to cover: a box at the origin takes 0.35 s, and one
		// already at the offscreen point takes 0.
		_time = (_offscreenPoint.localPosition.y - _boxedAvatar.transform.localPosition.y)/_offscreenPoint.localPosition.y * 0.35f;
		_startPosition = _boxedAvatar.transform.localPosition;
		_destination = _offscreenPoint.localPosition;
	}
	
	public void ToggleSelection(bool right, CharacterDefinition availableCharacterDef)
	{
		_characterDef = availableCharacterDef;
		
		ManualSingleton<SoundManager>.Instance.Play("MenuTick", SoundManager.Channel.FX);
		
		_boxedAvatar.GetComponent<CharacterSelectAvatarBox>().SetAvatar(availableCharacterDef);
		
		TextMesh arrow = right ? _rightArrow : _leftArrow;
		StartCoroutine(flashAlphaOnRenderer(arrow));
	}

	public void SetCharacter(CharacterDefinition availableCharacterDef)
	{		
		_characterDef = availableCharacterDef;

		_boxedAvatar.GetComponent<CharacterSelectAvatarBox>().SetAvatar(availableCharacterDef);
		ManualSingleton<SoundManager>.Instance.Play("MenuForward", SoundManager.Channel.FX);
		// The emitter is kept so that CharacterDeselected can stop this voice line.
		_selectedCharacterVO = ManualSingleton<SoundManager>.Instance.PlaySpeech(availableCharacterDef.Handle + ":SelectedVO");

		Animator anim = _boxedAvatar.GetComponentInChildren<CharacterAvatar>().Animator;
		anim.SetTrigger("Taunt");
	}

	IEnumerator flashAlphaOnRenderer(TextMesh arrow)
	{
		// Only a black arrow flashes, so arrows greyed by DisableSelectionArrows, or one already
		// white during a flash, are left alone.
		if(arrow.color == Color.black)
		{
			arrow.color = Color.white;
			yield return new WaitForSeconds(0.2f);
			arrow.color = Color.black;
		}
	}

	void DisableSelectionArrows(bool disable)
	{
		if(disable)
		{
			_leftArrow.color = Color.grey;
			_rightArrow.color = Color.grey;
		}
		else
		{
			_leftArrow.color = Color.black;
			_rightArrow.color = Color.black;
		}
	}

	public void CharacterSelected(Player player)
	{		
		_selected = true;

		// While the box is moving the lock-in is deferred; otherwise the box moves forward to (0,
		// -0.25, -8) over 0.09 s.
		if(!_boxDropping)
		{
			Vector3 pos = new Vector3(0, -0.25f, -8f);
            LeanTween.moveLocal(_boxedAvatar.gameObject, pos, 0.09f);
			
			this._characterDef = player.CharacterDefinition;
			
			ManualSingleton<SoundManager>.Instance.Play("MenuForward", SoundManager.Channel.FX);
			_selectedCharacterVO = ManualSingleton<SoundManager>.Instance.PlaySpeech(player.CharacterDefinition.Handle + ":SelectedVO");

			_selectCharacterText.gameObject.SetActive(false);
			_cancelCharacterText.gameObject.SetActive(true);

			_selector.gameObject.SetActive (false);
			DisableSelectionArrows (true);

		
	
			Animator anim = _boxedAvatar.GetComponentInChildren<CharacterAvatar>().Animator;
			anim.SetTrigger("Taunt");
		}
		else
		{
			StartCoroutine(WaitForBoxDrop(player));
		}
	}

	IEnumerator WaitForBoxDrop(Player player)
	{
		// Polls once per frame until Update ends the lerp, then reapplies the lock-in only if no
		// CharacterDeselected call has cleared _selected in the meantime.
		while(_boxDropping)
		{
			yield return null;
		}
		
		if(_selected)
		{
			CharacterSelected(player);
		}
	}
	
	public void CharacterDeselected()
	{
		_selected = false;

		// During a box move only _selected is cleared, which also cancels a pending
		// WaitForBoxDrop.
		if(!_boxDropping)
		{
			LeanTween.moveLocal(_boxedAvatar.gameObject, Vector3.zero, 0.09f);

            ManualSingleton<SoundManager>.Instance.Play("MenuBack", SoundManager.Channel.FX);

			if(_selectedCharacterVO != null)
			{
				_selectedCharacterVO.Stop();
			}

			_selectCharacterText.gameObject.SetActive(true);
			_cancelCharacterText.gameObject.SetActive(false);

			_selector.gameObject.SetActive (true);
			DisableSelectionArrows (false);
		}
	}
	
	public void MakeCharacterJumpOutOfBox()
	{
		// Unity's object test skips the animation when CreateSelectionPanel never ran or the box
		// has been destroyed.
		if(_boxedAvatar)
		{
			StartCoroutine(CharacterJumpOutOfBoxAnim());
		}
	}
	
	
	IEnumerator CharacterJumpOutOfBoxAnim()
	{
		CharacterAvatar characterAv = _boxedAvatar.GetComponentInChildren<CharacterAvatar>();
		characterAv.Animator.speed= 0.8f;
		characterAv.Animator.SetTrigger("Jump");
		
		yield return new WaitForSeconds(0.2f);
		// After 0.2 s the avatar rises to local y 13 over 1.5 s; the animator speed of 0.8 is not
		// restored here.
		LeanTween.moveLocalY(characterAv.gameObject, 13.0f, 1.5f);

		yield return new WaitForSeconds(0.3f);
		// Iterating a Transform visits only direct children, so 0.5 s after the jump only
		// renderers on the box's immediate children are switched off.
		foreach(Transform child in _boxedAvatar.transform)
		{
			if(child.GetComponent<SkinnedMeshRenderer>())
			{
				child.GetComponent<SkinnedMeshRenderer>().enabled = false;
			}
			if(child.GetComponent<MeshRenderer>())
			{
				child.GetComponent<MeshRenderer>().enabled = false;
			}
		}
	
	}
}
