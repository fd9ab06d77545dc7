/*
 * Shows the match's active rules as icons, together with a point value text and a game-time bar
 * and rotor. Each frame, Update drives the game-time gauge from GameplayManager and fills the
 * progress bars of timed icons. When the ranged icon's timer stops, it is flipped back to a
 * default rule; any other expired icon is destroyed. AddToUI places each newly arrived rule icon
 * by its category: it replaces a matching icon, fills an empty slot, swaps the game type or score
 * icon, or resets everything to defaults. _ruleIcons is the shared record of shown icons, and
 * Update, AddToUI, SetStartingRules and the mode-lock coroutine all edit it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MatchStatusUI : MonoBehaviour
{
	[SerializeField]
	private TextMesh _pointValueText;
    
	[SerializeField]
	private UIProgressBar _gameTimeBar;
    
	[SerializeField]
	private Transform _rulesTrans;
    
	[SerializeField]
	private RuleIcon _gameTypeIcon;
    
	[SerializeField]
	private RuleIcon _respawnTimeIcon;
    
	[SerializeField]
	private RuleIcon _rangedIcon;
    
	[SerializeField]
	private RuleIcon _scoreIcon;
    
	[SerializeField]
	private Color _colour;
    
	/// <summary>
	/// Icons currently counted as shown. Update removes expired ones, AddToUI adds or replaces
	/// entries, and the Reset category rebuilds it.
	/// </summary>
	[SerializeField]
	private List<RuleIcon> _ruleIcons = new List<RuleIcon>();
    
	/// <summary>
	/// Slot transforms for Permanent rules; a new Permanent icon is parented to the first slot that
	/// has no children.
	/// </summary>
	[SerializeField]
	private List<Transform> _ruleParents = new List<Transform>();
    
	/// <summary>
	/// Horizontal spacing per list index from _rulesTrans, e.g. index 2 with 1.4 lands 2.8 to the
	/// right. Start overwrites it from Config when Config exists.
	/// </summary>
	[SerializeField]
	private float _offset= 1.4f;
    
	/// <summary>
	/// Scale used by the final tween in AddToUI; Start may overwrite it from Config.
	/// </summary>
	[SerializeField]
	private float _iconScale = .5f;
    
	[SerializeField]
	private Transform _gameTypeIconDestination;
    
	[SerializeField]
	private Transform _gameTimeRotor;

    /// <summary>
    /// AddToUI can re-point _pointValueText to a new score icon's text mesh, so this transform
    /// changes after a non-consumable score rule arrives.
    /// </summary>
    public Transform ScoreDestination
    {
        get
        {
            return _pointValueText.transform;
        }
    }

	/// <summary>
	/// Config values replace the inspector values only when the Config singleton exists; otherwise
	/// the serialized defaults stay.
	/// </summary>
	void Start()
	{
		if(ManualSingleton<Config>.Exists())
		{
			_offset = Config.Instance.GamePlaySettings.ActiveRuleIconsPositionOffset;
			_iconScale = Config.Instance.GamePlaySettings.ActiveRuleIconsScale;
		}
	}

	void Update() 
	{
		if(ManualSingleton<GameplayManager>.Exists())
		{
			setGameTypeTimeRemaining(ManualSingleton<GameplayManager>.Instance.GetGameTypeRemaining());
			
			// The Timer check is true only while a timer is attached, so icons without one are
			// left untouched.
			if(_rangedIcon.Timer)
            {
                _rangedIcon.ProgressBar.gameObject.SetActive(true);
				// Fill is remaining over initial time, e.g. 3 of 6 seconds gives 0.5, falling to 0
				// as the timer runs down.
				_rangedIcon.ProgressBar.Progress = _rangedIcon.Timer.timeRemaining/_rangedIcon.Timer.initialTime;
				// The timer is cleared before the flip starts, so this branch fires once and not
				// on every frame the coroutine runs. The icon is kept and flipped to a fresh rule
				// built from the current ranged cooldown.
				if(_rangedIcon.Timer.isStarted == false)
				{
                    _rangedIcon.Timer = null;
					string handle = string.Format("RangedCooldown{0}",ManualSingleton<GameplayManager>.Instance.RangedAttackCooldown );
                    BaseRuleChange resetRangedTimer = RuleChangeFactory.CreateRuleChange(handle);
                    StartCoroutine(FlipAndSet(_rangedIcon, 0.2f, resetRangedTimer));
                    _rangedIcon.ProgressBar.gameObject.SetActive(false);
				}
			}
			// If _rangedIcon is also in this list, its Timer was already cleared above, so this
			// loop does not destroy it in the same frame.
			for(int i = 0; i < _ruleIcons.Count; i++)
			{
				if(_ruleIcons[i].Timer)
				{
					_ruleIcons[i].ProgressBar.gameObject.SetActive(true);
					_ruleIcons[i].ProgressBar.Progress = _ruleIcons[i].Timer.timeRemaining/_ruleIcons[i].Timer.initialTime;
					if(_ruleIcons[i].Timer.isStarted == false)
					{
						_ruleIcons[i].ProgressBar.gameObject.SetActive(false);
						Destroy(_ruleIcons[i].gameObject);
						_ruleIcons.Remove(_ruleIcons[i]);
                        if (_ruleIcons.Count == 0)
                        {
                            break;
                        }
						// Removal shifts the next icon into slot i, so stepping back keeps it from
						// being skipped.
						i--;
					}
				}
			}
		}
	} 

    /// <summary>
    /// Turns the icon edge-on to 180 degrees over half of flipTime, swaps its rule while it is
    /// turned away, then completes the turn to 360. For example, flipTime 0.2 gives two 0.1 s
    /// halves, and the first wait also includes delay. The swap also hides the progress bar and
    /// drops the timer.
    /// </summary>
    IEnumerator FlipAndSet(RuleIcon ruleIcon, float flipTime, BaseRuleChange setTo, float delay = 0)
    {
        float turnTime = flipTime / 2.0f;
        LeanTween.rotateY(ruleIcon.gameObject, 180, turnTime).delay = delay;

        yield return StartCoroutine(WaitForRealTimeSeconds(turnTime + delay));

        ruleIcon.RuleChange = setTo;
        ruleIcon.ProgressBar.gameObject.SetActive(false);
        ruleIcon.Timer = null;

        LeanTween.rotateY(ruleIcon.gameObject, 360, turnTime);

        yield return StartCoroutine(WaitForRealTimeSeconds(turnTime));
    }

    /// <summary>
    /// Same two-half turn as FlipAndSet, but the icon's rule is left unchanged.
    /// </summary>
    IEnumerator Flip(RuleIcon ruleIcon, float flipTime, float delay = 0)
    {
        float turnTime = flipTime / 2.0f;
        LeanTween.rotateY(ruleIcon.gameObject, 180, turnTime).delay = delay;

        yield return StartCoroutine(WaitForRealTimeSeconds(turnTime + delay));

        LeanTween.rotateY(ruleIcon.gameObject, 360, turnTime);

        yield return StartCoroutine(WaitForRealTimeSeconds(turnTime));
    }

    /// <summary>
    /// Polls real time each frame, so the wait is unaffected by Time.timeScale. A duration of zero
    /// or less ends without yielding.
    /// </summary>
    private IEnumerator WaitForRealTimeSeconds(float duration)
    {
        float startTime = Time.realtimeSinceStartup;
        while(Time.realtimeSinceStartup < startTime + duration)
        {
            yield return 0;
        }
    }

	/// <summary>
	/// If an icon with the same rule type is already listed, the old one is pushed 1 back on z and
	/// destroyed after animTime. The new icon takes its list slot and returns the old position.
	/// Otherwise the new icon is appended, and the position is worked out from the count before
	/// adding, e.g. 3 icons with offset 1.4 give 4.2 right of _rulesTrans.
	/// </summary>
	private Vector3 addOrReplaceIcon(RuleIcon ruleIcon, float animTime)
	{
        Vector3 position;
        for (int i = 0; i < _ruleIcons.Count; i++)
		{
            if (ruleIcon.RuleChange.GetType().Equals(_ruleIcons[i].RuleChange.GetType()))
			{
				position = _ruleIcons[i].transform.position;
				_ruleIcons[i].transform.position += new Vector3(0, 0, 1.0f);
				Destroy(_ruleIcons[i].gameObject, animTime);
				_ruleIcons[i] = ruleIcon;
                return position;
			}
		}
        position = _rulesTrans.position + new Vector3(_ruleIcons.Count*_offset, 0, 0);
		_ruleIcons.Add(ruleIcon);
        return position;
	}
	/// <summary>
	/// Mathf.Lerp clamps its input, so 0 gives -90 degrees, 0.5 gives 0 and 1 gives 90 on the
	/// rotor, with anything outside 0 to 1 pinned to the ends.
	/// </summary>
	private void setGameTypeTimeRemaining(float percentage)
	{
		_gameTimeBar.Progress = percentage;
		float angle = Mathf.Lerp(-90.0f, 90.0f, percentage);
		_gameTimeRotor.eulerAngles = new Vector3(0, 0, angle) ;
	}
	/// <summary>
	/// Builds fresh rules from GameplayManager's respawn time and ranged cooldown. The Contains
	/// checks keep repeated calls from listing the same icon twice. The score icon is set to a
	/// fixed 5 and is not added to the list.
	/// </summary>
	public void SetStartingRules()
	{
        _respawnTimeIcon.RuleChange = RuleChangeFactory.CreateRuleChange(
            string.Format("Respawn{0}", ManualSingleton<GameplayManager>.Instance.RespawnTime));
		if(!_ruleIcons.Contains(_respawnTimeIcon))
		{
			_ruleIcons.Add(_respawnTimeIcon);
		}

        _rangedIcon.RuleChange = RuleChangeFactory.CreateRuleChange(
            string.Format("RangedCooldown{0}", ManualSingleton<GameplayManager>.Instance.RangedAttackCooldown));
		if(!_ruleIcons.Contains(_rangedIcon))
        {
            _ruleIcons.Add(_rangedIcon);
        }

        _scoreIcon.RuleChange = RuleChangeFactory.CreateRuleChange(
            string.Format("SetPointValue{0}", 5));
	}
	public void SetPointValue(int number)
	{
		_pointValueText.text = number.ToString();
	}
	/// <summary>
	/// Every path either takes ownership of ruleIcon by listing or assigning it, or schedules its
	/// destruction. The category switch decides which.
	/// </summary>
	public void AddToUI(RuleIcon ruleIcon, float animTime)
	{
        Vector3 position = Vector3.zero;
		float scale = _iconScale;
        // Turning teams off removes the shown teams icon instead of adding one: it fades over half
        // of animTime, the later icons slide left one slot after that half, and the arriving icon
        // slides 40 units right and is destroyed. A teams-on icon continues into the category
        // switch.
        if(ruleIcon.RuleChange is TeamsOnOff)
		{
            TeamsOnOff teamsOnOff = ruleIcon.RuleChange as TeamsOnOff;
			if(teamsOnOff.IsTurnTeamsOn == false)
			{
                int index = -1;
				for(int i=0; i<_ruleIcons.Count; i++)
				{
                    if(_ruleIcons[i].RuleChange is TeamsOnOff)
					{
						index = i;
						break;
					}
				}
				if(index >=0)
				{
					Destroy(_ruleIcons[index].gameObject, animTime*0.5f);
					foreach(Renderer r in _ruleIcons[index].GetComponentsInChildren<Renderer>())
					{
						LeanTween.alpha(r.gameObject, 0, animTime*0.5f);
					}
					_ruleIcons.RemoveAt(index);
					// Each icon after the removed one moves to its new index, e.g. removing index
					// 1 of 4 sends the old entries 2 and 3 to slots 1 and 2.
					for(int i=index; i<_ruleIcons.Count; i++)
					{
						LTDescr moveTween = LeanTween.move(_ruleIcons[i].gameObject, _rulesTrans.position + new Vector3(i*_offset, 0, 0), animTime);
						moveTween.useEstimatedTime = true;
						moveTween.delay = animTime*0.5f;
					}
				}
				LeanTween.move(ruleIcon.gameObject, ruleIcon.transform.position + new Vector3(40, 0, 0), animTime).useEstimatedTime = true;
				Destroy(ruleIcon.gameObject, animTime);
				return;
			}
		}
		switch(ruleIcon.RuleChange.RuleType) // Group together all rules that perform the same function and replace exsisting one. i.e. setspawn+ON, setspawn+OFF
		{
			case RuleCatagory.Permanent:
				bool replaced = false;
                for (int i = 0; i < _ruleIcons.Count; i++)
				{	
                    System.Type ruleIconType = ruleIcon.RuleChange.GetType();
					// A cooldown change arriving while ranged attacks are switched off is
					// absorbed. The new icon animates onto the off icon and is destroyed, leaving
					// the list unchanged.
					if(ruleIconType.Equals(typeof(SetRangedCooldown)) && _ruleIcons[i].RuleChange is RangedOnOff)
					{
                        Destroy(ruleIcon.gameObject, animTime);
						
						ruleIcon.transform.parent = _ruleIcons[i].transform.parent;
						LeanTween.moveLocal(ruleIcon.gameObject, new Vector3(0,0,-2), animTime).useEstimatedTime = true;
                        LeanTween.scale(ruleIcon.gameObject, Vector3.one, animTime).useEstimatedTime = true;

                        return;
					}
                    else if (ruleIconType.Equals(_ruleIcons[i].RuleChange.GetType()) ||
                             (ruleIconType.Equals(typeof(RangedOnOff)) && _ruleIcons[i].RuleChange is SetRangedCooldown))
					{
                        // The arriving icon takes over the old icon's parent and list slot. The
                        // named fields are re-pointed so Update and the Reset category act on the
                        // new object.
                        Destroy(_ruleIcons[i].gameObject, animTime);
                        ruleIcon.transform.parent = _ruleIcons[i].transform.parent;
                        _ruleIcons[i] = ruleIcon;

                        if (ruleIconType == typeof (SetSpawnTime))
                        {
                            _respawnTimeIcon = ruleIcon;
                        }
                        if (ruleIconType == typeof(SetRangedCooldown) || ruleIconType == typeof(RangedOnOff))
                        {
                            _rangedIcon = ruleIcon;
                        }
                        LeanTween.moveLocal(ruleIcon.gameObject, Vector3.zero, animTime).useEstimatedTime = true;
                        LeanTween.scale(ruleIcon.gameObject, Vector3.one, animTime).useEstimatedTime = true;
                        replaced = true;
                        return;
					}
				}
				
				// No matching icon was found, so the icon goes to the first empty slot. If every
				// slot is occupied, control breaks out and the final tween sends it toward the
				// world origin without listing it.
				if(replaced == false)
				{
					for(int i=0;i < _ruleParents.Count; i++)
					{
						if(_ruleParents[i].childCount <= 0)
						{

                            ruleIcon.transform.parent = _ruleParents[i];
							position = Vector3.zero;
                            _ruleIcons.Add(ruleIcon);
                            LeanTween.moveLocal(ruleIcon.gameObject, position, animTime).useEstimatedTime = true;
                            LeanTween.scale(ruleIcon.gameObject, Vector3.one, animTime).useEstimatedTime = true;
							return;
						}
					}
				}
				
                break;
			case RuleCatagory.GameType:  
                // The game type icon is not kept in _ruleIcons; it only replaces _gameTypeIcon and
                // is shown at full scale.
                ruleIcon.transform.parent = _gameTypeIconDestination;
				position = Vector3.zero;
				scale = 1.0f;
                Destroy(_gameTypeIcon.gameObject, animTime);
                _gameTypeIcon = ruleIcon;

                LeanTween.moveLocal(ruleIcon.gameObject, position, animTime).useEstimatedTime = true;
                LeanTween.scale(ruleIcon.gameObject, new Vector3(scale, scale, 1), animTime).useEstimatedTime = true;
                return;
            case RuleCatagory.Score: 
				// A non-consumable score rule becomes the new score icon, and the point text
				// follows its text mesh. A consumable one only refreshes the number from
				// GameplayManager and is destroyed.
				if(HasRuleFlag(ruleIcon.RuleChange, RuleFlags.Score) && !HasRuleFlag(ruleIcon.RuleChange, RuleFlags.Consumable))
				{
                    Destroy(_scoreIcon.gameObject, animTime);
                    ruleIcon.transform.parent = _scoreIcon.transform.parent;
					_scoreIcon = ruleIcon;
					_pointValueText = _scoreIcon.ValueTextMesh;
                    LeanTween.moveLocal(ruleIcon.gameObject, Vector3.zero, animTime).useEstimatedTime = true;
                    LeanTween.scale(ruleIcon.gameObject, Vector3.one, animTime).useEstimatedTime = true;
                    return;
				}
				else
				{
					SetPointValue(GameplayManager.Instance.PointValue);
                    Destroy(ruleIcon.gameObject, animTime);
				}
				break;
			case RuleCatagory.Overrule:
                Destroy(ruleIcon.gameObject, animTime);
                break;
            case RuleCatagory.Reset:
                // Every flip below uses half of animTime.
                float duration = animTime * 0.5f;
                float delay = duration/Mathf.Max(_ruleIcons.Count, 1);
				for(int i = 0; i < _ruleIcons.Count; i++)
				{
                    System.Type ruleIconType = _ruleIcons[i].RuleChange.GetType();
					// Icons of the respawn and ranged rule types are kept here because
					// _respawnTimeIcon and _rangedIcon are re-added below and flipped back to
					// their defaults.
					if(ruleIconType == typeof(SetRangedCooldown) || 
						ruleIconType == typeof(SetSpawnTime) ||
						ruleIconType == typeof(RangedOnOff))
						continue;

                    Destroy(_ruleIcons[i].gameObject);
				}
                Destroy(ruleIcon.gameObject, animTime*0.15F);
			
				_ruleIcons.Clear();
				string handle = string.Format("Respawn{0}",
                                              ManualSingleton<GameplayManager>.Instance.RespawnTime);
                BaseRuleChange resetSpawn = RuleChangeFactory.CreateRuleChange(handle);
                StartCoroutine(FlipAndSet(_respawnTimeIcon, duration, resetSpawn));
                _ruleIcons.Add(_respawnTimeIcon);

                handle = string.Format("RangedCooldown{0}",
                                              ManualSingleton<GameplayManager>.Instance.RangedAttackCooldown);
                BaseRuleChange resetRanged = RuleChangeFactory.CreateRuleChange(handle);
                StartCoroutine(FlipAndSet(_rangedIcon, duration, resetRanged));
                _ruleIcons.Add(_rangedIcon);

                handle = string.Format("SetPointValue{0}",ManualSingleton<GameplayManager>.Instance.PointValue);
                BaseRuleChange resetScore = RuleChangeFactory.CreateRuleChange(handle);
                StartCoroutine(FlipAndSet(_scoreIcon, duration, resetScore));
				return;
		}

        // Reached by Overrule, consumable score, teams-on and Permanent rules with no free slot.
        // On all of these, position is still Vector3.zero, so the tween is in world space toward
        // the origin.
        LeanTween.move(ruleIcon.gameObject, position, animTime).useEstimatedTime = true; 
        LeanTween.scale(ruleIcon.gameObject, new Vector3(scale, scale, 1), animTime).useEstimatedTime = true; 
    }
	/// <summary>
	/// Starts the lock animation for the first GameTypeRollover icon found, so at most one is
	/// handled per call.
	/// </summary>
	public void EndModeLock()
	{
		for(int i=0; i<_ruleIcons.Count; i++)
		{
			if(_ruleIcons[i].RuleChange is GameTypeRollover)
			{
				StartCoroutine(ModeLockTween(_ruleIcons[i].gameObject, i));
				break;
			}
		}
	}

	/// <summary>
	/// Every bit of flag must be set, e.g. flags Score|Consumable tested for Score gives true.
	/// </summary>
	private bool HasRuleFlag(BaseRuleChange ruleChange, RuleFlags flag)
	{
		return (ruleChange.RuleFlags & flag) == flag;
	}

	/// <summary>
	/// Moves the rollover icon onto the game type icon and removes it after 0.75 seconds. It is
	/// removed by its object, since the list may have shifted during that time.
	/// </summary>
	IEnumerator ModeLockTween(GameObject ruleIcon, int index)
	{
		Vector3 targetPosition = _gameTypeIcon.gameObject.transform.position;
        targetPosition.z = 1.0f;
		LeanTween.move(ruleIcon, targetPosition, 0.5f);
		LeanTween.scale(ruleIcon, new Vector3(1.15f, 1.15f, 1), 0.25f);
		// Unlike the flip helpers, this wait uses scaled time, so it does not advance while
		// Time.timeScale is zero.
		yield return new WaitForSeconds(0.75f);
		Destroy(ruleIcon);
		_ruleIcons.RemoveAll(icon => icon.gameObject == ruleIcon);
	}

	public RuleIcon GetGameTypeIcon()
	{
		return _gameTypeIcon;
	}
	/// <summary>
	/// Shows the game type icon enlarged to 5.5 and lowered, then after 1.5 s tweens it back to its
	/// local origin and unit scale over 0.2 s. It starts the match after 1.8 s of scaled time, so
	/// it must be run as a coroutine.
	/// </summary>
	public IEnumerator GameTypeRuleIconStartingPosition()
	{
		// Intial Animation if gametype
		Vector3 gameTypeIconStartingPosition = _gameTypeIcon.gameObject.transform.localPosition;
		Vector3 gameTypeIconNewPosition = gameTypeIconStartingPosition;
		gameTypeIconNewPosition.y = -19.670f;
		
		Vector3 gameTypeIconStartingScale = _gameTypeIcon.gameObject.transform.localScale;
		Vector3 gameTypeIconNewScale = gameTypeIconStartingScale;
		gameTypeIconNewScale.y = 5.5f;
		gameTypeIconNewScale.x = 5.5f;
		
		Quaternion gameTypeIconNewRotation = _gameTypeIcon.gameObject.transform.localRotation;
		gameTypeIconNewRotation.y = 0.0f;
		
		_gameTypeIcon.gameObject.transform.localPosition = gameTypeIconNewPosition;
		_gameTypeIcon.gameObject.transform.localScale = gameTypeIconNewScale;
		_gameTypeIcon.gameObject.transform.localRotation = gameTypeIconNewRotation;
		
		_gameTypeIcon.gameObject.SetActive(true);
		LeanTween.moveLocal(_gameTypeIcon.gameObject, Vector3.zero, .2f).delay = 1.5f;
		LeanTween.scale(_gameTypeIcon.gameObject, new Vector3(1.0f,1.0f,1.0f), .2f).delay = 1.5f;
		
		yield return new WaitForSeconds(1.8f);
		GameplayManager.Instance.StartMatch();	
	}

    /// <summary>
    /// Runs a fixed 0.5 s flip of the game type icon and swaps in the rule built from
    /// gameTypeHandle at the halfway point, when the icon is turned away.
    /// </summary>
    public IEnumerator SwitchGameTypes(string gameTypeHandle)
    {
        float animTime = 0.5f;

        LeanTween.rotateY(_gameTypeIcon.gameObject, 180, animTime / 2);
        yield return StartCoroutine(WaitForRealTimeSeconds(animTime/2));

        _gameTypeIcon.RuleChange = RuleChangeFactory.CreateRuleChange(gameTypeHandle);

        LeanTween.rotateY(_gameTypeIcon.gameObject, 360, animTime/2);

        yield return StartCoroutine(WaitForRealTimeSeconds(animTime / 2));
    }
}
