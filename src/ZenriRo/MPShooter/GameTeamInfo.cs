/*
 * One team's roster and running score. Players are kept unique by netId, score grows only through
 * AddScore, and the current sums recompute totals from the members' live network values instead.
 */
using System.Collections.Generic;
namespace ZenriRo.MPShooter
{
	public class GameTeamInfo
	{
		public enum Teams {
			Blue,
			Red
		}
		public GameTeamInfo(int id) {
			this.id = id;
		}

		public int id {get;private set;}
		/// <summary>
		/// Becomes true once any local player is added; RemovePlayer never clears it.
		/// </summary>
		public bool isLocal {get; private set;}
	    public bool isWinner    {get;set;}
		public int score {get;private set;}
		public List<GamePlayerInfo> players = new List<GamePlayerInfo>();

		/// <summary>
		/// Sums the live network values of the members listed now, so departed players no longer
		/// count.
		/// </summary>
		public int currentTeamPlayersScore {
			get {
				int score = 0;
				foreach(GamePlayerInfo playerInfo in players) {
					score+=playerInfo.score;
				}
				return score;
			}
		}
		public int currentTeamPlayersFrags {
			get {
				int frags = 0;
				foreach(GamePlayerInfo playerInfo in players) {
					frags+=playerInfo.frags;
				}
				return frags;
			}
		}


		//Add Player. If already exists - ignore
		public GamePlayerInfo AddPlayer(GamePlayerInfo newPlayer) {
			// Matching is by netId only, so a second object with the same id is not added.
			GamePlayerInfo info = players.Find(p => p.netId == newPlayer.netId);
			if (info == null) {
				players.Add(newPlayer);
				isLocal = isLocal || newPlayer.isLocal;
				return newPlayer;
			}
			return info;
		}

		public GamePlayerInfo RemovePlayer(int netId) {
			GamePlayerInfo info = players.Find(p => p.netId == netId);
			if(info != null) {
				players.Remove(info);
			}
			return info;
		}

		public GamePlayerInfo AddScore(int netPlayerId, int addScore) {
			// The teamId check skips a player still listed here after switching teams, so they get
			// no credit.
			GamePlayerInfo pInfo = players.Find(p => p.netId == netPlayerId && p.teamId == id);
			if(pInfo != null ) {
				score += addScore;
				pInfo.AddScore(addScore);
				return pInfo;
			}
			return null;
		}
	}
}
