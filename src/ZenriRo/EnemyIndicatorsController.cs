/*
 * Creates an enemy-pointing indicator for each enemy of the local player, as children of this
 * object. Start runs only on the local actor: it covers actors that already exist, then subscribes
 * to the static spawn event for later ones. OnDestroy removes that subscription, so the static
 * event does not keep calling a destroyed controller.
 */
using UnityEngine;
using ZenriRo.MPShooter;

namespace ZenriRo
{
	public class EnemyIndicatorsController : MonoBehaviour 
	{
		public GameObject enemyIndicatorPrefab;
		public GameObject enemyIndicatorTarget;
		private NetActor _player;
		
		void Start()
		{
			_player = gameObject.transform.root.GetComponentInChildren<NetActor>();
			// Only the local player sees enemy indicators, so on remote copies the component
			// switches itself off before it subscribes.
			if(!_player.isLocal)
			{
				enabled = false;
				return;
			}

			CreateIndicatorsForPresentedEnemies();
			NetActor.onPlayerSpawned += OnPlayerSpawned;
		}

		void CreateIndicatorsForPresentedEnemies()
		{
			foreach(NetActor actor in Actor.allActors)
			{
				// Any actor whose team differs from the player's counts as an enemy.
				if(actor.teamId != _player.teamId)
				{
					OnTargetAdded(actor.transform);
				}
			}
		}
		
		void OnDestroy()
		{
			NetActor.onPlayerSpawned -= OnPlayerSpawned;
		}
		
		void OnPlayerSpawned(NetActor actor)
		{
			if(actor.teamId != _player.teamId)
			{
				OnTargetAdded(actor.transform);
			}					
		}
		
		private void OnTargetAdded(Transform target)
		{
			GameObject indicatorGameObject = (GameObject)Instantiate(enemyIndicatorPrefab);
			indicatorGameObject.transform.SetParent(gameObject.transform, false);
			EnemyIndicator indicator = indicatorGameObject.GetComponent<EnemyIndicator>();
			// The indicator tracks this Transform and destroys itself once the Transform becomes
			// null.
			indicator.targetTransform = target;
		}
	}
}
