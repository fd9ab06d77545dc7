/*
 * A networked coin that the server moves with physics and clients follow by interpolation.
 * ParentToStoragePhysics launches it and starts position updates. The server sends those updates
 * to other peers at half the configured packet rate, and clients lerp toward each received
 * position over that interval. On the server, a player entering the trigger collects the coin
 * unless they are the recorded previous owner and haven't left yet. Collection spawns an effect,
 * plays a sound, tells the others by a buffered RPC, raises OnCollected and destroys the coin.
 */
using UnityEngine;

public class Coin : NetworkMonoBehaviour
{
    public delegate void OnCollectedHandler(PlayerCharacter playerCharacter);

    public OnCollectedHandler OnCollected;

    [SerializeField] private Transform meshTransform;
    [SerializeField] private PlayerCharacter previousOwner;

    private double _lastSendTime;
    private float _lastReceivedTime;
    private Vector3 _LHSTweenPosition;
    private Vector3 _RHSTweenPosition;
    private bool _updateCoinPosition;

    protected override void UpdateServer()
    {
        // Sends only after ParentToStoragePhysics has set _updateCoinPosition. Example: 10 packets
        // per second in config gives an interval of 2 / 10 = 0.2 s, so at most five position
        // updates a second.
        if (ManualSingleton<NetworkManager>.Instance.isOnline && this._updateCoinPosition && Network.time >= this._lastSendTime + 2f / ManualSingleton<Config>.Instance.NetworkSettings.packetsSendPersecond)
        {
            this._lastSendTime = Network.time;
            networkView.RPC("RPCUpdateCoinTransform", RPCMode.Others, this.transform.position );
        }

        if (this.rigidbody && !this.rigidbody.isKinematic && this.rigidbody.IsSleeping())
        {
            this.rigidbody.isKinematic = true;
        }
    }

    protected override void UpdateClient()
    {
        if (this._updateCoinPosition)
        {
            // interpolate position
            double interpolationTimeRatio = (Time.time - this._lastReceivedTime) / (2f / ManualSingleton<Config>.Instance.NetworkSettings.packetsSendPersecond);
            
            // The ratio runs from 0 to 1 across one send interval after a packet: 0.1 s into a 0.2
            // s interval it is 0.5, halfway. Vector3.Lerp clamps t, so past 1 the coin rests at
            // the received position until the next packet.
            Vector3 tweenPosition = Vector3.Lerp(this._LHSTweenPosition, this._RHSTweenPosition, (float) interpolationTimeRatio);
            this.transform.position = tweenPosition;
        }
    }

    protected override void OnTriggerEnterServer(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // The player who dropped the coin can't collect it again until OnTriggerExitServer
            // sees them leave.
            if (this.previousOwner != null && this.previousOwner.collider == other)
            {
                return;
            }

            ManualSingleton<PrefabFactory>.Instance.SpawnLocal("CoinPickUp", transform.position, Quaternion.identity, null);

            // The Coin is always here when it is collected, no need to check if it should make a sound
            ManualSingleton<SoundManager>.Instance.Play("CoinPickup", SoundManager.Channel.FX, SoundManager.PlaybackFlags.None);
            
            if (ManualSingleton<NetworkManager>.Instance.isOnline)
            {
                networkView.RPC("RPCCollectCoin", RPCMode.OthersBuffered);
            }
            
            if (this.OnCollected != null)
            {
                this.OnCollected.Invoke(other.GetComponent<PlayerCharacter>());
            }

            // Destruction comes last, after OnCollected has already been given the collecting
            // player.
            if (ManualSingleton<NetworkManager>.Instance.isOnline)
            {
                Network.Destroy(this.gameObject);
            }
            else
            {
                Destroy(this.gameObject);
            }
        }
    }

    protected override void OnTriggerExitServer(Collider other)
    {
        if (this.previousOwner != null && other.collider == this.previousOwner.collider)
        {
            this.previousOwner = null;
        }
    }

    public void ParentToStoragePhysics(Vector3 force, PlayerCharacter previousOwner)
    {
        // Set its position to the same as when it was killed
        Vector3 coinPosition = this.transform.position;

        // The world position read before reparenting is written back afterwards, keeping the coin
        // where it was.
        this.transform.parent = ManualSingleton<GameplayManager>.Instance.RoundObjectStorage;
        this.transform.position = coinPosition;
        this.previousOwner = previousOwner;
        this._updateCoinPosition = true;

        // Physics takes over, with force used directly as the starting velocity; UpdateServer
        // makes the coin kinematic again once it sleeps.
        this.rigidbody.isKinematic = false;
        this.rigidbody.velocity = force;
    }

    protected override void UpdateAll()
    {
        this.meshTransform.Rotate(0, 180 * Time.deltaTime, 0);
    }

    [RPC]
    private void RPCUpdateCoinTransform(Vector3 position)
    {
        this._lastReceivedTime = Time.time;
        // Each tween starts from the position currently shown rather than from the previous
        // packet, so a late packet causes no jump.
        this._LHSTweenPosition = this.transform.position;
        this._RHSTweenPosition = position;
        this._updateCoinPosition = true;
    }

    [RPC]
    private void RPCCollectCoin()
    {
        ManualSingleton<PrefabFactory>.Instance.SpawnLocal("CoinPickUp", transform.position, Quaternion.identity, null);
        ManualSingleton<SoundManager>.Instance.Play("CoinPickup", SoundManager.Channel.FX, SoundManager.PlaybackFlags.None);
    }

    [RPC]
    public void ParentToStorage()
    {
        // Set its position to the same as when it was killed
        Vector3 coinPosition = this.transform.position;

        this.transform.parent = ManualSingleton<GameplayManager>.Instance.RoundObjectStorage;
        this.transform.position = coinPosition;
    }
}
