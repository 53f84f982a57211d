/*
 * Runs the base pickup action, then adds scores to the picker's total through the game instance.
 */
using UnityEngine;
namespace ZenriRo.MPShooter
{
	public class DropItemCoin : DropItem
	{
		public int scores = 10;

		protected override void PickUpAction ( int playerNetId, NetActor player )
		{
            base.PickUpAction(playerNetId, player);
            BaseNetTeamGame.instance.AddScore(playerNetId, scores);
		}
	}
}
