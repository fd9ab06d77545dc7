/*
 * Plays the on-screen effects for a rule card being applied or overruled. PlayRuleChangeAnim
 * spawns a RuleIcon copy at the source card, starts the star-and-stripe effect from ChangeEmUpAnim
 * and tweens the icon to the card slot. ApplyRuleAnim later hands that icon to the match UI.
 * PlayOverruledAnim spawns a second icon and slides stripes and text in at the overruled slot.
 * Effect objects and star tweens are recorded in two shared lists, so DestroyAllChangeEmUpAnims
 * can hide and cancel them in one pass, either at once or after a short coroutine delay.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class RuleChangeUI : MonoBehaviour
{
	[SerializeField]
	RuleIcon _ruleIconPrefab;
	[SerializeField]
	RuleIcon _ruleIcon;
	[SerializeField]
	RuleIcon _overruledIcon;

	[SerializeField]
	Transform _ruleCardTo;
	[SerializeField]
	Transform _overruledTo;

	[SerializeField]
	GameObject _overruledText;
	[SerializeField]
	GameObject _ruleTextMesh;
	[SerializeField]
	TextMesh _overruledTextMesh;

	[SerializeField]
	GameObject _overruledDiagnolStripe1;
	[SerializeField]
	GameObject _overruledDiagnolStripe2;
	[SerializeField]
	GameObject _overruledStar;

	[SerializeField]
	GameObject _yellowStar;
	[SerializeField]
	GameObject _orangeStar;
	[SerializeField]
	GameObject _stripe1;
	[SerializeField]
	GameObject _stripe2;
	[SerializeField]
	GameObject _littleStripe1;
	[SerializeField]
	GameObject _littleStripe2;
	[SerializeField]
	GameObject _alphaLayer;

	[SerializeField]
	GameObject _cardGlow;

	/// <summary>
	/// Filled by the two effect methods and emptied by DestroyAllChangeEmUpAnims. An object may
	/// appear twice, which is harmless because entries are only deactivated.
	/// </summary>
	ArrayList _animationObjects = new ArrayList();
	ArrayList _animationTweens = new ArrayList();

	IEnumerator WaitForRealTimeSeconds(float duration)
	{
		// Counts unscaled real time, so the wait still ends while Time.timeScale is zero.
		float started = Time.realtimeSinceStartup;
		while(Time.realtimeSinceStartup < started + duration) {
			yield return 0;
		}
	}

	public void Reset() {
		if (_ruleIcon) {
			GameObject.Destroy(_ruleIcon.gameObject);
		}
		if (_overruledIcon) {
			GameObject.Destroy(_overruledIcon.gameObject);
		}
		// The icon fields keep their references. Unity's implicit bool reads a destroyed object as
		// false, so a later Reset skips them.
		_ruleTextMesh.gameObject.SetActive(false);
		_overruledText.gameObject.SetActive(false);
		_overruledTextMesh.gameObject.SetActive(false);
	}

	public void ApplyRuleAnim(MatchStatusUI matchUI, float animTime)
	{
		// WaitForSeconds counts scaled time, so with Time.timeScale at zero the effect cleanup
		// waits until time resumes. The icon itself goes to the match UI immediately.
		StartCoroutine(DestroyChangeEmUpAnimations());

		matchUI.AddToUI(_ruleIcon, animTime);
	}

	public void ApplyRuleAnim(MatchStatusUI matchUI, float animTime, CountdownTimer timer)
	{
		StartCoroutine(DestroyChangeEmUpAnimations());

		// Expects PlayRuleChangeAnim to have set _ruleIcon; the icon gets its timer before the
		// match UI takes it.
		_ruleIcon.Timer = timer;

		matchUI.AddToUI(_ruleIcon, animTime);
	}

	public void PlayOverruledAnim(Veto veto, Transform from, Color colour, float animTime) {
		float DIAGONAL1X = 23f;
		float DIAGONAL1Y = 17f;
		float DIAGONAL2X = -23f;
		float DIAGONAL2Y = 17f;
		float ICON_SCALE = 0.5f;
		float OVERRULED_X = 66.5f;
		float ROTATION_Z = -326f;
		float ICON_DELAY = 0.25f;
		float DIAGONAL2_DELAY = 0.2f;
		float EFFECTS_TIME = 1.5f;

		// The glow is hidden here and listed for cleanup below. Turning on _overruledText also
		// stops RuleIconCardTweenComplete from showing it again.
		_cardGlow.gameObject.SetActive(false);

		// Hides any effect still running from a rule change before the overruled effect starts.
		DestroyAllChangeEmUpAnims();

		_alphaLayer.gameObject.SetActive(true);
		_overruledStar.gameObject.SetActive(true);
		_overruledDiagnolStripe1.gameObject.SetActive(true);
		_overruledDiagnolStripe2.gameObject.SetActive(true);
		_overruledText.gameObject.SetActive(true);
		_overruledTextMesh.gameObject.SetActive(true);

		_animationObjects.Add(_alphaLayer);
		_animationObjects.Add(_overruledStar);
		_animationObjects.Add(_overruledDiagnolStripe1);
		_animationObjects.Add(_overruledDiagnolStripe2);

		_animationObjects.Add(_cardGlow);

		// Starts as a copy of the source card offset by Vector3.back, then is moved onto
		// _overruledTo below.
		_overruledIcon = ((GameObject)Instantiate(
		_ruleIconPrefab.gameObject,
			from.position + Vector3.back,
			from.rotation
		)).GetComponent<RuleIcon>();
		_overruledIcon.transform.localScale = from.localScale;
		_overruledIcon.RuleChange = veto;

		Vector3 nextDiagonal1 = _overruledDiagnolStripe1.gameObject.transform.localPosition;
		nextDiagonal1.x = DIAGONAL1X;
		nextDiagonal1.y = DIAGONAL1Y;

		// Built from stripe 1's local position, so stripe 2 takes stripe 1's z along with the new
		// x and y.
		Vector3 nextDiagonal2 = _overruledDiagnolStripe1.gameObject.transform.localPosition;
		nextDiagonal2.x = DIAGONAL2X;
		nextDiagonal2.y = DIAGONAL2Y;

		// The start scale is the slot's scale plus 0.5 on x and y. A slot at (1,1,1) starts the
		// icon at (1.5,1.5,1), and the scale tween brings it back to (1,1,1).
		Vector3 overruledToStartScale = _overruledTo.localScale;
		overruledToStartScale.x += ICON_SCALE;
		overruledToStartScale.y += ICON_SCALE;

		Vector3 overruledTextPosition = _overruledText.gameObject.transform.localPosition;
		overruledTextPosition.x = OVERRULED_X;

		Quaternion overruledIconRotation = _overruledIcon.gameObject.transform.localRotation;
		// Sets the z angle in degrees, keeping the icon's x and y angles.
		overruledIconRotation = Quaternion.Euler(overruledIconRotation.eulerAngles.x, overruledIconRotation.eulerAngles.y, ROTATION_Z);


		_overruledDiagnolStripe1.gameObject.transform.localPosition = nextDiagonal1;
		_overruledDiagnolStripe2.gameObject.transform.localPosition = nextDiagonal2;
		_overruledIcon.gameObject.transform.localRotation = overruledIconRotation;
		_overruledIcon.transform.localScale = overruledToStartScale;
		_overruledIcon.transform.position = _overruledTo.position;
		_overruledText.gameObject.transform.localPosition = overruledTextPosition;

		// The scale and rotation tweens share ICON_DELAY and animTime and both destroy the icon on
		// completion. setUseEstimatedTime lets them advance while Time.timeScale is zero.
		LeanTween.scale(_overruledIcon.gameObject, _overruledTo.localScale, animTime)
		.setDestroyOnComplete(true)
		.setDelay(ICON_DELAY)
		.setUseEstimatedTime(true);

		LeanTween.rotateLocal(_overruledIcon.gameObject, Vector3.zero, animTime)
		.setDestroyOnComplete(true)
		.setDelay(ICON_DELAY)
		.setUseEstimatedTime(true);

		// Both stripes slide from their offsets back to their local origin. When the second one
		// finishes, every listed effect object is hidden.
		LeanTween.moveLocal(_overruledDiagnolStripe1.gameObject, Vector3.zero, EFFECTS_TIME)
		.setDelay(DIAGONAL2_DELAY)
		.setUseEstimatedTime(true);

		LeanTween.moveLocal(_overruledDiagnolStripe2.gameObject, Vector3.zero, EFFECTS_TIME)
		.setOnComplete(DestroyAllChangeEmUpAnims)
		.setDelay(DIAGONAL2_DELAY)
		.setUseEstimatedTime(true);

		LeanTween.moveLocal(_overruledText.gameObject, Vector3.zero, animTime)
		.setUseEstimatedTime(true);
	}

	public void PlayRuleChangeAnim(BaseRuleChange ruleChange, Transform from, Color colour, float tweenTime) 
	{
		float RULE_CARD_FROM_Y = 0f;
		float RULE_CARD_FROM_MIN_Z = 1f;
		float RULE_CARD_FROM_SCALE_Z = 1f;

		// Starts the shared star-and-stripe effect and sets up its lists before the icon is
		// spawned.
		ChangeEmUpAnim();

		_ruleIcon = ((GameObject)Instantiate(
			_ruleIconPrefab.gameObject,
			from.position + Vector3.back,
			from.rotation
		)).GetComponent<RuleIcon>();
		_ruleIcon.transform.localScale = from.localScale;
		_ruleIcon.RuleChange = ruleChange;

		_ruleTextMesh.gameObject.SetActive (true);
		_ruleTextMesh.GetComponentInChildren<TextMesh>().text = Ralritor.Localisation.LocalisedText(ruleChange.Name);

		// The icon flies to the slot's x but a fixed y of 0 and z of 1. It scales to the slot's x
		// and y scale with z forced to 1.
		Vector3 tweenToPosition = _ruleCardTo.position;
		tweenToPosition.y = RULE_CARD_FROM_Y;
		tweenToPosition.z = RULE_CARD_FROM_MIN_Z;
		
		Vector3 scaleTo = _ruleCardTo.localScale;
		scaleTo.z = RULE_CARD_FROM_SCALE_Z;

		LeanTween.move(_ruleIcon.gameObject, tweenToPosition, tweenTime)
			.setOnComplete(RuleIconCardTweenComplete).useEstimatedTime = true;
		LeanTween.scale(_ruleIcon.gameObject, scaleTo, tweenTime)
			.setOnComplete(RuleIconCardTweenComplete).useEstimatedTime = true;
		// Schedules the same 0.05 s cleanup as ApplyRuleAnim. That cleanup hides the effect
		// objects just listed, including the rule text, and cancels the star spins.
		StartCoroutine(DestroyChangeEmUpAnimations());
	}

	/// <summary>
	/// The glow is enabled only when the card is not being overruled.
	/// </summary>
	void RuleIconCardTweenComplete() {
		// The overruled text's active state serves as the flag: PlayOverruledAnim turns it on, and
		// Reset turns it off.
		if (!_overruledText.activeSelf) {
			_cardGlow.SetActive (true);
		}
	}

	public void SetCardGloWActive(bool active) {
		_cardGlow.SetActive (active);
	}

	public void ChangeEmUpAnim() 
	{
		float STRIPE1_X = -50f;
		float STRIPE2_X = 50f;
		float TEXT_MESH_X = 50f;
		float LITTLE_STRIPE1_X = -50f;
		float LITTLE_STRIPE2_X = -50f;
		float ROTATION = 360f; 
		float ROTATION2 = -360f;
		float TIME_ANIMATION = 5f; 
		float TIME_ANIMATION_MOVE = 2f;
		float TIME_ANIMATION_DESTROY = 3.5f;

		Vector3 nextPositionStripe1 = _stripe1.transform.localPosition;
		nextPositionStripe1.x = STRIPE1_X;
		
		Vector3 nextPositionStripe2  = _stripe2.transform.localPosition;
		nextPositionStripe2.x = STRIPE2_X;
		
		Vector3 nextPositionTextMesh  = _ruleTextMesh.gameObject.transform.localPosition;
		nextPositionTextMesh.x = TEXT_MESH_X;
		
		Vector3 nextPositionLittleStripe1  = _littleStripe1.transform.localPosition;
		nextPositionLittleStripe1.x = LITTLE_STRIPE1_X;
		
		Vector3 nextPositionLittleStripe2  = _littleStripe2.transform.localPosition;
		nextPositionLittleStripe2.x = LITTLE_STRIPE2_X;

		// Every piece restarts from its local origin, so repeated calls animate from the same
		// place. Only x changes in the targets; y and z are kept.
		_stripe1.transform.localPosition = Vector3.zero;
		_stripe2.transform.localPosition = Vector3.zero;
		_littleStripe1.transform.localPosition = Vector3.zero;
		_littleStripe2.transform.localPosition = Vector3.zero;
		_ruleTextMesh.gameObject.transform.localPosition = Vector3.zero;

		_alphaLayer.SetActive(true);
		_yellowStar.SetActive(true);
		_orangeStar.SetActive(true);
		_stripe1.SetActive(true);
		_stripe2.SetActive(true);
		_littleStripe1.SetActive(true);
		_littleStripe2.SetActive(true);
		_ruleTextMesh.gameObject.SetActive(true);

		_animationObjects.Add(_cardGlow);
		_animationObjects.Add(_alphaLayer);
		_animationObjects.Add(_yellowStar);
		_animationObjects.Add(_orangeStar);
		_animationObjects.Add(_cardGlow);
		_animationObjects.Add(_stripe1);
		_animationObjects.Add(_stripe2);
		_animationObjects.Add(_littleStripe1);
		_animationObjects.Add(_littleStripe2);
		_animationObjects.Add(_ruleTextMesh.gameObject);

		LTDescr star1 = LeanTween.rotateAround (_yellowStar.gameObject,Vector3.forward, ROTATION, TIME_ANIMATION)
			.setDestroyOnComplete(true)
			.setUseEstimatedTime (true);
		// Only the two star spins are stored, so they are the only tweens cancelled at cleanup.
		// The moves keep running on hidden objects.
		LTDescr star2 = LeanTween.rotateAround (_orangeStar.gameObject, Vector3.forward, ROTATION2, TIME_ANIMATION)
			.setDestroyOnComplete(true)
			.setUseEstimatedTime (true);

		_animationTweens.Add(star1);
		_animationTweens.Add(star2);

		// The targets are crossed: stripe 1 moves to x = 50 and stripe 2 to x = -50. The text also
		// heads to x = 50, but over the longer 3.5 s.
		LeanTween.moveLocal(_stripe1, nextPositionStripe2, TIME_ANIMATION_MOVE)
			.setUseEstimatedTime(true);
		LeanTween.moveLocal(_stripe2, nextPositionStripe1, TIME_ANIMATION_MOVE)
			.setUseEstimatedTime(true);
		LeanTween.moveLocal(_ruleTextMesh.gameObject,nextPositionStripe2, TIME_ANIMATION_DESTROY)
			.setUseEstimatedTime(true);
		LeanTween.moveLocal(_littleStripe1,nextPositionLittleStripe1, TIME_ANIMATION_MOVE)
			.setUseEstimatedTime(true);
		LeanTween.moveLocal(_littleStripe2,nextPositionLittleStripe2, TIME_ANIMATION_MOVE)
			.setUseEstimatedTime(true);
	}

	IEnumerator DestroyChangeEmUpAnimations(){
		yield return new WaitForSeconds(0.05f);
		DestroyAllChangeEmUpAnims();
	}

	void DestroyAllChangeEmUpAnims() {
		for(int i = 0; i < _animationObjects.Count; i ++) {
			// The casts hold because both effect methods add only GameObjects and LTDescr values.
			GameObject item = (GameObject) _animationObjects[i];
			item.SetActive(false);
		}

		for(int j = 0; j < _animationTweens.Count; j ++) {
			LTDescr item = (LTDescr) _animationTweens[j];
			item.cancel ();
		}

		// Objects are hidden, not destroyed, so the next effect can reactivate them. Emptying the
		// lists stops a later cleanup from touching them again.
		_animationObjects.Clear();
		_animationTweens.Clear();
	}
}
