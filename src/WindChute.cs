/*
 * For each OnTriggerStay call from a player-tagged collider without a rigidbody, adds this
 * object's up direction times _windForce to that player's CharacterMovement external force.
 */
using UnityEngine;

public class WindChute : MonoBehaviour
{
    [SerializeField]
    private float _windForce = 3f;

	void OnTriggerStay(Collider other)
    {
		if(other.attachedRigidbody == null && other.gameObject.CompareTag("Player"))
		{
			var character = other.gameObject.GetComponent<CharacterMovement>();
            character.ExternalForce += transform.rotation * Vector3.up * _windForce;	
		}
    }
}
