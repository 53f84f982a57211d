/*
 * When the Photon client joins a room, each configured prefab is network-instantiated at its spawn
 * point's position and rotation.
 */
using UnityEngine;

public class SimpleOnJoinSpawner : UnityEngine.MonoBehaviour
{
  public SimpleOnJoinSpawner.SpawnInfo[] spawns;

  public void OnJoinedRoom()
  {
    foreach (SimpleOnJoinSpawner.SpawnInfo spawn in this.spawns)
    {
      // Entries missing a prefab or spawn point are skipped; the prefab is instantiated by name,
      // in group 0.
      if (spawn.prefab != null && spawn.spawnPoint != null)
        PhotonNetwork.Instantiate(spawn.prefab.name, spawn.spawnPoint.position, spawn.spawnPoint.rotation, 0);
    }
  }

  [System.Serializable]
  public class SpawnInfo
  {
    public GameObject prefab;
    public Transform spawnPoint;
  }
}
