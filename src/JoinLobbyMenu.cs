using TMPro;
using UnityEngine;
using Mirror;
using Discord;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// handles the join lobby menu initiation and the function for connecting client to the server
public class JoinLobbyMenu : MonoBehaviour
{
    [SerializeField]
    private NetworkManagerMafia networkManager;

    [Header("UI")]
    [SerializeField]
    private GameObject landingPagePanel = null;
    [SerializeField]
    private TMP_InputField ipAddressInputField = null;
    [SerializeField]
    private Button joinButton = null;

    private DiscordScript Discord;

    public int numberOfPlayers;
    public bool isInLobby;

    public void Start()
    {
        Discord = FindObjectOfType<DiscordScript>();
        this.numberOfPlayers = networkManager.RoomPlayers.Count;
    }

    // If current lobby player count is not equal to the last checked player count in networking code and that we are in the lobby and that discord is enabled, update discord
    public void Update()
    {
        if (this.numberOfPlayers != networkManager.RoomPlayers.Count && isInLobby && Discord.EnabledDiscord == true)
        {
            this.numberOfPlayers = networkManager.RoomPlayers.Count;
            Discord.State = "Waiting for players (" + networkManager.RoomPlayers.Count + "/10)";
            Discord.Details = "Chilling in the Main Menu";
            Discord.TimestampsType = DiscordScript.StampType.Elapsed;
            Discord.UpdateRPC();
        }
    }


    private void OnEnable()
    {
        NetworkManagerMafia.OnClientConnected += HandleClientConnected;
        NetworkManagerMafia.OnClientDisconnected += HandleClientDisconnected;
    }

    private void OnDisable()
    {
        NetworkManagerMafia.OnClientConnected -= HandleClientConnected;
        NetworkManagerMafia.OnClientDisconnected -= HandleClientDisconnected;
    }

    //Function to join into a hosted server and open in game menu for its lobby
    public void JoinLobby()
    {
        string ipAddress = ipAddressInputField.text;

        networkManager.networkAddress = ipAddress;
        networkManager.StartClient();

        joinButton.interactable = false;

        isInLobby = true;

        // if discord is hooked up, we set the state, details and time one by one to update discord RPC
        if (Discord.EnabledDiscord == true)
        {
            Discord.State = "Waiting for players (" + networkManager.RoomPlayers.Count + "/10)";
            Discord.Details = "Chilling in the Main Menu";
            Discord.TimestampsType = DiscordScript.StampType.Elapsed;
            Discord.UpdateRPC();
        }
    }

    private void HandleClientConnected()
    {
        joinButton.interactable = true;
        landingPagePanel.SetActive(false);
    }

    private void HandleClientDisconnected()
    {
        joinButton.interactable = true;
    }
}
