/*
 * Scene marker listing the item prefabs for one spawn point and the minimum and maximum period
 * between spawns.
 */
using UnityEngine;
namespace ZenriRo.MPShooter
{
	public class PickUpItemSpawnPoint : MonoBehaviour
	{
		public GameObject[] itemsPrefabs;
		public float minPeriodTime;
		public float maxPeriodTime;
	}
}
