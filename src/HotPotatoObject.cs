/*
 * An RPC handler that attaches this object to the named remote player's character and centres it
 * there. If that character is respawning, it hides every child renderer, inactive ones included.
 */
using UnityEngine;

public class HotPotatoObject : MonoBehaviour
{
    [RPC]
    private void RPCAssignActivePlayer(string name, NetworkPlayer owner)
    {
        Player player = ManualSingleton<PlayerManager>.Instance.GetRemotePlayer(owner, name);
        PlayerCharacter playerCharacter = ManualSingleton<GameplayManager>.Instance.GetPlayerCharacter(player);

        playerCharacter.ParentToPlayerCharacter(this.transform);
        this.transform.localPosition = Vector3.zero;

        if (playerCharacter.InRespawn)
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);

            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = false;
            }
        }
    }
}
