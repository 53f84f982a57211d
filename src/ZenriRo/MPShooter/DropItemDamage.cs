/*
 * A dropped item that explodes after timeToLife seconds: the owning client schedules Explode,
 * which sends an RPC to all clients, and each one calls PickUp with player id -1. PickUpAction
 * damages only the local player on the client where it runs, either when that player is the picker
 * (radius zero or less) or when it is within radius of the item.
 */
using UnityEngine;
namespace ZenriRo.MPShooter
{
	public class DropItemDamage : DropItem
	{
		public float damageVal = 1f;
		public float radius = 0.5f;
		public float timeToLife = 2f;

		protected override void Start ()
		{
			base.Start ();
			// Only the owner schedules the timer, so one explosion RPC is sent.
			if(_photonView.isMine)
			{
				Invoke("Explode", timeToLife);
			}
		}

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
				// Example: a local player 0.3 units away with radius 0.5 takes damage; at 0.6
				// nothing happens.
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
			PickUp(-1);
		}
	}
}
