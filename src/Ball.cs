/*
 * A physics ball that players pick up by overlapping its trigger while it is loose. CaptureBy
 * parents it to the player's hand, makes it kinematic, records the last toucher and raises
 * OnCaptured. ReleaseToWorld puts it back under the round storage and remembers the releaser, who
 * cannot grab it again until their collider leaves the trigger.
 */
using UnityEngine;

public class Ball : MonoBehaviour
{
    public delegate void OnCapturedHandler(PlayerCharacter playerCharacter);

    private PlayerCharacter _previousHolder;
    private PlayerCharacter _lastTouchedBy;

    public float MovementModifier = 0.75f;

    public event OnCapturedHandler OnCaptured;

    public bool IsCaptured { get; set; }

    public PlayerCharacter Holder { get; set; }

    public GameObject HolderObject { get; set; }

    public PlayerCharacter LastTouchedBy
    {
        get { return this._lastTouchedBy; }
    }

    [RPC]
    public void SetupBall(Vector3 position)
    {
        this.transform.parent = ManualSingleton<GameplayManager>.Instance.RoundObjectStorage;
        this.transform.position = position;
    }

    public void CaptureBy(PlayerCharacter player)
    {
        // A fresh capture ends any re-grab block left by an earlier release.
        this._previousHolder = null;

        this.IsCaptured = true;
        this.HolderObject = player.gameObject;
        this.Holder = player;
        this.transform.parent = this.Holder.HandTransform;
        // A ball caught in flight stops simulating, so it stays in the hand.
        this.rigidbody.isKinematic = true;
        this._lastTouchedBy = player;

        if (this.OnCaptured != null)
        {
            this.OnCaptured(this.Holder);
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player") && !this.IsCaptured)
        {
            PlayerCharacter playerCharacter = other.GetComponent<PlayerCharacter>();

            // The releasing player is skipped while they still overlap, so a drop or throw isn't
            // caught straight back; OnTriggerExit lifts the block.
            if (playerCharacter == this._previousHolder)
            {
                return;
            }

            CaptureBy(playerCharacter);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player") && !this.IsCaptured)
        {
            PlayerCharacter playerCharacter = other.GetComponent<PlayerCharacter>();

            if (playerCharacter == this._previousHolder)
            {
                this._previousHolder = null;
            }
        }
    }

    void Update()
    {
        // A loose ball that has come to rest is frozen, and no code in this class turns its
        // physics back on.
        if (!rigidbody.isKinematic && rigidbody.IsSleeping())
        {
            rigidbody.isKinematic = true;
        }
    }

    public void SyncPosition()
    {
        // Snaps the ball onto the hand transform it was parented to in CaptureBy.
        this.transform.localPosition = Vector3.zero;
        this.transform.localRotation = Quaternion.identity;
    }

    public void ReleaseToWorld()
    {
        this.transform.parent = ManualSingleton<GameplayManager>.Instance.RoundObjectStorage;

        this._previousHolder = Holder;
        this.IsCaptured = false;
        Holder = null;
        HolderObject = null;
    }
}
