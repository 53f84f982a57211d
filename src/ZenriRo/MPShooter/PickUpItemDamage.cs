/*
 * Pickup that damages only the local player on each client: the picker when radius is zero or
 * less, otherwise anyone within radius of the item, with the owner credited in the hit info.
 */
using UnityEngine;
namespace ZenriRo.MPShooter
{
	public class PickUpItemDamage : PickUpItem
	{   
		public float damageVal = 1f;
		public float radius = 0.5f;

		protected override void PickUpAction (int playerNetId, NetActor player)
		{
			if(radius <= 0)
			{
				if(NetActor.localPlayer == player)
				{
					MakeDamage (NetActor.localPlayer);
				}
			}
			else if(NetActor.localPlayer != null)
			{
				var distance = (NetActor.localPlayer.transform.position - transform.position).magnitude;
				if(distance <= radius)
				{
					MakeDamage (NetActor.localPlayer);
				}
			}
		}

		private void MakeDamage(NetActor player)
		{
			player.destructible.Damage (damageVal, new AffectHitInfo (null, NetActor.GetByNetId (ownerPlayerNetId), new NetActor.HitCustomInfo(this.ownerPlayerNetId)));
		}

		private void Explode()
		{
			_photonView.RPC("ExplodeRPC", PhotonTargets.All);
		}

		[RPC]
		private void ExplodeRPC()
		{
			// Id -1 never equals a non-negative owner id, so the owner check passes and no player
			// is the picker.
			PickUp(-1);
		}
	}
}
