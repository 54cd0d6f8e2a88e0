/*
 * Tracks a player after the move to a map: on client start it joins the manager's GamePlayers list
 * and on client stop it leaves, while only the server sets its synced display name.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class NetworkGamePlayer : NetworkBehaviour
{
    [SyncVar]
    public string displayName = "Loading...";
    bool isLeader;
    [SyncVar]
    public PlayerController player;

    NetworkManagerMafia room;

    public bool IsLeader
    {
        set
        {
            isLeader = value;
        }
    }

    private NetworkManagerMafia Room
    {
        get
        {
            if(room != null)
            {
                return room;
            }
            return room = NetworkManager.singleton as NetworkManagerMafia;
        }
    }

    public override void OnStartClient()
    {
        // Kept across loads, since ServerChangeScene creates it before the map scene loads.
        DontDestroyOnLoad(gameObject);

        Room.GamePlayers.Add(this);
    }

    public override void OnStopClient()
    {
        Room.GamePlayers.Remove(this);
    }

    [Server]
    public void SetDisplayName(string displayName)
    {
        this.displayName = displayName;
    }
}
