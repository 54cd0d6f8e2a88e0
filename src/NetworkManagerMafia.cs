using System.Collections;
using System;
using UnityEngine;
using Mirror;
using Discord;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Linq;

/*
    Documentation: https://mirror-networking.gitbook.io/docs/components/network-manager
    API Reference: https://mirror-networking.com/docs/api/Mirror.NetworkManager.html
*/

/*
	NetworkManager is the heart of the Mirror Network System. It's job is to manage all network connections in your game. It has built in functionality to help you get a multiplayer game running quickly, but can be customized to fit almost any need. Only one NetworkManager can exist in a scene.
*/
public class NetworkManagerMafia : NetworkManager
{
    [Header("Room")]
    [SerializeField]
    private NetworkRoomPlayer roomPlayerPrefab = null;

    public List<NetworkRoomPlayer> RoomPlayers { get; } = new List<NetworkRoomPlayer>();

    [Header("game")]
    [SerializeField]
    private NetworkGamePlayer gamePlayerPrefab = null;

    public List<NetworkGamePlayer> GamePlayers { get; } = new List<NetworkGamePlayer>();

    [SerializeField]
    private int minPlayers = 10;

    [Scene]
    [SerializeField]
    private string menuScene = string.Empty;

    [SerializeField]
    private GameObject playerSpawnSystem = null;

    [SerializeField]
    private GameObject LoadingScreen = null;
    [SerializeField]
    private Slider progressSlider = null;
    GameObject UIMain;

    public static event Action OnClientConnected;
    public static event Action OnClientDisconnected;
    public static event Action<NetworkConnection> OnServerReadied;

    public void Update()
    {
        if(Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.F) && Input.GetKey(KeyCode.S))
        {
            if (NetworkServer.active && SceneManager.GetActiveScene().path == menuScene)
            {
                ServerChangeScene("Scene_Map_Village");
            }
        }
    }

    public override void OnStartServer()
    {
        // Gets the prefabs from there folder and forces Unity to always dynamically load them into the game (it is used for dynamic instantiation and not by NetworkManager)
        spawnPrefabs = Resources.LoadAll<GameObject>("SpawnablePrefabs").ToList();
    }

    public override void OnStartClient()
    {
        // Registers the spawnable prefabs on the client so that Mirror can spawn them
        var spawnablePrefabs = Resources.LoadAll<GameObject>("SpawnablePrefabs");

        foreach (GameObject prefab in spawnablePrefabs)
        {
            ClientScene.RegisterPrefab(prefab);
        }
    }

    //When the client connects to the server, notify the listeners
    public override void OnClientConnect(NetworkConnection conn)
    {
        base.OnClientConnect(conn);
        OnClientConnected?.Invoke();
    }


    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);
        OnClientDisconnected?.Invoke();
    }


    //When a client connects to the server, it will be disconnected if the number of players exceeds the limit or if the server is no longer in the menu scene
    public override void OnServerConnect(NetworkConnection conn)
    {
        if (numPlayers > maxConnections)
        {
            conn.Disconnect();
            return;
        }

        if (SceneManager.GetActiveScene().path != menuScene)
        {
            conn.Disconnect();
            return;
        }
    }

    public override void OnServerAddPlayer(NetworkConnection conn)
    {
        if (SceneManager.GetActiveScene().path == menuScene)
        {
            bool isLeader = RoomPlayers.Count == 0;

            NetworkRoomPlayer roomPlayerInstance = Instantiate(roomPlayerPrefab);

            roomPlayerInstance.IsLeader = isLeader;

            NetworkServer.AddPlayerForConnection(conn, roomPlayerInstance.gameObject);
        }
    }

    public override void OnServerDisconnect(NetworkConnection conn)
    {
        if (conn.identity != null)
        {
            var player = conn.identity.GetComponent<NetworkRoomPlayer>();
            RoomPlayers.Remove(player);
            NotifyPlayerOfReadyState();
        }
        base.OnServerDisconnect(conn);
    }

    //notifys the player if ready
    public void NotifyPlayerOfReadyState()
    {
        foreach (var player in RoomPlayers)
        {
            player.HandleReadyToStart(IsReadyToStart());
        }
    }

    //Are we ready to start the game if the min number of player that it requires to be at least met otherwise not
    private bool IsReadyToStart()
    {
        if (numPlayers < minPlayers)
        {

            return false;
        }

        foreach (var player in RoomPlayers)
        {
            if (!player.IsReady)
            {

                return false;
            }
        }


        return true;
    }

    public override void OnStopServer()
    {
        RoomPlayers.Clear();
    }

    public void StartGame()
    {
        if (SceneManager.GetActiveScene().path == menuScene)
        {
            if (!IsReadyToStart())
            {
                return;
            }
            ServerChangeScene("Scene_Map_Village");
        }

    }

    public void ForceStartGame()
    {
        if (SceneManager.GetActiveScene().path == menuScene)
        {
            ServerChangeScene("Scene_Map_Village");
        }


    }


    public override void ServerChangeScene(string newSceneName)
    {
        if (SceneManager.GetActiveScene().path == menuScene && newSceneName.StartsWith("Scene_Map"))
        {
            for (int i = RoomPlayers.Count - 1; i >= 0; i--)
            {


                NetworkConnection conn = RoomPlayers[i].connectionToClient;
                NetworkGamePlayer gamePlayerInstance = Instantiate(gamePlayerPrefab);
                gamePlayerInstance.SetDisplayName(RoomPlayers[i].DisplayName);

                NetworkServer.Destroy(conn.identity.gameObject);

                NetworkServer.ReplacePlayerForConnection(conn, gamePlayerInstance.gameObject, false);


            }
        }

        base.ServerChangeScene(newSceneName);
        StartCoroutine(SceneAsync());
    }

    IEnumerator SceneAsync()
    {
        LoadingScreen.SetActive(true);
        while (loadingSceneAsync.isDone == false)
        {
            float progressValue = Mathf.Clamp01(loadingSceneAsync.progress / 0.9f);
            progressSlider.value = progressValue;
            yield return null;
        }
    }

    public override void OnServerSceneChanged(string sceneName)
    {
        if (sceneName.StartsWith("Scene_Map"))
        {
            GameObject playerSpawnSystemInstance = Instantiate(playerSpawnSystem);
            NetworkServer.Spawn(playerSpawnSystemInstance);
        }

        base.OnServerSceneChanged(sceneName);
    }

    public override void OnServerReady(NetworkConnection conn)
    {
        base.OnServerReady(conn);

        OnServerReadied?.Invoke(conn);
    }


}
