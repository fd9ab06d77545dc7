/*
 * Network subclass of CharacterCombat that runs each combat action locally and mirrors it on other
 * peers through buffered RPCs. Override methods call the base logic and then send an RPC. The
 * matching [RPC] handlers on remote copies call the base method directly, which skips the
 * override, so a mirrored action is never sent again. Incoming melee, ranged and parry results go
 * to every peer, including the sender. Only the peer that owns the character resolves them, using
 * the attacker looked up by network player and name.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Class that defines the network version of the work done from CharacterCombat,
/// triggering RPC calls when necesary.
/// </summary>
public class NetworkedCharacterCombat : CharacterCombat
{
    /// <summary>
    /// Real time at which this character last started a melee attack, used to settle simultaneous
    /// melee hits.
    /// </summary>
    private float _lastMeleeNetworkTime;

    protected override void beginMeleeCharge()
    {
        base.beginMeleeCharge();
    }
    protected override void beginMeleeAttack(CharacterCombat target, bool holdingObject = false)
    {
        _lastMeleeNetworkTime = Time.realtimeSinceStartup;
        base.beginMeleeAttack(target, holdingObject);
    }

    public override void BreakMelee()
    {
        base.BreakMelee();
        networkView.RPC("RCPBreakMelee", RPCMode.OthersBuffered);        
    }

    protected override void beginMeleeAnim()
    {
        base.beginMeleeAnim();
        networkView.RPC("RCPBeginMeleeAnim", RPCMode.OthersBuffered);
    }
    protected override void addChargeEffect()
    {
        base.addChargeEffect();
        networkView.RPC("RCPAddChargeEffect", RPCMode.OthersBuffered);
    }
    protected override IEnumerator doLightMelee(bool holdingObject, int comboNumber)
    {
        // Starts the base coroutine, sends the RPC, and finishes after one frame without waiting
        // for the base coroutine.
        StartCoroutine(base.doLightMelee(holdingObject, comboNumber));
        networkView.RPC("RCPLightMelee", RPCMode.OthersBuffered, holdingObject, comboNumber);
        yield return null;
    }

    protected override void doHeavyMelee()
    {
        base.doHeavyMelee();
        networkView.RPC("RCPHeavyMelee", RPCMode.OthersBuffered);
    }

    protected override void attempParry()
    {
        base.attempParry();
        networkView.RPC("RCPAttempParry", RPCMode.OthersBuffered);
    }

    protected override void doParryMelee()
    {
        base.doParryMelee();
        networkView.RPC("RCPParryMelee", RPCMode.OthersBuffered);
    }

    protected override void parriedEffect()
    {
        base.parriedEffect();
        networkView.RPC("RCPParriedEffect", RPCMode.OthersBuffered);
    }

    protected override void receiveMeleeAttack(CharacterCombat attacker, float damage, float knockBackPercentage, int comboNumber)
    {
        // The attacker's Player must be a RemotePlayer or the cast throws. Base damage is not
        // applied here; it runs in RPCReceiveMeleeAttack on the owning peer.
        RemotePlayer attPlayer = (RemotePlayer) attacker.Player;
        // AllBuffered includes this peer, so the owner is reached whether or not it is the one
        // that detected the hit.
        networkView.RPC("RPCReceiveMeleeAttack", RPCMode.AllBuffered, attacker.transform.position, knockBackPercentage, attPlayer.Name, attPlayer.networkPlayer, damage, comboNumber);
    }

    public override void ReceiveRangedAttack(PlayerCharacter attacker, float damage, Vector3 position)
    {
        RemotePlayer attPlayer = (RemotePlayer)attacker.Player;
        networkView.RPC("RPCReceiveRangedAttack", RPCMode.AllBuffered, position, attPlayer.Name, attPlayer.networkPlayer, damage);
    }

    public override void Parry(CharacterCombat attacker)
    {
        RemotePlayer attPlayer = (RemotePlayer)attacker.Player;
        networkView.RPC("RPCPlayerParried", RPCMode.AllBuffered, attPlayer.Name, attPlayer.networkPlayer);
    }

    protected override IEnumerator lightMeleeImpact(int comboNumber)
    {
        StartCoroutine(base.lightMeleeImpact(comboNumber));
        networkView.RPC("RCPReceiveLightMelee", RPCMode.OthersBuffered, comboNumber);
        yield return null;
    }

    protected override IEnumerator heavyMeleeImpact()
    {
        StartCoroutine(base.heavyMeleeImpact());
        networkView.RPC("RCPReceiveHeavyAttack", RPCMode.OthersBuffered);
        yield return null;
    }

    protected override void projectileImpact()
    {
        base.projectileImpact();
        networkView.RPC("RPCReceiveProjectileAttack", RPCMode.OthersBuffered);
    }

    protected override void fireRangedEffect()
    {
        base.fireRangedEffect();
        networkView.RPC("RPCFireRangedEffect", RPCMode.OthersBuffered);        
    }

    protected override void fireProjectile(int direction)
    {        
        // Spawn point is nudged in the facing direction and raised: for direction 1 it is the
        // position plus (0.1, 0.5, 0).
        Vector3 InitialPosition = transform.position + new Vector3(direction * 0.1f, 0.5f, 0.0f);
        // Passes the direction, the local network player and the player name as arguments with the
        // "RPCConfigure" call for the spawned projectile.
        PrefabFactory.Instance.SpawnAll("Ranged", InitialPosition, null, "RPCConfigure", RPCMode.All, direction, Network.player, _playerCharacter.Player.Name);
    }

    protected override void rangeRecharged()
    {
        base.rangeRecharged();
        networkView.RPC("RPCRangeRecharged", RPCMode.OthersBuffered);
    }

    #region RPC calls
    [RPC]
    private void RCPBreakMelee()
    {
        // Handlers call base methods so that running a mirrored action does not send another RPC.
        base.BreakMelee();
    }

    [RPC]
    private void RCPBeginMeleeAnim()
    {
        base.beginMeleeAnim();
    }

    [RPC]
    private void RCPAddChargeEffect()
    {
        base.addChargeEffect();
    }
    [RPC]
    private void RCPLightMelee(bool holdingObject, int comboNumber)
    {
        StartCoroutine(base.doLightMelee(holdingObject, comboNumber));
    }

    [RPC]
    private void RCPHeavyMelee()
    {
        base.doHeavyMelee();
    }

    [RPC]
    private void RCPAttempParry()
    {
        base.attempParry();
    }

    [RPC]
    private void RCPParryMelee()
    {
        base.doParryMelee();
    }

    [RPC]
    private void RPCReceiveMeleeAttack(Vector3 pos, float knockBackPercentage, string attName, NetworkPlayer attNetworkPlayer, float damage, int comboNumber, NetworkMessageInfo info)
    {
        // Only the owning peer resolves the hit; every other peer that receives the buffered call
        // ignores it.
        if (Network.player == GetComponent<NetworkedPlayerCharacter>().PlayerOwner)
        {
            PlayerCharacter player = GameplayManager.Instance.GetPlayerCharacter(PlayerManager.Instance.GetRemotePlayer(attNetworkPlayer, attName));

            bool receiveMeleeAttack = false;
            // The hit lands if this character is not in melee or has been parried.
            if (!_inMelee || _parried)
            {
                receiveMeleeAttack = true;
            }
            else if (Time.realtimeSinceStartup - (Network.time - info.timestamp) < _lastMeleeNetworkTime)
            {
                receiveMeleeAttack = true;
            }
            else if (_meleeTarget != player.CharacterCombat)
            {
                receiveMeleeAttack = true;
            }
            if (receiveMeleeAttack)
            {
                base.receiveMeleeAttack(player.CharacterCombat, damage, knockBackPercentage, comboNumber);
            }
        }
    }

    [RPC]
    private void RPCReceiveRangedAttack(Vector3 pos, string attName, NetworkPlayer attNetworkPlayer, float damage)
    {
        if (Network.player == GetComponent<NetworkedPlayerCharacter>().PlayerOwner)
        {
            PlayerCharacter player = GameplayManager.Instance.GetPlayerCharacter(PlayerManager.Instance.GetRemotePlayer(attNetworkPlayer, attName));
            base.ReceiveRangedAttack(player, damage, pos);
        }
    }

    [RPC]
    private void RPCPlayerParried(string attName, NetworkPlayer attNetworkPlayer)
    {
        if (Network.player == GetComponent<NetworkedPlayerCharacter>().PlayerOwner)
        {
            PlayerCharacter player = GameplayManager.Instance.GetPlayerCharacter(PlayerManager.Instance.GetRemotePlayer(attNetworkPlayer, attName));
            base.Parry(player.CharacterCombat);
        }
    }

    [RPC]
    private void RCPParriedEffect()
    {
        base.parriedEffect();
    }
    [RPC]
    private void RCPReceiveLightMelee(int comboNumber)
    {
        StartCoroutine(base.lightMeleeImpact(comboNumber));
    }

    [RPC]
    private void RCPReceiveHeavyAttack()
    {
        StartCoroutine(base.heavyMeleeImpact());
    }

    [RPC]
    private void RPCReceiveProjectileAttack()
    {
        base.projectileImpact();
    }

    [RPC]
    private void RPCFireRangedEffect()
    {
        // Clears the base ranged-charge state on remote copies before playing the fire effect.
        _isRangedCharged = false;
        _timeInRangedCharge = 0f;
        base.fireRangedEffect();
    }

    [RPC]
    private void RPCRangeRecharged()
    {
        base.rangeRecharged();
    }
    #endregion
}
