/*
 * Detects a player's character entering this trigger, plays a hit sound and reports that
 * character's Player to event subscribers; two RPCs let the network move it, one first reparenting
 * it under the round's storage object.
 */
using UnityEngine;

public class RaceCheckpoint : MonoBehaviour {
    [SerializeField]
    private Transform view;

    public delegate void OnCheckpointReachedHandler(Player player);

    public event OnCheckpointReachedHandler OnCheckpointReached;

    void OnTriggerEnter(Collider other) {
        if (other.CompareTag("Player")) {
            var character = other.GetComponent<PlayerCharacter>();
            if (character != null) {
                SoundManager.Instance.Play("RaceCheckpointHit", SoundManager.Channel.FX);
                // With no subscribers the event is null, so the sound still plays but nothing is
                // reported.
                if (OnCheckpointReached != null)
                    OnCheckpointReached(character.Player);
            }
        }
    }

    void LateUpdate() {
    }

    [RPC]
    void ParentToStorage(Vector3 position) {
        transform.parent = GameplayManager.Instance.RoundObjectStorage;
        transform.position = position;
    }

    [RPC]
    void SetPosition(Vector3 position) {
        transform.position = position;
    }
}
