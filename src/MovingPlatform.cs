/*
 * Moves the platform around its serialized waypoints in an endless loop with LeanTween. Initialise
 * starts the first leg, and each leg's completion callback starts the next one.
 */
using UnityEngine;
using System;

public class MovingPlatform : LevelEntity 
{
	[Serializable]
	public class Waypoint
	{
		public Vector3       position;
		public float         duration;
		public float 		 delay;
		public LeanTweenType movementType = LeanTweenType.easeInBounce;
	}
	
	[SerializeField]
	private Waypoint[] _waypoints;

	private int _waypointIndex = 0;

	private void Move()
	{
		var tween = LeanTween.move(this.gameObject, _waypoints[_waypointIndex].position, _waypoints[_waypointIndex].duration);
		tween.setDelay(_waypoints[_waypointIndex].delay);
		tween.tweenType = _waypoints[_waypointIndex].movementType;
		
		tween.onComplete = () => {
			Move();
		};
		
		tween.hasPhysics = true;

		// The index advances after the tween is set up, so with three waypoints the legs run 0, 1,
		// 2, 0, and so on, wrapping below.
		_waypointIndex++;
		
		if(_waypointIndex >= _waypoints.Length)
			_waypointIndex = 0;
	}
	
	#region LevelEntity implementation
	public override void Initialise ()
	{
		base.Initialise();
		Move();
	}
	#endregion	
}
