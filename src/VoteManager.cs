/*
 * Handles votes and night actions on the server. Each Cmd method runs for the sending player and
 * drops self-targeting and repeat votes. It also drops actions from the wrong role or outside that
 * role's turn. Otherwise it passes network identities to a paired method that applies the effect,
 * and the watch result goes back to the owning client through a TargetRpc.
 */
using UnityEngine;
using Mirror;

public class VoteManager : NetworkBehaviour
{
    [SyncVar] private PlayerController myPlayer;

    public override void OnStartServer()
    {
        // Set only when the server starts, which is where the commands below read it; it needs a
        // PlayerController on the same object.
        myPlayer = GetComponent<PlayerController>();

    }

    [Command]
    public void CmdOnVote(PlayerController player)
    {
        // kickVotes holds the voters themselves, so each player counts once per target.
        if (player == myPlayer || player.kickVotes.Contains(myPlayer))
            return;
        RpcOnVote(player.netIdentity, myPlayer.netIdentity);
    }

    [Server]
    public void RpcOnVote(NetworkIdentity playerIdentity, NetworkIdentity myIdentity)
    {
        playerIdentity.GetComponent<PlayerController>().kickVotes.Add(myIdentity.GetComponent<PlayerController>());
        Debug.Log("Stark ass red");

    }
    [Command]
    public void CmdOnKill(PlayerController player)
    {
        // A kill vote counts only from a Mafia player during the Mafia turn, once per target.
        if (player == myPlayer || player.killVotes.Contains(myPlayer) || myPlayer.playerRole != PlayerRole.Mafia || InGameManager.instance.currentTurn != InGameManager.Turn.Mafia)
            return;
        RpcOnKill(player.netIdentity, myPlayer.netIdentity);
    }

    [Server]
    public void RpcOnKill(NetworkIdentity playerIdentity, NetworkIdentity myIdentity)
    {
        playerIdentity.GetComponent<PlayerController>().killVotes.Add(myIdentity.GetComponent<PlayerController>());

    }

    [Command]
    public void CmdOnHeal(PlayerController player)
    {
        // There is no repeat check here; healing again just sets the same flag.
        if (player == myPlayer || myPlayer.playerRole != PlayerRole.Doctor || InGameManager.instance.currentTurn != InGameManager.Turn.Doctor)
            return;
        RpcOnHeal(player.netIdentity, myPlayer.netIdentity);
    }

    [Server]
    public void RpcOnHeal(NetworkIdentity playerIdentity, NetworkIdentity myIdentity)
    {
        playerIdentity.GetComponent<PlayerController>().isSaved = true;
    }

    [Command]
    public void CmdOnTake(PlayerController player)
    {
        if (player == myPlayer || myPlayer.playerRole != PlayerRole.Vengeful || InGameManager.instance.currentTurn != InGameManager.Turn.Vengeful)
            return;
        RpcOnTake(player.netIdentity, myPlayer.netIdentity);
    }

    [Server]
    public void RpcOnTake(NetworkIdentity playerIdentity, NetworkIdentity myIdentity)
    {
        // The target dies at once, with no vote count.
        playerIdentity.GetComponent<PlayerController>().Kill();
    }

    [Command]
    public void CmdOnWatch(PlayerController player)
    {
        if (player == myPlayer || myPlayer.playerRole != PlayerRole.Wizard || InGameManager.instance.currentTurn != InGameManager.Turn.Wizard)
            return;
        RpcOnWatch(player.netIdentity, myPlayer.netIdentity);
    }

    [TargetRpc]
    public void RpcOnWatch(NetworkIdentity playerIdentity, NetworkIdentity myIdentity)
    {
        // Reads the target's role and name and hands both to the watcher's TellRole on that
        // client.
        myIdentity.GetComponent<PlayerController>().TellRole(playerIdentity.GetComponent<PlayerController>().playerRole, playerIdentity.GetComponent<PlayerController>().DisplayName);
    }
}
