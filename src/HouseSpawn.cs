/*
 * Adds each Transform in spawnPoints to PlayerSpawnSystem on Awake and removes the same ones when
 * this object is destroyed.
 */
using UnityEngine;

public class HouseSpawn : MonoBehaviour
{
    [SerializeField] public Transform[] spawnPoints;

    public void Awake()
    {
        foreach (Transform spawnPoint in spawnPoints)
            PlayerSpawnSystem.AddSpawnPoint(spawnPoint);
    }

    public void OnDestroy()
    {
        foreach (Transform spawnPoint in spawnPoints)
            PlayerSpawnSystem.RemoveSpawnPoint(spawnPoint);
    }

}
