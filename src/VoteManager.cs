using UnityEngine;
using Mirror;

public class VoteManager : NetworkBehaviour
{
    [SyncVar] private PlayerController myPlayer;

    public override void OnStartAuthority()
    {
        myPlayer = GetComponent<PlayerController>();

    }

    [Command]
    public void CmdOnVote(PlayerController player)
    {
        if (player == myPlayer)
            return;
        RpcOnVote(player.netIdentity, myPlayer.netIdentity);
    }

    [ClientRpc]
    public void RpcOnVote(NetworkIdentity playerIdentity, NetworkIdentity myIdentity)
    {
        playerIdentity.GetComponent<PlayerController>().kickVotes.Add(myIdentity.GetComponent<PlayerController>());
        Debug.Log("Stark ass red");

    }
    [Command]
    public void CmdOnKill(PlayerController player)
    {
        if (player == myPlayer)
            return;
        RpcOnKill(player.netIdentity, myPlayer.netIdentity);
    }

    [ClientRpc]
    public void RpcOnKill(NetworkIdentity playerIdentity, NetworkIdentity myIdentity)
    {
        playerIdentity.GetComponent<PlayerController>().killVotes.Add(myIdentity.GetComponent<PlayerController>());

    }

    [Command]
    public void CmdOnHeal(PlayerController player)
    {
        if (player == myPlayer)
            return;
        RpcOnHeal(player.netIdentity, myPlayer.netIdentity);
    }

    [ClientRpc]
    public void RpcOnHeal(NetworkIdentity playerIdentity, NetworkIdentity myIdentity)
    {
        playerIdentity.GetComponent<PlayerController>().isSaved = true;
    }

    [Command]
    public void CmdOnTake(PlayerController player)
    {
        if (player == myPlayer)
            return;
        RpcOnTake(player.netIdentity, myPlayer.netIdentity);
    }

    [ClientRpc]
    public void RpcOnTake(NetworkIdentity playerIdentity, NetworkIdentity myIdentity)
    {
        playerIdentity.GetComponent<PlayerController>().Kill();
    }

    [Command]
    public void CmdOnWatch(PlayerController player)
    {
        if (player == myPlayer)
            return;
        RpcOnWatch(player.netIdentity, myPlayer.netIdentity);
    }

    [ClientRpc]
    public void RpcOnWatch(NetworkIdentity playerIdentity, NetworkIdentity myIdentity)
    {
        myIdentity.GetComponent<PlayerController>().TellRole(playerIdentity.GetComponent<PlayerController>().playerRole, playerIdentity.GetComponent<PlayerController>().DisplayName);
    }
}
