/*
 * Team deathmatch rules: the master client mirrors both teams' score and frag totals into game
 * properties whenever a player's score or frags change. The time, score and frag limits all end
 * the match, and the winner is decided by frag totals alone.
 */
using UnityEngine;

namespace ZenriRo.MPShooter 
{
	public class TeamDeathmatchGM : BaseNetTeamGame 
	{
		protected override void OnTimeLimit ()
		{
			base.OnTimeLimit ();
			CalckWinnerAndFinishMatch();
		}

		protected override void UpdateGameScoreByPlayerScore (GamePlayerInfo player, int scoresDelta)
		{
			if(PhotonNetwork.isMasterClient)
			{
				// Team index 0 is stored as team1 and index 1 as team2; only the master client
				// writes them.
				this.SetProperty<int>("team1_score", state.teams[0].currentTeamPlayersScore);
                this.SetProperty<int>("team2_score", state.teams[1].currentTeamPlayersScore);
			}
		}

        protected override void UpdateGameFragsByPlayerFrags(GamePlayerInfo player, int fragsDelta)
        {
            if (PhotonNetwork.isMasterClient)
            {
                this.SetProperty<int>("team1_frags", state.teams[0].currentTeamPlayersFrags);
                this.SetProperty<int>("team2_frags", state.teams[1].currentTeamPlayersFrags);
            }
        }

        protected override void OnScoreLimit()
        {
            base.OnScoreLimit();
            CalckWinnerAndFinishMatch();
        }

        protected override void OnFragsLimit()
        {
            base.OnFragsLimit();
            CalckWinnerAndFinishMatch();
        }

        private void CalckWinnerAndFinishMatch()
        {
            int team1Frags = GetProperty<int>("team1_frags", 0);
            int team2Frags = GetProperty<int>("team2_frags", 0);
            // Equal frags, including both 0 when neither property was set, end in a draw passed as
            // -1; otherwise the team with more frags wins. Example: 7 to 5 gives team 0.
            if(team1Frags == team2Frags)
            {
                FinishMatch(-1);
            }
            else
            {
                FinishMatch(team1Frags > team2Frags ? 0 : 1);
            }
        }
	}
}
