/*
 * Runs a carriable ball that the server and clients share. The server detects a player touching
 * it, parents it to that player's hand and tells other machines through a buffered RPC. Dropping
 * or throwing returns it to round storage. While nobody holds it, the server streams its position
 * at a fixed rate, and clients tween between the last two positions they received. ReleaseToWorld
 * records the releasing player in _previousHolder, which both the throw velocity and the server's
 * pickup check read. Offline play skips the RPCs and applies each step locally.
 */
using UnityEngine;

public class Oddball : NetworkMonoBehaviour
{
    public event OnCapturedHandler OnCaptured;

    #region The Lerp is just way easier to understand and see when its in another variable
    private bool _readyForDestroy;
    /// <summary>
    /// Set by ReleaseToWorld and cleared when that player leaves the trigger or someone else picks
    /// the ball up; while it is set, that player cannot recapture the ball.
    /// </summary>
    public PlayerCharacter _previousHolder;
    private double _lastSendTime = 0;
    private float _lastReceivedTime = 0;

    /// <summary>
    /// Start and end points of the client tween: where the ball was when the latest update arrived,
    /// and the position that update carried.
    /// </summary>
    private Vector3 _LHSTweenPosition, _RHSTweenPosition;
    #endregion

    #region Properties
    public bool ReadyForDestroy { set { this._readyForDestroy = value; } }

    public bool IsCaptured {get;set;}

    public PlayerCharacter Holder {get; set;}

    public GameObject HolderObject { get; set; }
    #endregion

    protected override void UpdateServer()
    {
        if (ManualSingleton<NetworkManager>.Instance.isOnline && Holder == null)
        {
            // Sends at most once every 2 / packetsSendPersecond seconds; at 20 packets per second
            // that is every 0.1 seconds.
            if (Network.time >= _lastSendTime + (2f / ManualSingleton<Config>.Instance.NetworkSettings.packetsSendPersecond))
            {
                this._lastSendTime = Network.time;
                this.networkView.RPC("RPCUpdateBagTransform", RPCMode.Others, transform.position);
            }
        }

        // Once a thrown ball comes to rest, making it kinematic stops simulating it until the next
        // throw turns physics back on.
        if (rigidbody.isKinematic == false && rigidbody.IsSleeping())
        {
            rigidbody.isKinematic = true;
        }
    }

    protected override void UpdateClient()
    {
        if (Holder == null && !IsCaptured)
        {
            // Fraction of the send interval elapsed since the last update: at 10 packets per
            // second the interval is 0.2 s, so 0.1 s after an update the ball is halfway.
            // Vector3.Lerp clamps values past 1, so the ball waits at the target if the next
            // packet is late.
            double lerpTime = (Time.time - this._lastReceivedTime) / (2f / ManualSingleton<Config>.Instance.NetworkSettings.packetsSendPersecond);
            Vector3 targetPosition = Vector3.Lerp(this._LHSTweenPosition, this._RHSTweenPosition, (float)lerpTime);
            transform.position = targetPosition;
        }
        else
        {
            // While held, the ball sits exactly on the hand it is parented to.
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
    }

    protected override void UpdateAll()
    {
        if (transform.localScale != Vector3.one || transform.parent.lossyScale != Vector3.one)
        {
            // Cancels the parent's world scale so the ball keeps unit size; a parent lossyScale of
            // (2, 2, 2) gives a local scale of (0.5, 0.5, 0.5). This reads transform.parent, so
            // the ball needs a parent once updates run.
            Vector3 scale = new Vector3(1 / transform.parent.lossyScale.x, 1 / transform.parent.lossyScale.y, 1 / transform.parent.lossyScale.z);
            transform.localScale = scale;
        }
    }

    #region RPCs
    [RPC]
    public void SetupOddball(Vector3 position)
    {
        this.transform.parent = ManualSingleton<GameplayManager>.Instance.RoundObjectStorage;
        this.transform.position = position;
    }

    [RPC]
    private void RPCUpdateBagTransform(Vector3 position)
    {
        this._lastReceivedTime = Time.time;
        // Starting the tween from the current position rather than the previous target avoids a
        // jump when an update arrives mid-tween.
        this._LHSTweenPosition = this.transform.position;
        this._RHSTweenPosition = position;
        // Clearing the flag lets UpdateClient resume tweening once Holder is also cleared.
        this.IsCaptured = false;
    }

    [RPC]
    private void RPCOdballCaptured(NetworkPlayer netPlayer, string name)
    {
        // Resolves the capturing character from the network player and name sent by
        // OnTriggerStayServer, then repeats the hand parenting locally.
        PlayerCharacter playerCharacter = ManualSingleton<GameplayManager>.Instance.GetPlayerCharacter(ManualSingleton<PlayerManager>.Instance.GetRemotePlayer(netPlayer, name));
        OddballCaptured(playerCharacter);
    }

    [RPC]
    private void RPCThrowOddball(Vector3 ballVelocity)
    {
        // Both tween ends equal the current position, so clients hold still until the server's
        // next position update.
        this._LHSTweenPosition = this.transform.position;
        this._RHSTweenPosition = this.transform.position;

        ManualSingleton<SoundManager>.Instance.Play("SwagBagThrow", SoundManager.Channel.FX);
        this.Holder.Animator.SetLayerWeight(2, 0);
        this.Holder.Animator.SetBool("SwagBag", false);
        this.ReleaseToWorld();

        // This RPC runs on every machine, but only the server applies the velocity; clients follow
        // the positions that UpdateServer sends.
        if (Network.isServer)
        {   
            // ReleaseToWorld has just moved the holder into _previousHolder, so this targets the
            // thrower.
            this._previousHolder.RemovePlayerStatus();

            rigidbody.isKinematic = false;
            rigidbody.velocity = ballVelocity;
        }
    }

    [RPC]
    private void RPCDropOddballAction()
    {
        this.DropOddballAction();
    }
    #endregion

    #region Server Functions
    protected override void OnTriggerStayServer(Collider other)
    {
        if (other.CompareTag("Player") && !this.IsCaptured && !_readyForDestroy)
        {
            PlayerCharacter playerCharacter = other.GetComponent<PlayerCharacter>();

            // The last releaser is skipped until OnTriggerExitServer clears them, and characters
            // without health cannot pick the ball up.
            if (playerCharacter == this._previousHolder || !playerCharacter.HasHealth)
                return;
            this._previousHolder = null;
            
            this.IsCaptured = true;

            this.HolderObject = other.gameObject;

            this.Holder = playerCharacter;
            OddballCaptured(this.Holder);

            if(ManualSingleton<NetworkManager>.Instance.isOnline)
            {
                RemotePlayer netPlayer = Holder.Player as RemotePlayer;
                // Buffered so that players joining later also see the ball in this holder's hand.
                this.networkView.RPC("RPCOdballCaptured", RPCMode.OthersBuffered, netPlayer.networkPlayer, netPlayer.Name);
            }

            // Listeners are told only after the capture has been applied and broadcast.
            if (this.OnCaptured != null) OnCaptured(this.Holder);
        }
    }

    private void OddballCaptured(PlayerCharacter playerCharacter)
    {
        this.Holder = playerCharacter;
        this.transform.parent = playerCharacter.HandTransform;
        this.transform.localRotation = Quaternion.identity;
        this.transform.localPosition = Vector3.zero;
        // A ball caught in flight stops simulating, so it stays in the hand.
        this.rigidbody.isKinematic = true;

        ManualSingleton<SoundManager>.Instance.Play("SwagBagPickUp", SoundManager.Channel.FX);

        Animator anim = playerCharacter.GetComponent<Animator>();

        playerCharacter.Animator.SetLayerWeight(2, 1);
        playerCharacter.Animator.SetBool("SwagBag", true);

        this.IsCaptured = true;
    }

    public void DropOddball()
    {
        if(!ManualSingleton<NetworkManager>.Instance.isOnline)
        {
            this.Holder.RemovePlayerStatus();

            DropOddballAction();
        }
        else
        {
            // Online, the server releases first and sends the release position so clients tween
            // from there. It then has clients run the same release through a buffered call.
            this.Holder.RemovePlayerStatus();

            this.DropOddballAction();

            this.networkView.RPC("RPCUpdateBagTransform", RPCMode.Others, transform.position);
            this.networkView.RPC("RPCDropOddballAction", RPCMode.OthersBuffered);
        }
    }

    private void DropOddballAction()
    {
        this.Holder.Animator.SetLayerWeight(2, 0);
        this.Holder.Animator.SetBool("SwagBag", false);

        this.ReleaseToWorld();
    }

    public void ThrowOddball()
    {

        if(!ManualSingleton<NetworkManager>.Instance.isOnline)
        {
            ManualSingleton<SoundManager>.Instance.Play("SwagBagThrow", SoundManager.Channel.FX);

            this.Holder.Animator.SetLayerWeight(2, 0);
            this.Holder.Animator.SetBool("SwagBag", false);

            this.Holder.RemovePlayerStatus();

            this.ReleaseToWorld();

            rigidbody.isKinematic = false;
            // ReleaseToWorld has already copied Holder into _previousHolder and cleared Holder, so
            // the velocity is read from the thrower. With DirectionInX 1 and HorizontalVelocity 3
            // this gives (8, 5, 0).
            rigidbody.velocity = new Vector3((_previousHolder.CharacterMovement.DirectionInX * 5) + this._previousHolder.CharacterMovement.HorizontalVelocity, 5, 0);
        }
        else
        {   
            // Online, the throw runs through RPCThrowOddball on all machines including this one,
            // so it is not repeated here.
            this.networkView.RPC("RPCUpdateBagTransform", RPCMode.Others, transform.position);

            Vector3 velocity = new Vector3((Holder.CharacterMovement.DirectionInX * 5) + Holder.CharacterMovement.HorizontalVelocity, 5, 0);
            this.networkView.RPC("RPCThrowOddball", RPCMode.AllBuffered, velocity);
        }
    }

    protected override void OnTriggerExitServer(Collider other)
    {
        if (other.CompareTag("Player") && !this.IsCaptured)
        {
            PlayerCharacter playerCharacter = other.GetComponent<PlayerCharacter>();
            if (playerCharacter == this._previousHolder)
                this._previousHolder = null;
        }
    }
    #endregion

    public void SyncPosition()
    {
        this.transform.localPosition = Vector3.zero;
        this.transform.localRotation = Quaternion.identity;
    }
    
    public void ReleaseToWorld()
    {
        this.transform.parent = ManualSingleton<GameplayManager>.Instance.RoundObjectStorage;
        // Recording the holder before clearing it is what lets throws and the pickup check refer
        // to the releasing player.
        this._previousHolder = Holder;
        this.gameObject.SetActive(true);

        IsCaptured = false;
        this.Holder = null;
        this.HolderObject = null;
    }
    public delegate void OnCapturedHandler(PlayerCharacter playerCharacter);
}
