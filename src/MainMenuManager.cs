using UnityEngine;

public class MainMenuManager : MonoBehaviour
{
    //handles the UI for the Main Menu Panels and Profile

    [SerializeField]
    private NetworkManagerMafia networkManager;

    public GameObject settingsPanel;

    public GameObject profilePanel;

    public GameObject shopPanel;

    public GameObject playPanel;

    public GameObject mainMenuPanel;

    public GameObject landingPagePanel;
    public GameObject loadingScreenPanel;

    public DiscordScript Discord;

    public int numberOfPlayers;
    public bool isHosting;

    public void Start()
    {
        Discord = FindObjectOfType<DiscordScript>();
        this.numberOfPlayers = networkManager.RoomPlayers.Count;
    }

    public void Update()
    {
        // If current lobby player count at Main Menu is not equal to the last checked player count in networking code and that we are the host and that discord is enabled, update discord
        if(this.numberOfPlayers != networkManager.RoomPlayers.Count && isHosting && Discord.EnabledDiscord == true)
        {
            this.numberOfPlayers = networkManager.RoomPlayers.Count;
            Discord.State = "Waiting for players (" + networkManager.RoomPlayers.Count + "/10)";
            Discord.Details = "Chilling in the Main Menu";
            Discord.TimestampsType = DiscordScript.StampType.Elapsed;
            Discord.UpdateRPC();
        }
    }

    //Button listener to open the Play Panel
    public void onPlayPressed()
    {
        playPanel.SetActive(true);
        profilePanel.SetActive(false);
        shopPanel.SetActive(false);
        settingsPanel.SetActive(false);
        mainMenuPanel.SetActive(false);

        // if discord is hooked up, we set the state, details and time one by one to update discord RPC
        if (Discord.EnabledDiscord == true)
        {
            Discord.State = "Searching for a game";
            Discord.Details = "Chilling in the Main Menu";
            Discord.TimestampsType = DiscordScript.StampType.Elapsed;
            Discord.UpdateRPC();
        }
    }

    //goes back to Main Menu, used for backing up from any so-called Panels in the programs
    public void OnBackPressed()
    {
        playPanel.SetActive(false);
        profilePanel.SetActive(false);
        shopPanel.SetActive(false);
        settingsPanel.SetActive(false);
        mainMenuPanel.SetActive(true);

        // if discord is hooked up, we set the state, details and time one by one to update discord RPC
        if (Discord.EnabledDiscord == true)
        {
            Discord.State = "Main Menu";
            Discord.Details = "Chilling in the Main Menu";
            Discord.TimestampsType = DiscordScript.StampType.Elapsed;
            Discord.UpdateRPC();
        }
    }

    //Button listener to open the Profile Panel
    public void onProfilePressed()
    {
        playPanel.SetActive(false);
        profilePanel.SetActive(true);
        shopPanel.SetActive(false);
        settingsPanel.SetActive(false);
        mainMenuPanel.SetActive(false);

        // if discord is hooked up, we set the state, details and time one by one to update discord RPC
        if (Discord.EnabledDiscord == true)
        {
            Discord.State = "Checking the profile";
            Discord.Details = "Chilling in the Main Menu";
            Discord.TimestampsType = DiscordScript.StampType.Elapsed;
            Discord.UpdateRPC();
        }
    }

    //Button listener to open the Settings Panel
    public void onSettingsPressed()
    {
        playPanel.SetActive(false);
        profilePanel.SetActive(false);
        shopPanel.SetActive(false);
        settingsPanel.SetActive(true);
        mainMenuPanel.SetActive(false);

        // if discord is hooked up, we set the state, details and time one by one to update discord RPC
        if (Discord.EnabledDiscord == true)
        {
            Discord.State = "Changing some settings";
            Discord.Details = "Chilling in the Main Menu";
            Discord.TimestampsType = DiscordScript.StampType.Elapsed;
            Discord.UpdateRPC();
        }
    }

    //Button listener to open the Shop Panel
    public void onShopPressed()
    {
        playPanel.SetActive(false);
        profilePanel.SetActive(false);
        shopPanel.SetActive(true);
        settingsPanel.SetActive(false);
        mainMenuPanel.SetActive(false);

        // if discord is hooked up, we set the state, details and time one by one to update discord RPC
        if (Discord.EnabledDiscord == true)
        {
            Discord.State = "Checking the shop out";
            Discord.Details = "Chilling in the Main Menu";
            Discord.TimestampsType = DiscordScript.StampType.Elapsed;
            Discord.UpdateRPC();
        }
    }

    public void onQuitPressed()
    {
        Application.Quit();
    }

    //host room function, starts hosting a lobby and hides the landing page
    public void HostLobby()
    {
        isHosting = true;
        networkManager.StartHost();

        landingPagePanel.SetActive(false);

        // if discord is hooked up, we set the state, details and time one by one to update discord RPC
        if (Discord.EnabledDiscord == true)
        {
            Discord.State = "Waiting for players (" + networkManager.RoomPlayers.Count + "/10)";
            Discord.Details = "Chilling in the Main Menu";
            Discord.TimestampsType = DiscordScript.StampType.Elapsed;
            Discord.UpdateRPC();
        }
    }
}
