/*
 * Keeps a player character in step across a legacy Unity network session. The instance whose owner
 * matches Network.player reads input, pushes itself off other players and records a timestamped
 * position and velocity each frame. It sends that state to other peers at a limited rate, and they
 * store it in the same history buffer. Every instance then moves to a delayed point interpolated
 * from that history, or extrapolates from the newest entry. Item, score, damage, outline, status
 * and position changes are sent as RPCs, mostly buffered for later joiners. Item selection and
 * veto use go through the server.
 */
using Ralritor;
using UnityEngine;

public class NetworkedPlayerCharacter : PlayerCharacter
{
    /// <summary>
    /// Network player that controls this character, set by RPCSetUpPlayer; comparing it with
    /// Network.player decides whether this instance reads input and sends state or only replays
    /// states it receives.
    /// </summary>
    private NetworkPlayer _owner;
    private NetworkSettings _networkSettings;
    /// <summary>
    /// Newest-first history of received or locally recorded states, with index 0 newest; a fresh
    /// 30-entry array replaces it on spawn, death and server teleport.
    /// </summary>
    private PlayerState[] _states = new PlayerState[30];
    /// <summary>
    /// Number of filled entries in _states, capped at the array length.
    /// </summary>
    private int _stateCount;
    /// <summary>
    /// Network.time of the last transform send, used to throttle sends to packetsSendPersecond.
    /// </summary>
    private double _lastSendTime;

    /// <summary>
    /// One snapshot of where the character was and how fast it moved at a given network time.
    /// </summary>
    private class PlayerState
    {
        public double time;
        public Vector3 position;
        public Vector3 velocity;

        public PlayerState(double time, Vector3 position, Vector3 velocity)
        {
            this.time = time;
            this.position = position;
            this.velocity = velocity;
        }
    }

    public NetworkPlayer PlayerOwner
    {
        get
        {
            return _owner;
        }
    }

    protected override void setComponents()
    {
        base.setComponents();
        _networkSettings = ManualSingleton<Config>.Instance.NetworkSettings;
    }

    protected override void UpdateCharacterMovementInput()
    {
        if(Network.player == _owner){
            // The previous frame ended by moving the transform to a delayed, interpolated point,
            // so the owner first returns to its newest recorded position and continues simulating
            // from there.
            if (_states[0] != null)
            {
                transform.position = _states[0].position;
            }

            // Non-owners never reach this call, so they are moved only by the interpolation at the
            // end of this method.
            base.UpdateCharacterMovementInput();

            //Character movement, send it to other players
            if( !_gamePaused ){
                Vector3 playerPosition = this.transform.position;
                Vector3 playerVelocity = this.CharacterMovement.CurrentVelocity;
                if (playerVelocity.magnitude >= 0 && !InRespawn)
                {
                    //Check if colliding with another player
                    foreach(PlayerCharacter character in ManualSingleton<GameplayManager>.Instance.PlayerCharacters){
                        if(!character.gameObject.Equals(this.gameObject) && !character.InRespawn){
                            // Only horizontal distance is tested here, although the push loop
                            // below measures full 3D distance.
                            float horDifference = Mathf.Abs(character.transform.position.x - this.transform.position.x);
                            float minDistance = 0.75f;
                            if(horDifference < minDistance ){
                                // Unnormalised signed x offset away from the other player, used
                                // directly as the push direction.
                                float directionX = this.transform.position.x - character.transform.position.x;
                                
                                int tries = 0;
                                // Pushes in 0.05 steps for at most 5 attempts, so overlap can
                                // remain if the pushes do not separate them.
                                while( (character.transform.position - this.transform.position).magnitude < minDistance && tries < 5f ){
                                    tries++;
                                    CharacterMovement.MoveController( new Vector3( directionX, 0f, 0f), 0.05f );
                                }
                                // After a push, the sent state is the adjusted position with zero
                                // velocity, so other peers do not extrapolate the pre-push motion.
                                playerPosition = this.transform.position;
                                playerVelocity = Vector3.zero;
                            }
                        }
                    }
                
                    //save the state locally
                    saveState( Network.time, playerPosition, playerVelocity );

                    //send it to all players when possible
                    if( Network.time >= _lastSendTime + (1.0 / (_networkSettings.packetsSendPersecond)) ){
                        // With packetsSendPersecond = 20, a send happens at most once per 0.05 s
                        // of network time; frames in between only save state locally.
                        _lastSendTime = Network.time;
                        // Receivers get the sender timestamp through NetworkMessageInfo and store
                        // it in their own history.
                        networkView.RPC( "RPCUpdatePlayerTransform", RPCMode.Others,
                                        playerPosition, playerVelocity );
                    }
                }
            }
        }

        //interpolate the movement if not local (or simulate past movements)
        if(!InRespawn)
            interpolateFromSavedPositions( );
    }

    /// <summary>
    /// Inserts a state at the front of the history, shifting older entries down one slot so the
    /// oldest falls off the end. States not newer than the current front are dropped, which
    /// discards late or duplicate packets.
    /// </summary>
    private void saveState(double time, Vector3 position, Vector3 velocity){
        PlayerState state = new PlayerState(time, position, velocity); 
        if(_stateCount == 0 ){
            _states[0] = state;
        } else if ( state.time > _states[0].time ){
            for(int i = _states.Length-1; i > 0; i--){
                _states[i] = _states[i-1];
            }
            _states[0] = state;
        } else {
            return;
        }
        // Example: after 35 accepted states the count stays at 30.
        _stateCount = Mathf.Min( _stateCount + 1, _states.Length );

    }

    /// <summary>
    /// Moves the character to where it was forcedInterpolationDelay seconds ago, or predicts
    /// forward when the newest state is older than that.
    /// </summary>
    private void interpolateFromSavedPositions(){
        // Example: at network time 12.0 with a delay of 0.1 the target is 11.9.
        double time = Network.time - _networkSettings.forcedInterpolationDelay;
        if( _states[0] != null && _states[0].time >= time ){
            // Walks from newest to oldest until it finds the first state at or before the target
            // time, falling back to the oldest filled state.
            for( int i = 0; i < _stateCount; i++){
                if( _states[i] == null )
                    continue;
                //break at the state before or
                if( _states[i].time <= time || i == _stateCount-1 ){
                    // Example: index 0 at 12.0 and index 1 at 11.8 with target 11.9 stop at i = 1,
                    // so nextState is 11.8 and lastState is 12.0.
                    PlayerState lastState = _states[Mathf.Max(i-1, 0)];
                    PlayerState nextState = _states[i];

                    //calculate how close to next position we got and lerp to it
                    double diff = lastState.time - nextState.time;
                    double timeSpeed = 0.0;
                    // Continuing the example: (11.9 - 11.8) / (12.0 - 11.8) = 0.5, so the position
                    // lands halfway between the two snapshots.
                    timeSpeed = (time - nextState.time) / diff;

                    Vector3 newPos = Vector3.Lerp(nextState.position, lastState.position, (float)timeSpeed);
                    transform.position = newPos;
                    break;
                }
            }
        } else if( _states[0] != null ) {
            // Reached when the newest state is older than the target time. The gap is capped at
            // maxExtrapolationTime, so a stalled sender is predicted forward only that far.
            double extrapolationLength = time - _states[0].time;
            if (extrapolationLength > _networkSettings.maxExtrapolationTime)
            {
                extrapolationLength = _networkSettings.maxExtrapolationTime;
            }
            //predict movement into latest saved position
            transform.position = _states[0].position;
            // Starts from the newest known position and moves by its velocity for the capped gap.
            CharacterMovement.MoveController(_states[0].velocity, (float)extrapolationLength);
        }
        
    }

    protected override void UpdateCharacterItemInput()
    {
        // Only the owner reads item buttons; it does not act on them directly but asks the server
        // through an RPC.
        if(Network.player == _owner){
            if( !_gamePaused && HasHealth ){
                bool nextItem = InputManager.Instance.GetButtonDown("NextItem", Player.DeviceNumber);
                bool prevItem = InputManager.Instance.GetButtonDown("PreviousItem", Player.DeviceNumber);
                bool useItem = InputManager.Instance.GetButtonDown("UseItem", Player.DeviceNumber);
                // RPCMode.All includes the sender, so the request also reaches RPCServerItemInput
                // on a host that owns this character.
                if(nextItem || prevItem || useItem){
                    //send what we want the server to do
                    networkView.RPC("RPCServerItemInput", RPCMode.All,
                                        nextItem, prevItem, useItem);
                }
            } else if( _gamePaused && HasHealth && ManualSingleton<GameplayManager>.Instance.IsOpenForVeto ){
                bool useItem = InputManager.Instance.GetButtonDown("UseItem", Player.DeviceNumber);
                if(useItem){
                    // Sent to all peers, but only the server's RPCAttemptUseVitoRule acts on it.
                    networkView.RPC("RPCAttemptUseVitoRule", RPCMode.All );
                }
            }
        }
    }

    protected override void SelectNextItem()
    {
        base.SelectNextItem();
        // Buffered so a player joining later replays the same selection changes and ends on the
        // same index.
        networkView.RPC("RPCToggleItem", RPCMode.OthersBuffered, true);
    }

    protected override void SelectPreviousItem()
    {
        base.SelectPreviousItem();
        networkView.RPC("RPCToggleItem", RPCMode.OthersBuffered, false);
    }

    protected override bool UseSelectedItem()
    {
        // Veto cards cannot be played this way; they go through UseVetoCard during the veto
        // window.
        if( !(SelectedRuleChange is Veto) && base.UseSelectedItem() ){
            networkView.RPC("RPCItemUsed", RPCMode.OthersBuffered);
            return true;
        }
        return false;
    }

    protected override bool UseVetoCard()
    {
        if( base.UseVetoCard() ){
            // Other peers remove their copy of the veto card without consulting the gameplay
            // manager again.
            networkView.RPC("RPCVitoRuleUsed", RPCMode.OthersBuffered);
            return true;
        }
        return false;
    }

    public override void AwardScore(int score)
    {
        if(HasHealth){
            base.AwardScore(score);
            // Sends the resulting total rather than the awarded amount, so a replayed buffered
            // call sets the score instead of adding to it.
            networkView.RPC("RPCSetPlayerScore", RPCMode.OthersBuffered, Player.Score);
        }
    }

    public override void AddAndSelect(BaseRuleChange ruleChange)
    {
        base.AddAndSelect(ruleChange);
        // Only the rule's handle is sent; receivers rebuild the rule object with
        // RuleChangeFactory.
        networkView.RPC("RPCAddAndSelect", RPCMode.OthersBuffered, ruleChange.Handle);
    }

    public override void ChangeOutline(Color colour, float width)
    {
        base.ChangeOutline(colour, width);
        // The colour travels as an RGB Vector3; alpha is not sent, and receivers rebuild it with
        // alpha 1.
        Vector3 newColour = new Vector3(colour.r, colour.g, colour.b);
        networkView.RPC("RPCChangeOutline", RPCMode.OthersBuffered, newColour, width);
    }

    public override void ReceiveDamage(PlayerCharacter attacker, float damage, DamageTypes damageType)
    {
        base.ReceiveDamage(attacker, damage, damageType);
        // Assumes the attacker's Player is a RemotePlayer, because its network player and name
        // identify the attacker on other peers.
        RemotePlayer remotePlayer = (RemotePlayer)attacker.Player;
        networkView.RPC("RPCReceiveDamage", RPCMode.OthersBuffered, remotePlayer.networkPlayer, remotePlayer.Name, damage, (int)damageType);
    }

    public override void SpawnPlayer()
    {
        // Clears the history so interpolation does not pull the respawned character back toward
        // pre-death positions.
        _stateCount = 0;
        _states = new PlayerState[30];
        base.SpawnPlayer();
    }

    protected override void KillPlayer()
    {
        base.KillPlayer();
        // Runs after base.KillPlayer only starts the death coroutine, so the history is cleared
        // while the death animation is still playing.
        _stateCount = 0;
        _states = new PlayerState[30];
    }
    
    public override void AddPlayerStatus()
    {
        base.AddPlayerStatus();
        networkView.RPC("RPCAddPlayerStatus", RPCMode.OthersBuffered );
    }

    public override void RemovePlayerStatus()
    {
        base.RemovePlayerStatus();
        networkView.RPC("RPCRemovePlayerStatus", RPCMode.OthersBuffered );
    }
    
    public override void SetPlayerPosition (Vector3 pos)
    {
        // On clients this override does nothing, so a position change reaches them only through
        // the server's buffered RPCSetPlayerPosition.
        if (Network.isServer) {
            _stateCount = 0;
            _states = new PlayerState[30];
            transform.position = pos;
            networkView.RPC ("RPCSetPlayerPosition", RPCMode.OthersBuffered, pos);
        }
    }

    #region RPC
    [RPC]
    private void RPCSetUpPlayer(NetworkPlayer owner, string name){
        // Called once per character to bind it to its owner and player record, then build its
        // avatar and register it with the gameplay manager.
        _owner = owner;
        Player = ManualSingleton<PlayerManager>.Instance.GetRemotePlayer(owner, name);
        
        //Set avatar
        string avatarString = string.Format("{0}Avatar", this.Player.CharacterDefinition.Handle);
        Debug.Log(avatarString);
        // The avatar is parented to this character, and assigning Avatar caches its outline
        // components for ChangeOutline.
        ManualSingleton<PrefabFactory>.Instance.SpawnLocal( avatarString, transform.position, Quaternion.identity,
                                                            delegate( GameObject go ){
                                                                go.transform.parent = this.transform;
                                                                Avatar = go.GetComponent<CharacterAvatar>();
                                                        });

        ManualSingleton<GameplayManager>.Instance.AddPlayerCharacter(this);

        //disable control for non-local players
        if(Network.player != _owner ){
            // Remote copies stop running their own movement and level collision components; their
            // position comes from the state history.
            CharacterMovement.enabled = false;
            this.GetComponent<CharacterLevelCollision>().enabled = false;
        }
    }

    [RPC]
    private void RPCServerItemInput(bool nextItem, bool prevItem, bool useItem){
        // Only the server acts on item requests; its overrides then broadcast the result to
        // everyone else.
        if(Network.isServer){
            if(nextItem)
                SelectNextItem();
            if(prevItem)
                SelectPreviousItem();
            if(useItem)
                UseSelectedItem();
        }
    }

    [RPC]
    private void RPCToggleItem(bool next){
        // Calls the base methods directly so applying a received change does not send another RPC.
        if(next)
            base.SelectNextItem();
        else
            base.SelectPreviousItem();
    }

    [RPC]
    private void RPCItemUsed(){
        // Removes the card at this peer's selected index, which relies on the selection having
        // been kept in step by RPCToggleItem.
        RemoveUsedRule();
    }

    [RPC]
    private void RPCAttemptUseVitoRule(){
        if(Network.isServer){
            UseVetoCard();
        }
    }

    [RPC]
    private void RPCVitoRuleUsed(){
        // Relies on this peer holding a veto card in its list.
        RemoveVetoRule();
    }

    [RPC]
    private void RPCSetPlayerScore(int score){
        Player.Score = score;
    }

    [RPC]
    private void RPCAddAndSelect(string ruleHandle){
        // Creates a fresh rule from the handle and adds it without re-sending.
        BaseRuleChange newRule = RuleChangeFactory.CreateRuleChange(ruleHandle);
        base.AddAndSelect(newRule);
    }

    [RPC]
    private void RPCChangeOutline(Vector3 colour, float width){
        Color newColour = new Color(colour.x, colour.y, colour.z, 1.0f);
        base.ChangeOutline(newColour, width);
    }

    [RPC]
    private void RPCUpdatePlayerTransform( Vector3 syncPosition, Vector3 syncVelocity, NetworkMessageInfo info ){
        // Uses the sender's timestamp so the history lines up with network time rather than
        // arrival time.
        saveState(info.timestamp, syncPosition, syncVelocity);
    }

    [RPC]
    private void RPCReceiveDamage(NetworkPlayer owner, string name, float damage, int damageType){
        // Resolves the attacker from the sent network player and name through the player and
        // gameplay managers.
        PlayerCharacter attacker = ManualSingleton<GameplayManager>.Instance.GetPlayerCharacter(ManualSingleton<PlayerManager>.Instance.GetRemotePlayer(owner, name));
        base.ReceiveDamage(attacker, damage, (DamageTypes)damageType);
    }

    [RPC]
    private void RPCAddPlayerStatus(){
        // If a status is already set, the RemovePlayerStatus call inside the base code resolves to
        // this class's override and sends RPCRemovePlayerStatus as well.
        base.AddPlayerStatus();
    }

    [RPC]
    private void RPCRemovePlayerStatus(){
        base.RemovePlayerStatus();
    }
    
    [RPC]
    private void RPCSetPlayerPosition(Vector3 pos) {
        // Clears the history before moving, so interpolation does not pull the character back
        // toward its old position.
        _stateCount = 0;
        _states = new PlayerState[30];
        base.SetPlayerPosition(pos);
    }
    #endregion
}
