/*
 * Client-side mirror of the match: its phase, result and kick reason, a flat list of known
 * players, two team lists indexed 0 and 1, and the local reward. BaseNetTeamGame updates it from
 * Photon callbacks. Players are matched by Photon player ID, and the same GamePlayerInfo object is
 * shared between the flat list and its team list.
 */
using System.Collections.Generic;
namespace ZenriRo.MPShooter 
{
	public class GameStateInfo 
	{
		public GameStateInfo() {
			// Placeholder with netId -1, so callers have an object before the local player
			// registers; its isValid is false.
			localPlayerInfo = new GamePlayerInfo(-1);
		}

		public enum State {
			WaitingPlayers,
			InProgress,
			Finished,
			Kicked
		}
		
		public enum Result {
			None,
			Win,
			Lose,
			Draw
		}
		public State state;
		public Result result;
		public BaseNetTeamGame.KickReason kickReason = BaseNetTeamGame.KickReason.None;
		
		public GamePlayerInfo localPlayerInfo	{get;private set;}
		private GameTeamInfo[] _teams = {new GameTeamInfo(0), new GameTeamInfo(1)};
		public GameTeamInfo[] teams {
			get {
				return _teams;
			}
		}
		private List<GamePlayerInfo> _players = new List<GamePlayerInfo>();
		public List<GamePlayerInfo> players {
			get{
				return _players;
			}
		}
		public GameRewardInfo reward = new GameRewardInfo();



		public GamePlayerInfo GetPlayer(int netId) {
			return players.Find(p => p.netId == netId);
		}
		
		public GamePlayerInfo RefreshPlayer(PhotonPlayer photonPlayer) {
			// Reuses an existing GamePlayerInfo so its cached counters survive, and re-files it
			// under its current teamId.
			GamePlayerInfo info = RemovePlayer(photonPlayer);
			return info != null ? AddPlayer (info) : AddPlayer(photonPlayer);
		}
		
		public GamePlayerInfo AddPlayer(PhotonPlayer photonPlayer) {
			GamePlayerInfo newPlayer = new GamePlayerInfo(photonPlayer.ID);
			return AddPlayer(newPlayer);
		}
		
		public GamePlayerInfo AddPlayer(GamePlayerInfo newPlayer) {
			if(newPlayer == null) {
				return null;
			}
			players.Add(newPlayer);
			// Players with a negative teamId stay out of the team lists; the team array has two
			// entries, so any other teamId must be 0 or 1.
			if(newPlayer.teamId >= 0) {
				_teams[newPlayer.teamId].AddPlayer(newPlayer);
			}
			// Only a local player replaces the placeholder, and each later local add replaces it
			// again.
			if(newPlayer.isLocal) {
				localPlayerInfo = newPlayer;
			}
			return newPlayer;
		}

		public GamePlayerInfo RemovePlayer(PhotonPlayer photonPlayer) {
			GamePlayerInfo info = players.Find(p => p.netId == photonPlayer.ID);
			if(info != null) {
				players.Remove(info);
			}
			// Clears the player from every team, even if they were not in the flat list.
			foreach(GameTeamInfo team in teams) {
				team.RemovePlayer(photonPlayer.ID);
			}
			return info;
		}
		
		/// <summary>
		/// Credits the first team that lists this player with a matching teamId; if none does,
		/// nothing is added and null is returned.
		/// </summary>
		public GamePlayerInfo AddScore(int netId, int addScore) {
			foreach(GameTeamInfo team in teams) {
				GamePlayerInfo pInfo = team.AddScore(netId, addScore);
				if(pInfo != null) {
					return pInfo;
				} 
			}
			return null;
		}

		public GamePlayerInfo UpdateScores(PhotonPlayer photonPlayer, out int scoresDelta) {
			scoresDelta = 0;
			GamePlayerInfo playerInfo = players.Find(p => p.netId == photonPlayer.ID);
			if(playerInfo == null) {
				return null;
			}
			scoresDelta = playerInfo.UpdateLocalScore();
			return playerInfo;
		}
	}
}
