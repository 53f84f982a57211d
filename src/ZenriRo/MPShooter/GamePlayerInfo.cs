/*
 * Per-player view over a NetPlayer wrapper. Score, frags and deaths are read from the player's
 * network properties, falling back to cached copies, and written back through private setters. The
 * cached fields hold the last value seen by the Update methods, so each Update call returns how
 * far the network value moved since the previous call, which BaseNetTeamGame forwards to events
 * and team totals.
 */
using ExitGames.Client.Photon;
namespace ZenriRo.MPShooter
{
	public class GamePlayerInfo
	{
		private int _score;
		private int _frags;
		private int _deaths;
		
		/// <summary>
		/// Replaced in the constructor; -1 is the id used for no player.
		/// </summary>
		private NetPlayer _netPlayer = new NetPlayer(-1);
		public GamePlayerInfo(int netId) {
			_netPlayer = new NetPlayer(netId);
		}

		public int netId {
			get {
				return _netPlayer.netId;
			}
		}
		public int teamId {
			get {
				return _netPlayer.teamId;
			}
		}
		public bool isLocal {
			get {
				return NetPlayer.localPlayerNetId == netId;
			}
		}
		/// <summary>
		/// Non-positive ids, such as the -1 placeholder in GameStateInfo, count as invalid.
		/// </summary>
		public bool isValid {
			get {
				return netId > 0;
			}
		}
		private string _name = string.Empty;
		public string name {
			get {
				// Stores the last seen nick, so a missing property returns the previous name.
				_name = _netPlayer.GetProperty<string>("nick", _name);
				return _name;
			}
		}
		
		public int score {
			get {
				return _netPlayer.GetProperty<int>(Properties.Score, _score);
			} private set {
				_netPlayer.SetProperty<int>(Properties.Score, value);
			}
		}
		public int frags {
			get {
				return _netPlayer.GetProperty<int>(Properties.Frags, _frags);
			} private set {
				_netPlayer.SetProperty<int>(Properties.Frags, value);
			}
		}
		public int deaths  {
			get {
				return _netPlayer.GetProperty<int>(Properties.Deaths, _deaths);
			} private set {
				_netPlayer.SetProperty<int>(Properties.Deaths, value);
			}
		}
		public int lastNemesisId {get;set;}

		/// <summary>
		/// Adds to the current network value, not the cache, and writes the sum back.
		/// </summary>
		public void AddScore(int addScore) {
			score += addScore;
		}
		/// <summary>
		/// Example: cache 10 and network 25 return 15, and the cache becomes 25.
		/// </summary>
		public int UpdateLocalScore() {
			int score = this.score;
			int delta = score - _score;
			_score = score;
			return delta;
		}
		public void AddFrags(int addFrags) {
			frags += addFrags;
		}
		public int UpdateLocalFrags() {
			int frags = this.frags;
			int delta = frags-_frags;
			_frags = frags;
			return delta;
		}
		public void AddDeaths(int addDeaths) {
			deaths += addDeaths;
		}
		public int UpdateLocalDeaths() {
			int deaths = this.deaths;
			int delta = deaths-_deaths;
			_deaths = deaths;
			return delta;
		}
		/// <summary>
		/// Zeroes the network values; the cached copies are left as they were.
		/// </summary>
		public void ResetProperties() {
			_netPlayer.SetProperty(Properties.Score, 0);
			_netPlayer.SetProperty(Properties.Frags, 0);
			_netPlayer.SetProperty(Properties.Deaths, 0);
		}


		public static class Properties {
			public const string Score = "score";
			public const string Frags = "frags";
			public const string Deaths = "deaths";
		}

		public static void ResetLocalPlayerProperties() {

		}
	}
}
