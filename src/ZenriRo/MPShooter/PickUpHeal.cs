/*
 * On pickup, heals the picker by healValue and credits the item's owner in the hit info; a null
 * picker gets nothing.
 */
using UnityEngine;
namespace ZenriRo.MPShooter
{
	public class PickUpHeal : PickUpItem
	{
		public float healValue;

		protected override void PickUpAction(int playerNetId, NetActor player)
		{
			if(player != null){
				player.destructible.Heal( healValue, new AffectHitInfo (null, NetActor.GetByNetId (ownerPlayerNetId), new NetActor.HitCustomInfo(this.ownerPlayerNetId)) );
			}
		}
	}
}
