/*
 * Network subclass of CharacterMovement that sends facing, jumps, grounding, run speed and
 * stun-state clearing to other peers as buffered RPCs after running them locally. Remote [RPC]
 * handlers call the base versions directly, so the changes they apply are not sent on again.
 */
using UnityEngine;

/// <summary>
/// Class that defines the network version of the movement component from CharacterMovement,
/// sending the necesary RPC calls for synchronizing.
/// </summary>
public class NetworkedCharacterMovement : CharacterMovement
{
    private double _lastSendTime;

    public override void faceCharacterInHorVelDirection(int dir)
    {
        base.faceCharacterInHorVelDirection(dir);
        networkView.RPC("RPCCharacterDir", RPCMode.OthersBuffered, dir);
    }

    protected override void jump(string jumpType)
    {
        base.jump(jumpType);
        networkView.RPC("RPCCharacterJump", RPCMode.OthersBuffered, jumpType);
    }

    protected override void characterGrounded(bool grounded)
    {
       base.characterGrounded(grounded);

       networkView.RPC("RPCCharacterGrounded", RPCMode.OthersBuffered, grounded);
    }

    protected override void updateRunAnimSpeed(float absHorVelocity)
    {
        base.updateRunAnimSpeed(absHorVelocity);

        // Throttles run-speed updates to one every 0.25 / packetsSendPersecond seconds; for
        // example, 10 gives 0.025 s. The local animation still updates every step.
        if (Network.time >=
            _lastSendTime + (0.25f/Config.Instance.NetworkSettings.packetsSendPersecond))
        {
            _lastSendTime = Network.time;
            networkView.RPC("RPCCharacterRunAnimSpeed", RPCMode.OthersBuffered, absHorVelocity);
        }
    }

    protected override void removeStunImpactAnimState()
    {
        base.removeStunImpactAnimState();
        networkView.RPC("RPCRemoveStunImpactAnimState", RPCMode.OthersBuffered);
    }

    #region RPCCalls
    [RPC]
    private void RPCCharacterDir(int dir)
    {
        // Calls the base version so that facing received from a peer is not broadcast again.
        base.faceCharacterInHorVelDirection(dir);
    }

    [RPC]
    private void RPCCharacterJump(string jumpType)
    {
        base.jump(jumpType);
    }

    [RPC]
    private void RPCCharacterGrounded(bool grounded)
    {
      base.characterGrounded(grounded);
    }

    [RPC]
    private void RPCCharacterRunAnimSpeed(float absHorVelocity)
    {
        base.updateRunAnimSpeed(absHorVelocity);
    }

    [RPC]
    private void RPCRemoveStunImpactAnimState()
    {
        base.removeStunImpactAnimState();
    }
    #endregion
}
