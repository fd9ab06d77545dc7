/*
 * Holds the three ability-disable countdown timers assigned in the Unity inspector and exposes
 * them read-only; GameplayManager finds this component in the scene and takes its timers when
 * created.
 */
using UnityEngine;


public class GameplayTimers : MonoBehaviour
{
    // Timers
    [SerializeField]
    private CountdownTimer _doubleJumpDisabledTimer;

    [SerializeField]
    private CountdownTimer _rangedDisabledTimer;

    [SerializeField]
    private CountdownTimer _meleeDisabledTimer;

    public CountdownTimer DoubleJumpDisabledTimer 
	{ 
		get 
		{ 
			return _doubleJumpDisabledTimer; 
		} 
	}
    public CountdownTimer RangedDisabledTimer 
	{ 
		get 
		{ 
			return _rangedDisabledTimer; 
		} 
	}
    public CountdownTimer MeleeDisabledTimer 
	{ 
		get
		{ 
			return _meleeDisabledTimer; 
		} 
	}
}
