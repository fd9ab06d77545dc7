/*
 * Lets a CharacterController pass through platforms on the jumpable layer. Hitting one from above
 * center height, or touching it from below center while down and jump are pressed, makes physics
 * ignore that collider. Update restores collision once the controller is fully above it while
 * rising, or fully below it while falling and enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterLevelCollision : MonoBehaviour {

	[SerializeField]
	LayerMask	_jumapableLayer;

	CharacterController		_characterController;
	List< Collider >	_ignoredColliders = new List< Collider >();

	// Use this for initialization
	void Start () {
		_characterController = gameObject.GetComponent<CharacterController>();
	}
	
	// Update is called once per frame
	void Update () {
		// remove any ignored colliders when we reach their height
		for ( int i = 0; i < _ignoredColliders.Count; i++ )
		{
			Collider collider = _ignoredColliders[i];
			// Checks whether the controller has cleared the platform in its direction of travel,
			// so collision returns only when it can no longer clip into the platform.
			if((_characterController.bounds.min.y > collider.bounds.max.y && _characterController.velocity.y > 0) 
				|| _characterController.bounds.max.y < collider.bounds.min.y && (_characterController.velocity.y < 0 && _characterController.enabled))
			{
				Physics.IgnoreCollision(this.collider, collider, false);
				_ignoredColliders.Remove(collider);
			}
		}
	}


	void OnControllerColliderHit( ControllerColliderHit hit )
	{
		if( _characterController )
		{
			int		hitLayer = 1 << hit.gameObject.layer;
			
			// Compares a single-layer bit with the whole mask, so this matches only when the mask
			// holds exactly that layer.
			if( hitLayer == _jumapableLayer )
			{
				// ignore colliders while moving upwards
				if(hit.point.y >= _characterController.bounds.center.y && !_ignoredColliders.Contains(hit.collider))
				{
					// FEATURE Multiple Colliders
					Physics.IgnoreCollision(this.collider, hit.collider);
					_ignoredColliders.Add(hit.collider);
				}
				
				// DROP PLATFORM
				if( hit.point.y <= _characterController.bounds.center.y && hitLayer == _jumapableLayer 
					&& GetComponent< CharacterMovement >().DownAndJumpPressed && !_ignoredColliders.Contains(hit.collider) )
				{
					Physics.IgnoreCollision( this.collider, hit.collider );
					_ignoredColliders.Add( hit.collider );
				}
			}
		}
	}
}
