/*
 * Team mode where each team total is the sum of its current members' scores or frags. The master
 * rewrites both totals on every change or departure instead of adding deltas, so a leaver's points
 * drop out. Any of the time, score or frag limits ends the match, and the winner is always picked
 * by score total, whichever limit fired.
 */
using UnityEngine;
namespace ZenriRo.MPShooter
{
	public class TeamCoinsCollectionGM : BaseNetTeamGame
	{
		override protected void OnTimeLimit() {
			base.OnTimeLimit();
			CalckWinnerAndFinishMatch();
		}

		override protected void UpdateGameScoreByPlayerScore(GamePlayerInfo player, int scoresDelta)	{
			if(PhotonNetwork.isMasterClient) {
				SetProperty(Properties.TeamBlueScore, state.teams[0].currentTeamPlayersScore);
				SetProperty(Properties.TeamRedScore, state.teams[1].currentTeamPlayersScore);
			}
		}

		override protected void UpdateGameFragsByPlayerFrags(GamePlayerInfo player, int fragsDelta) {
			if(PhotonNetwork.isMasterClient) {
				SetProperty(Properties.TeamBlueFrags, state.teams[0].currentTeamPlayersFrags);
				SetProperty(Properties.TeamRedFrags, state.teams[1].currentTeamPlayersFrags);
			}
		}

		override protected void OnScoreLimit()	{
			base.OnScoreLimit();
			CalckWinnerAndFinishMatch();
		}

		override protected void OnFragsLimit() {
			base.OnFragsLimit();
			CalckWinnerAndFinishMatch();
		}

		/// <summary>
		/// Equal totals, including 0 vs 0, end in a draw through -1. Otherwise the higher score
		/// wins: 50 vs 40 gives blue (0).
		/// </summary>
		void CalckWinnerAndFinishMatch() {
			int scoresBlue = GetProperty<int>(Properties.TeamBlueScore, 0);
			int scoresRed = GetProperty<int>(Properties.TeamRedScore, 0);
			if(scoresBlue == scoresRed) {
				FinishMatch(-1);
			} else {
				FinishMatch(scoresBlue>scoresRed?0:1);
			}
		}

	}
}
