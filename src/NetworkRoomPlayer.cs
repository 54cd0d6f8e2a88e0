/*
 * Represents one player's place in the pre-game lobby and keeps each client's lobby list in step.
 * Each instance joins Room.RoomPlayers when it starts on a client and leaves when it stops. The
 * synced IsReady and DisplayName fields call UpdateDisplay through their hooks whenever the server
 * changes them. Only the locally owned instance draws the list, so redraws on other instances are
 * passed on to it. Ready toggles and start requests go to the server as commands, and only the
 * player listed first in RoomPlayers may start.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class NetworkRoomPlayer : NetworkBehaviour
{
    [Header("UI")]
    [SerializeField] private GameObject lobbyUI;
    [SerializeField] private Button startGameButton;
    [SerializeField] private Button readyButton;
    [SerializeField] private Button forceStartButton;
    /// <summary>
    /// Rows are indexed the same way as RoomPlayers, so the lobby shows at most as many players as
    /// this array holds (ten by default). playerReadyTexts must be at least as long.
    /// </summary>
    [SerializeField] private TextMeshProUGUI[] playerNameTexts = new TextMeshProUGUI[10];
    [SerializeField] private TextMeshProUGUI[] playerReadyTexts = new TextMeshProUGUI[10];

    /// <summary>
    /// Written on the server by CmdReadyUp; the hook runs on clients when the new value arrives and
    /// redraws the list.
    /// </summary>
    [SyncVar(hook = nameof(HandleReadyStatusChanged))]
    public bool IsReady;

    /// <summary>
    /// Shown until the owner's CmdSetDisplayName replaces it on the server.
    /// </summary>
    [SyncVar(hook = nameof(HandleDisplayNameChanged))]
    public string DisplayName = "Loading...";
    public GameObject UIMain;
    private bool isLeader;
    public DiscordScript Discord;
    public MainMenuManager MMM;
    public JoinLobbyMenu JLM;

    private NetworkManagerMafia room;

    /// <summary>
    /// Nothing in this class assigns it, so it is set from outside. Both start buttons are shown or
    /// hidden with the value, and HandleReadyToStart reads the stored flag.
    /// </summary>
    public bool IsLeader
    {
        set
        {
            isLeader = value;
            startGameButton.gameObject.SetActive(value);
            forceStartButton.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Caches the active network manager cast to NetworkManagerMafia on first use. If the cast
    /// gives null, the lookup is repeated on every access.
    /// </summary>
    private NetworkManagerMafia Room
    {
        get
        {
            if (room != null) { return room; }
            return room = NetworkManager.singleton as NetworkManagerMafia;
        }
    }

    public override void OnStartAuthority()
    {
        CmdSetDisplayName(Data.myProfile.username); //Sends the player's name to the server when the player joins the game
        if (!hasAuthority) 
        { 
            return; 
        } //Checks to see if the player owns this gameobject
        
        // The path must match the HUD hierarchy exactly. UIMain stored here is what LeaveGame
        // later turns back on.
        UIMain = GameObject.Find("HUD/MainMenu/MainMenu"); //Finds the Main menu UI
        lobbyUI.SetActive(true); //Sets the Lobby UI on during the lobby
        UIMain.SetActive(false); //Sets the Main menu UI off in the lobby
    }

    /// <summary>
    /// Runs on every client for every room player, so each client builds its own RoomPlayers list
    /// in the order the players started there.
    /// </summary>
    public override void OnStartClient()
    {
        Room.RoomPlayers.Add(this); //Adds the player to the room players list 

        UpdateDisplay(); //Updates the display 
    }

    public override void OnStopClient()
    {
        // Removing the player keeps the RoomPlayers indexes aligned with the lobby rows that are
        // drawn next.
        Room.RoomPlayers.Remove(this); //removes the player from the room players list 
        
        UpdateDisplay(); //Updates the display 
    }

    /// <summary>
    /// Called on the leaving player's own instance: it redraws, drops this player from the list,
    /// resets menu state and then shuts down the network role. It relies on UIMain having been set
    /// in OnStartAuthority.
    /// </summary>
    public void LeaveGame()
    {
        UpdateDisplay(); //Updates the display 
        Room.RoomPlayers.Remove(this); //Removes the player from the room players list
        Discord = FindObjectOfType<DiscordScript>(); //Gets the Discord script
        MMM = FindObjectOfType<MainMenuManager>(); //Gets the Menu manager script
        JLM = FindObjectOfType<JoinLobbyMenu>(); //Gets the Join lobby script
        if (Discord.EnabledDiscord) //Checks if the discord rich presence is enabled
        {
            MMM.isHosting = false; //Sets the bool isHosting to false in the Main Menu Manager script
            JLM.isInLobby = false; //Sets the bool isInLobby to false in the Join Lobby script
            Discord.State = "In the Lobby"; //Sets the discord richpresence to equal the specified line of text
            Discord.Details = "Chilling in the Main Menu"; //Sets the discord richpresence to equal the specified line of text
            Discord.TimestampsType = DiscordScript.StampType.Elapsed; //Sets the timer from the time the player joins the lobby 
            Discord.UpdateRPC(); //Updates the richpresence
        }

        lobbyUI.SetActive(false); //Sets the lobby UI off 
        UIMain.SetActive(true); //Sets the Main menu UI on

        // A host is both server and client, so this branch is checked first to stop the whole host
        // rather than only its client side.
        if (isServer) //Checks if the player is a Server
        {
            NetworkManager.singleton.StopHost(); //If so it stops and closes the server aswell as doing the next line of code
        }
        else if (isClient) //Checks if the player is a cliet
        {
            NetworkManager.singleton.StopClient(); //Closes the connection to the server 
        }
    }

    public void HandleReadyStatusChanged(bool oldValue, bool newValue) => UpdateDisplay(); //Updates then display 
    public void HandleDisplayNameChanged(string oldValue, string newValue) => UpdateDisplay(); //Updates the display 

    /// <summary>
    /// Clears every row, then either hands the redraw to the locally owned player or, if this is
    /// that player, sets its ready button's text and fills one row per RoomPlayers entry while rows
    /// last. Example: with three players, rows 0 to 2 show names and Ready or Not Ready, and rows 3
    /// to 9 keep the waiting text.
    /// </summary>
    private void UpdateDisplay()
    {
        for (int i = 0; i < playerNameTexts.Length; i++)
        {
            playerNameTexts[i].text = "Waiting For Player...."; //Sets the wait text in the lobby list
            playerReadyTexts[i].text = string.Empty; //Sets the list of if the player is ready or not to nothing to hide them
        }

        // Hooks fire on every instance, but only the owned one draws. Forwarding to it means any
        // change redraws the same list. If no owned player is listed yet, the rows stay cleared.
        if (!hasAuthority) //Checks if this player is not owned by the local client
        {
            foreach (var player in Room.RoomPlayers)
            {
                if (player.hasAuthority) //Checks if any other instances of the player connected to the server has authority 
                {
                    player.UpdateDisplay(); //Updates the display 
                    break;
                }
            }
            return;
        }

        readyButton.GetComponentInChildren<TextMeshProUGUI>(true).text = IsReady ? "Unready" : "Ready"; //The owner's ready button follows the synced ready state
        for (int i = 0; i < Room.RoomPlayers.Count && i < playerNameTexts.Length; i++)
        {
            playerNameTexts[i].text = Room.RoomPlayers[i].DisplayName; //Sets the lobby list to show the name of the player
            playerReadyTexts[i].text = room.RoomPlayers[i].IsReady ? //Checks if the player is ready or not
                "Ready" : //Sets the lobby list to show that a player is ready
                "Not Ready"; //Sets the lobby list to that a player isn't ready
        }
    }

    public void HandleReadyToStart(bool readyToStart) //Checks if player is ready to start
    {
        // Readiness is decided by the caller; this only decides whether the host's start button
        // can be clicked.
        if (!isLeader) { return; } //Only the leader has a start button to update

        startGameButton.interactable = readyToStart;
    }

    [Command]
    public void CmdSetDisplayName(string displayName) => DisplayName = displayName; //Sets the display name of the network

    [Command]
    public void CmdReadyUp()
    {
        // Each call flips the flag, so repeated presses alternate between ready and not ready.
        IsReady = !IsReady; //Inverts the isready so it can say if u are ready or not

        Debug.Log(IsReady); //debugs if player is ready or not to see if its working

        if (IsReady) //if ready show unready text
        {
            readyButton.GetComponentInChildren<TextMeshProUGUI>(true).text = "Unready"; //Sets the readyup button text to unready
        }
        else //else show ready text
        {
            readyButton.GetComponentInChildren<TextMeshProUGUI>(true).text = "Ready"; //Sets the ready button text to ready
        }

        // Called after the flag changes so the room sees the new state.
        Room.NotifyPlayerOfReadyState(); //networks the players ready state

    }

    [Command]
    public void CmdStartGame()
    {
        // The command runs on the server for the sender's own instance. Comparing its connection
        // with that of RoomPlayers[0] lets only the first-listed player start.
        if (Room.RoomPlayers[0].connectionToClient != connectionToClient) { //Make sure the player is the host
            return;
        }
        
        Debug.Log("Game is Starting.....");

        lobbyUI.SetActive(false); //Sets the lobby UI off for the player

        Room.StartGame(); //Starts the game
    }

    [Command]
    public void CmdForceStartGame()
    {
        // Same first-player check as CmdStartGame; only the room call that follows differs.
        if (Room.RoomPlayers[0].connectionToClient != connectionToClient) { //Make sure the player is the host
            return;
        }

        Debug.Log("Game force is Starting.....");

        lobbyUI.SetActive(false); //Sets the lobby UI off for the player

        Room.ForceStartGame(); //Forces the game to start

    }

}
