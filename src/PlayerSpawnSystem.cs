/*
 * On the server, spawns one house and one player for each connection that the network manager
 * reports as readied, and gives each connection the next spawn point. Spawn points are added and
 * removed through the static methods. The shared list is re-sorted by sibling index on every add.
 * The player is placed at the house's child named House Target, and both objects are owned by that
 * connection.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using System.Linq;

public class PlayerSpawnSystem : NetworkBehaviour
{
    [SerializeField] private GameObject playerPrefab = null;
    [SerializeField] private GameObject housePrefab = null;

    /// <summary>
    /// Static, so it is shared by every instance. nextIndex belongs to each instance and counts
    /// completed spawns.
    /// </summary>
    private static List<Transform> spawnPoints = new List<Transform>();
    private int nextIndex = 0;

    public static void AddSpawnPoint(Transform transform)
    {
        spawnPoints.Add(transform);

        // Sorting by sibling index makes the order follow the hierarchy instead of the order of
        // adding. Points under different parents can share an index.
        spawnPoints = spawnPoints.OrderBy(x => x.GetSiblingIndex()).ToList();
    }

    public static void RemoveSpawnPoint(Transform transform) => spawnPoints.Remove(transform);

    /// <summary>
    /// The subscription is removed in OnDestroy, which runs only on the server, so a destroyed
    /// system no longer receives ready events.
    /// </summary>
    public override void OnStartServer() => NetworkManagerMafia.OnServerReadied += SpawnPlayer;

    [ServerCallback]
    public void OnDestroy()
    {
        NetworkManagerMafia.OnServerReadied -= SpawnPlayer;
    }

    [Server]
    public void SpawnPlayer(NetworkConnection conn)
    {
        // ElementAtOrDefault returns null past the end of the list. With four points, a fifth
        // player logs this error and is not spawned. nextIndex does not advance, so every later
        // player fails the same way.
        if (spawnPoints.ElementAtOrDefault(nextIndex) == null)
        {
            Debug.LogError($"Missing SpawnPoint {nextIndex}");
            return;
        }

        GameObject currentHouse = GameObject.Instantiate(housePrefab, spawnPoints[nextIndex].position, spawnPoints[nextIndex].rotation); //instantiates (spawns) the house prefab 
        NetworkServer.Spawn(currentHouse, conn); //Spawns the house on the network

        // Find needs a direct child named exactly House Target; if there is none it returns null
        // and the next line throws.
        Transform child = currentHouse.transform.Find("House Target"); //Sets the pivot point in the world for the player to spawn in the house prefab

        GameObject currentPlayer = GameObject.Instantiate(playerPrefab, child.position, child.rotation); //instantiates (spawns) the player prefab
        NetworkServer.Spawn(currentPlayer, conn); //Spawns the player on the network

        nextIndex++;
    }

}
