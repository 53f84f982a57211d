using System.Collections;
using UnityEngine;

namespace ZenriRo.MPShooter
{
	/// <summary>
	/// Keeps the level's spawn points (its children) filled: a free point gets a random item of its
	/// prefabs after a random time between its min and max period. Only the master creates items.
	/// </summary>
	public class PickUpItemSpawner : MonoBehaviour
	{
		private static PickUpItemSpawner _instance;

		private PickUpItemSpawnPoint[] _points;
		private bool[] _occupied;

		void Awake()
		{
			_instance = this;
			_points = GetComponentsInChildren<PickUpItemSpawnPoint>();
			_occupied = new bool[_points.Length];
		}

		void Start()
		{
			for (int i = 0; i < _points.Length; ++i)
			{
				if (!_occupied[i])
					StartCoroutine(SpawnCoroutine(i));
			}
		}

		/// <summary>
		/// A drop (index -1) or a level without a spawner is ignored.
		/// </summary>
		public static void RegisterItemOnSpawnPoint(int pointIdx)
		{
			if (IsValidPoint(pointIdx))
				_instance._occupied[pointIdx] = true;
		}

		public static void ItemPickedOnSpawnPoint(int pointIdx)
		{
			if (IsValidPoint(pointIdx))
			{
				_instance._occupied[pointIdx] = false;
				_instance.StartCoroutine(_instance.SpawnCoroutine(pointIdx));
			}
		}

		private static bool IsValidPoint(int pointIdx)
		{
			return _instance != null && pointIdx >= 0 && pointIdx < _instance._points.Length;
		}

		private IEnumerator SpawnCoroutine(int pointIdx)
		{
			var point = _points[pointIdx];
			yield return new WaitForSeconds(Random.Range(point.minPeriodTime, point.maxPeriodTime));

			// Every client waits, so a new master still fills the point.
			if (PhotonNetwork.isMasterClient && !_occupied[pointIdx] && point.itemsPrefabs.Length > 0)
			{
				var prefab = point.itemsPrefabs[Random.Range(0, point.itemsPrefabs.Length)];
				PhotonNetwork.Instantiate("PickUpItems/" + prefab.name, point.transform.position, point.transform.rotation, 0,
					PickUpItem.FillInstantiationData(pointIdx, -1));
			}
		}
	}
}
