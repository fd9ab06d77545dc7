/*
 * Sets up one character-select box from a character definition: it tints the box, fills in the
 * name and localised attribute text, and spawns that character's avatar model under an anchor
 * object. ConfigureBox or SetAvatar must run first, because HideCharacter, HighlightBox and
 * UnhighlightBox all read the spawned avatar. Both setup methods destroy any earlier avatar, so
 * each box keeps only one model.
 */
using UnityEngine;

public class CharacterSelectAvatarBox : MonoBehaviour {
	[SerializeField] private SpriteRenderer _boxRecolourSprite;
	[SerializeField] private TextMesh _avatarName;
	[SerializeField] private UILabel _suitableForLabel;
	[SerializeField] private TextMesh _playerNumber;
	[SerializeField] private GameObject _avatarPosition;
	[SerializeField] private TextMesh _playerUserName;
	[SerializeField] private GameObject _boxBack;

	GameObject _avatar;

	/// <summary>
	/// Does the same as SetAvatar, and also shows the player tag and the upper-cased user name; for
	/// example, playerNumber 2 shows "P2".
	/// </summary>
	public void ConfigureBox(CharacterDefinition characterDef, int playerNumber, string playerUserName) {

		if(_avatar) {
			Destroy (_avatar);
		}

		_boxRecolourSprite.color = characterDef.Colour;
		_avatarName.text = characterDef.CharacterName;
		_playerUserName.text = playerUserName.ToUpper();
		_boxBack.GetComponent<MeshRenderer>().material.color = characterDef.Colour;
		
		//string properties
		Material mat = _avatarName.renderer.material;
		// The outline colour is set only when the text's shader has this property.
		if(mat.HasProperty("OUTLINE_COLOR")) {
			mat.SetColor("OUTLINE_COLOR", characterDef.Colour);
		}

		_suitableForLabel.Text = Ralritor.Localisation.LocalisedText(characterDef.BoxAttribute);

		_playerNumber.text = "P" + playerNumber;

		// The prefab path is the definition's Handle followed by "Avatar".
		_avatar = Instantiate( Resources.Load<GameObject>(characterDef.Handle + "Avatar") ) as GameObject;
		// Resetting the local transform puts the model exactly on the anchor, at the anchor's
		// scale.
		_avatar.transform.parent = _avatarPosition.transform;
		_avatar.transform.localRotation = Quaternion.identity;
		_avatar.transform.localPosition = Vector3.zero;
		_avatar.transform.localScale = Vector3.one;
		
		foreach(ModelOutline comp in _avatar.GetComponentsInChildren<ModelOutline>()) {
			comp.OutlineWidth = 0.012f;
		}
		
		// GetComponentsInChildren also returns the root transform, so the whole model gets the
		// anchor's layer.
		foreach(Transform trans in _avatar.GetComponentsInChildren<Transform>()) {
			trans.gameObject.layer = _avatarPosition.layer;
		}

	}

	/// <summary>
	/// Unlike ConfigureBox, this leaves the player tag and user name as they are.
	/// </summary>
	public void SetAvatar(CharacterDefinition characterDef) {

		if(_avatar) {
			Destroy (_avatar);
		}

		_boxRecolourSprite.color = characterDef.Colour;
		_avatarName.text = characterDef.CharacterName;
		_boxBack.GetComponent<MeshRenderer>().material.color = characterDef.Colour;
		
		//string properties
		Material mat = _avatarName.renderer.material;
		if(mat.HasProperty("OUTLINE_COLOR")) {
			mat.SetColor("OUTLINE_COLOR", characterDef.Colour);
		}
		
		_suitableForLabel.Text = Ralritor.Localisation.LocalisedText(characterDef.BoxAttribute);
		
		_avatar = Instantiate( Resources.Load<GameObject>(characterDef.Handle + "Avatar") ) as GameObject;
		_avatar.transform.parent = _avatarPosition.transform;
		_avatar.transform.localRotation = Quaternion.identity;
		_avatar.transform.localPosition = Vector3.zero;
		_avatar.transform.localScale = Vector3.one;
		
		foreach(ModelOutline comp in _avatar.GetComponentsInChildren<ModelOutline>()) {
			comp.OutlineWidth = 0.012f;
		}
		
		foreach(Transform trans in _avatar.GetComponentsInChildren<Transform>()) {
			trans.gameObject.layer = _avatarPosition.layer;
		}

	}

	public void HideCharacter() {

		Material mat = Instantiate( Resources.Load<Material>("HideCharacterMat") ) as Material;
		
		foreach(SkinnedMeshRenderer attachRenderer in _avatar.GetComponentsInChildren<SkinnedMeshRenderer>()) {
			// A one-slot array is assigned first, so every submesh loses its old materials and
			// only the hide material remains.
			attachRenderer.materials = new Material[1];
			attachRenderer.material = mat;
		}
		
		Animator playerAnimator = _avatar.GetComponentInChildren<CharacterAvatar>().Animator;
		// Speed zero freezes the avatar in its current pose.
		playerAnimator.speed = 0;

		_boxRecolourSprite.color = Color.grey;
		_boxBack.GetComponent<MeshRenderer>().material.color = Color.grey;
	}

	public void HighlightBox() {
		_playerUserName.gameObject.SetActive(true);

		Animator playerAnimator = _avatar.GetComponentInChildren<CharacterAvatar>().Animator;
		playerAnimator.SetTrigger("Taunt");
		
		// Local zero is the resting place that UnhighlightBox tweens back to.
		Vector3 newPos = new Vector3(0, -0.25f, -8);
		LeanTween.moveLocal(gameObject, newPos, 0.09f);
	}
	
	public void UnhighlightBox() {
		_playerUserName.gameObject.SetActive(false);

		Animator playerAnimator = _avatar.GetComponentInChildren<CharacterAvatar>().Animator;
		// Clears a Taunt trigger that has not been used yet, so it won't play after
		// unhighlighting.
		playerAnimator.ResetTrigger("Taunt");
		
		LeanTween.moveLocal(gameObject, Vector3.zero, 0.09f);
	}

}
