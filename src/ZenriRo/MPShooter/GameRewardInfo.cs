/*
 * Reward totals filled by BaseNetTeamGame.ApplyReward and given to the local user.
 */
using UnityEngine;
namespace ZenriRo.MPShooter
{
	public class GameRewardInfo 
	{
		public int totalXP;
		public int totalSC;
		public int totalHC;
	}
}
