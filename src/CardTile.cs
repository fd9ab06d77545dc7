/*
 * A match-setting tile that scales to 1.05 and turns its labels yellow while highlighted; Select
 * and Deselect step _valueIndex forward or back through _possibleValues, wrapping at either end,
 * then call updateValue and SetDirty.
 */
using UnityEngine;

public class CardTile : MatchSettingTile {

	public BaseRuleChange RuleChange {
		get { return _ruleIcon.RuleChange; }
		set { _ruleIcon.RuleChange = value; }
	}

	[SerializeField]
	RuleIcon _ruleIcon;

	public override void Highlight ()
	{
		LeanTween.scale(this.gameObject, new Vector3(1.05f,1.05f,1.05f), 0.3f);
		ItemLabel.color = Color.yellow;
		if(_valueText)
		{
			_valueText.color = Color.yellow;
		}
	}
	
	public override void Unhighlight ()
	{
		LeanTween.scale(this.gameObject, Vector3.one, 0.2f);
		ItemLabel.color = Color.white;
		if(_valueText)
		{
			_valueText.color = Color.white;
		}	
	}
	
	public override void Select()
	{
		_valueIndex++;
		// With three values, index 2 wraps to 0 here, and Deselect wraps 0 back to 2.
		if(_valueIndex>=_possibleValues.Length)
			_valueIndex = 0;
		updateValue();
		
		SetDirty ();
	}

	public override void Deselect ()
	{
		_valueIndex--;

		if(_valueIndex < 0)
			_valueIndex = _possibleValues.Length - 1;
		updateValue();
		
		SetDirty ();
	}
	
}
