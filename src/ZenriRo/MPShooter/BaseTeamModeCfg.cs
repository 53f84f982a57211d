/*
 * Match settings loaded by id in BaseNetTeamGame.Awake; a value of 0 disables the frag, score or
 * time limit.
 */
namespace ZenriRo.MPShooter 
{
	public class BaseTeamModeCfg
	{
		public string id;
		public int fragLimit;
		public int scoreLimit;
		public int killScore = 10;
		public float timeLimitSec = 180;
		public int minPlayersForStart = 1;
		public float xpPerKill = 0;
		public float xpPerScore = 0;
		public float winBonusPercent = 100f;
	}
}
