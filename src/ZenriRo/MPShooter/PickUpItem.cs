/*
 * Networked pickup whose Photon instantiation data carries a spawn point index and an owner net
 * id. Only the owning client reacts to contact: PickUp marks the item taken, broadcasts
 * OnPickedUpRPC to all clients and destroys the item over the network. Each client then runs
 * PickUpAction, plays the cached effect, reports the spawn point as picked and raises
 * onItemPicked. Subclasses change the effect by overriding PickUpAction.
 */
using UnityEngine;
namespace ZenriRo.MPShooter
{
	[RequireComponent(typeof(PhotonView))]
    [RequireComponent(typeof(Collider))]
	public class PickUpItem : MonoBehaviour
	{
		public static System.Action<PickUpItem, int, NetActor> onItemPicked;
		
		public enum DataFields
		{
			spawnPointIdx,
			ownerPlayerNetId,
		}
		
		public int spawnPointIdx{
			get{
				// -1 when there is no view or no instantiation data.
				if(_photonView == null || _photonView.instantiationData == null){
					return -1;
				}
				return (int)_photonView.instantiationData[(int)DataFields.spawnPointIdx];
			}
		}
		
		public int ownerPlayerNetId{
			get{
				if(_photonView == null || _photonView.instantiationData == null){
					return -1;
				}
				return (int)_photonView.instantiationData[(int)DataFields.ownerPlayerNetId];
			}
		}
		
		/// <summary>
		/// The order must match DataFields: index 0 is the spawn point, index 1 the owner.
		/// </summary>
		public static object[] FillInstantiationData(int spawnPointIdx, int ownerNetId)
		{
            return new object[]{spawnPointIdx, ownerNetId};
		}
		
		public GameObject pickUpFXPrefab;
		public float dropPeriod = 1f;
		
		protected PhotonView _photonView;
		private LocalGOCache.CacheEntry _pickUpFXCache;
		private bool _pickedUp = false;

		protected virtual void Awake ()
		{
			_photonView = GetComponent<PhotonView>();
			PickUpItemSpawner.RegisterItemOnSpawnPoint(spawnPointIdx);
		}

		protected virtual void Start ()
		{
			_pickUpFXCache = LocalGOCache.Get(pickUpFXPrefab);
		}

		protected virtual void OnTriggerEnter(Collider other)
		{
			if(!_photonView.isMine || _pickedUp)
				return;
			
			// Searching from the root lets a collider on any child of the player count.
			var player = other.transform.root.GetComponentInChildren<NetActor>();
			if(player != null)
			{
				PickUp (player.netId);
			}
		}

		protected virtual void PickUp (int playerNetId)
		{
			// The owner cannot take its own item, an owner id below 0 lets anyone take it, and
			// _pickedUp blocks a second pickup before the destroy completes.
			if(!_photonView.isMine || _pickedUp || (ownerPlayerNetId >= 0 && playerNetId == ownerPlayerNetId))
			{
				return;
			}

			_pickedUp = true;
			_photonView.RPC("OnPickedUpRPC", PhotonTargets.All, playerNetId);
			PhotonNetwork.Destroy(gameObject);
		}

		[RPC]
		protected void OnPickedUpRPC(int playerNetId)
		{
			// Each client resolves the id to its own actor before running OnPickedUp.
			OnPickedUp(playerNetId, NetActor.GetByNetId(playerNetId));
		}

		protected virtual void OnPickedUp(int playerNetId, NetActor player)
		{
			PickUpAction(playerNetId, player);
			PlayPickUpFX();

			PickUpItemSpawner.ItemPickedOnSpawnPoint(spawnPointIdx);

            if (onItemPicked != null)
            {
                onItemPicked(this, playerNetId, player);
            }
		}

		protected virtual void PlayPickUpFX()
		{
			if(_pickUpFXCache != null)
			{
                // The effect is placed at the item's position on each client.
                _pickUpFXCache.ActivateInstance().transform.position = transform.position;
			}
		}

		protected virtual void PickUpAction(int playerNetId, NetActor player)
		{
			Debug.Log(string.Format("Player {0} ({1}) picked item {2} on point {3}", player != null ? player.name : null, playerNetId, name, spawnPointIdx));
		}
	}
}
