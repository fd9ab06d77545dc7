/*
 * Shows one rule change as an icon sprite, a tinted background and optional value text. Assigning
 * RuleChange rebuilds everything in updateIcon, which reads the sprite and category colour from
 * shared managers, resets any progress bar and sets the value text. A null rule clears the sprite
 * and uses emptyBackgroundColour.
 */
using UnityEngine;

public class RuleIcon : MonoBehaviour
{

	[SerializeField]
	SpriteRenderer _iconRenderer;
	[SerializeField]
	SpriteRenderer _backgroundRenderer;
	
	[SerializeField]
	TextMesh _valueTextMesh;

	BaseRuleChange _ruleChange = null;
	public CountdownTimer Timer;
	public UIProgressBar ProgressBar;
	public Color emptyBackgroundColour = Color.grey;
	public Color backgroundColour = Color.white;
  
	string _valueText;
	
	Color _backgroundTint = Color.grey;

	public BaseRuleChange RuleChange 
	{
		get { return _ruleChange; }
		set { 
			_ruleChange = value;
			updateIcon();
		}
	}

	public TextMesh ValueTextMesh
	{
		get { return _valueTextMesh; }
	}

	public Color BackgroundTint 
	{
		get { return _backgroundTint; }
		set {
			_backgroundTint = value;
			_backgroundRenderer.color = _backgroundTint;
		}
	}
	
	public string ValueText {
		get { return _valueText; }
		set {
			_valueText = value;
			// Null or empty text hides the text object instead of showing a blank.
			if (string.IsNullOrEmpty(_valueText)) {
				_valueTextMesh.gameObject.SetActive(false);
			} else {
				_valueTextMesh.gameObject.SetActive(true);
				_valueTextMesh.text = _valueText;
			}
		}
	}
	private void updateIcon() {
		if (_iconRenderer) {
			_iconRenderer.sprite = _ruleChange == null ? null : SpriteManager.Instance.GetSprite(_ruleChange.IconHandle);
		}

		if (_ruleChange != null) {
			BackgroundTint = Config.Instance.GetRuleCategoryColour(_ruleChange.RuleColourGroup);
		} else {
			BackgroundTint = emptyBackgroundColour;
		}

		if (ProgressBar) {
			ProgressBar.Progress = 0f;
		}

		ValueText = _ruleChange == null ? null : _ruleChange.ValueString();

		// ValueText is null only when the rule is null, so setupPresentation always has a rule. An
		// empty string still reaches it.
		if (ValueText != null) {
			setupPresentation();
		}
	}

	private void setupPresentation() {
		// An icon with no registered presentation keeps the text mesh's current offset, colour and
		// size.
		if (Config.Instance.HasRulePresentation(RuleChange.IconHandle)) {
			RulePresentation rp = Config.Instance.GetRulePresentation(RuleChange.IconHandle);
			ValueTextMesh.transform.localPosition = rp.TextOffset;
			ValueTextMesh.color = rp.TextColour;
			ValueTextMesh.characterSize = rp.TextCharacterSize;
		}
	}
}
