/*
 * Runs the base pickup log, then adds scores to the picker's total through the game instance.
 */
using UnityEngine;
namespace ZenriRo.MPShooter
{
	public class PickUpItemCoin : PickUpItem
	{
		public int scores = 10;

        protected override void PickUpAction(int playerNetId, NetActor player)
		{
            base.PickUpAction(playerNetId, player);
            BaseNetTeamGame.instance.AddScore(playerNetId, scores);
		}
	}
}
