/*
 * Runs a two-team networked match on Photon: it puts joining players on team 0 or 1, starts the
 * match once the master client sees enough players on both teams, tracks per-player and per-team
 * score, frags and deaths, and reacts to time, score and frag limits. Shared match data sits in
 * Photon room custom properties: start time, team totals, team marks and heartbeat. The code here
 * writes these only from the master client. Every client mirrors players and teams in the
 * GameStateInfo held in state. PUN callbacks and the KickRPC and StartMatchRPC calls drive the
 * state changes. The limit hooks are virtual so subclasses can turn them into FinishMatch, and a
 * heartbeat coroutine makes clients leave when the master stops refreshing its timestamp.
 */
using UnityEngine;
using System;
using System.Collections;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
namespace ZenriRo.MPShooter
{
	[RequireComponent(typeof(PhotonView))]
	public class BaseNetTeamGame : MonoBehaviour 
	{
		/// <summary>
		/// Static, so listeners can subscribe before any instance exists; it is raised in Awake and
		/// set to null in OnDestroy, which drops every subscriber.
		/// </summary>
		public static event Action<BaseNetTeamGame> onGameModeActivated;
		public event Action<GamePlayerInfo> onPlayerJoined;
		public event Action<GamePlayerInfo> onPlayerLeave;
		public event Action<GamePlayerInfo,int> onPlayerScoreChanged;
		public event Action<GamePlayerInfo,int> onPlayerFragsChanged;
		public event Action<GamePlayerInfo,int> onPlayerDeathsChanged;
		public event Action<BaseNetTeamGame> onMatchStarted;
		public event Action<BaseNetTeamGame> onTimeLimitChanged;
		public event Action<BaseNetTeamGame> onTimeIsOver;
		public event Action<BaseNetTeamGame> onMatchFinished;
		public event Action<BaseNetTeamGame> onTeamsScoreChanged;
		public event Action<BaseNetTeamGame> onTeamsFragsChanged;
		public event Action<BaseNetTeamGame> onNetworkProblem;
        /// <summary>
        /// Raised at the end of ApplyReward, after state.reward is filled and the user data is
        /// saved.
        /// </summary>
        public event Action<BaseNetTeamGame> onLocalUserRewarded;
        public event Action<BaseNetTeamGame,KickReason> onKicked;
		

		#region "Game Properties"

		/// <summary>
		/// Kept so StartTimeLimitCoroutine can stop a running countdown before it starts a new one.
		/// </summary>
		protected IEnumerator _timeLimitCoroutine;

		public string cfgId = string.Empty;
		/// <summary>
		/// Seconds between master heartbeat writes; each client gives up after 1.5 times this
		/// without a fresh heartbeat.
		/// </summary>
		public float heartBeatPeriod = 3f;
		public readonly GameStateInfo state = new GameStateInfo();
		/// <summary>
		/// Set in Awake and cleared in OnDestroy; if several instances exist, the last one to run
		/// Awake is the one stored.
		/// </summary>
		public static BaseNetTeamGame instance{get;protected set;}
        public BaseTeamModeCfg cfg {
            get {
                return _cfg;
            }
        }
		/// <summary>
		/// Seconds until start time plus the limit, clamped at 0. For example, start 100, limit 180
		/// and network time 250 give 30. Returns 0 when no limit is configured; with no start time
		/// yet, the start reads as 0.
		/// </summary>
		public float matchRestTime {
            get {
                if (cfg.timeLimitSec > 0) {
                    float endTime = GetProperty<float>(Properties.StartTime, 0) + cfg.timeLimitSec;
                    return Mathf.Max(0, (float)(endTime - PhotonNetwork.time));
                } else {
                    return 0;
                }
            }
        }
        /// <summary>
        /// True only once a start time has been published in the room, not merely configured.
        /// </summary>
        public bool isTimelimitSet   {
            get {
                return IsPropertySet(Properties.StartTime);
            } 
        }
        /// <summary>
        /// Empty when the room has no blue mark; MasterAssignPlayerTeam treats empty as unset.
        /// </summary>
        public string teamBlueMark {
            get {
                return GetProperty<string>(Properties.TeamBlueMark, string.Empty);
            }
        }
        public string teamRedMark {
            get {
                return GetProperty<string>(Properties.TeamRedMark, string.Empty);
            }
        }
        /// <summary>
        /// Read from the room as an int and cast, so an absent key yields FreeForAll.
        /// </summary>
        public TeamSetupRules teamSetupRules {
            get {
                return (TeamSetupRules)GetProperty<int>(Properties.TeamSetup, 0);
            }
        }

		/// <summary>
		/// Sent as an int through KickRPC and stored in state.kickReason on the kicked client.
		/// </summary>
		public enum KickReason {
			None = 0,
			Heartbeat,
			NotAllowedForThisGame,
			NoMoreRoomInTeam
		}

		public enum TeamSetupRules {
			FreeForAll,
			TeamVsWorld,
			TeamVsTeam
		}
		/// <summary>
		/// Keys of the room custom properties seen by all clients; team 0 is blue and team 1 is red
		/// throughout.
		/// </summary>
		public static class Properties {
            public const string StartTime = "start_time";
            public const string TeamBlueScore = "team1_score";
            public const string TeamRedScore = "team2_score";
            public const string TeamBlueFrags = "team1_frags";
            public const string TeamRedFrags = "team2_frags";
            public const string TeamBlueMark = "C0";
            public const string TeamRedMark = "C1";
            public const string TeamSetup = "team_setup";
            public const string LastHeartBeat = "last_hb";
        }
		#endregion
		protected PhotonView _photonView;
		protected BaseTeamModeCfg _cfg = new BaseTeamModeCfg();
		/// <summary>
		/// Cap per team, applied only in the branches that use team marks; the balanced assignment
		/// without marks has no cap.
		/// </summary>
		protected const int _maxTeamPlayersCount = 3;
		
		#region "Unity Methods"
		/// <summary>
		/// Falls back to the default BaseTeamModeCfg when no config matches cfgId.
		/// </summary>
		virtual protected void Awake () {
			_photonView = GetComponent<PhotonView>();
			instance = this;
			_cfg = Env.configs.GetConfig<BaseTeamModeCfg>(cfgId) ?? _cfg;
			if(onGameModeActivated != null) {
				onGameModeActivated(this);
			}
		}
		
		/// <summary>
		/// Registers players already in the room, then lets the master assign its own team; later
		/// joiners are assigned in OnPhotonPlayerConnected.
		/// </summary>
		virtual protected void Start ()	{
			NetActor.onPlayerKilled += OnPlayerKilled;
			// Heartbeat value used until the master publishes last_hb. With a period of 3, a
			// client with no heartbeat at all leaves about 7.5 s after Start (3 + 4.5).
			_defaultHeartBeatTime = PhotonNetwork.time + heartBeatPeriod;
			StartCoroutine(HeartBeatCoroutine());

			foreach (PhotonPlayer photonPlayer in PhotonNetwork.otherPlayers) {
				state.RefreshPlayer(photonPlayer);
			}
			if(PhotonNetwork.isMasterClient) {
				MasterAssignPlayerTeam(PhotonNetwork.player);
			}

			if(state.state == GameStateInfo.State.WaitingPlayers) {
				ProjectAnalytics.StartWatingPlayers();
			}
		}
	
		/// <summary>
		/// Zeroes the local player's score, frags and deaths properties and detaches from static
		/// state, so a later instance starts without old listeners.
		/// </summary>
		virtual protected void OnDestroy()  {
			if(state.localPlayerInfo != null) {
				state.localPlayerInfo.ResetProperties();
			}
			NetActor.onPlayerKilled -= OnPlayerKilled;
			onGameModeActivated = null;
			instance = null;
		}
		
		virtual protected void Update ()    {
		}
		#endregion	
		#region "StateAndProperties"
			
		/// <summary>
		/// Returns true when a start time already exists or this master just requested it; a
		/// non-master with no start time gets false. The countdown itself starts when
		/// OnPhotonCustomRoomPropertiesChanged sees start_time.
		/// </summary>
		protected bool MasterSetStartTime() {
			if(IsPropertySet(Properties.StartTime)) {
				return true;
			}
			
			if(PhotonNetwork.isMasterClient) {
				SetProperty(Properties.StartTime, (float)PhotonNetwork.time);
				return true;
			} 
			return false;
		}

		private IEnumerator TimeLimitCoroutine() {
			Debug.Log("Start TimeLimitCoroutine t="+matchRestTime);
			// Time already up, for example for a client arriving after the limit: OnTimeLimit runs
			// at once.
			if (matchRestTime <= 0)	{
				OnTimeLimit();
			} else {
				yield return new WaitForSeconds(matchRestTime);
				OnTimeLimit();
			}
		}

		protected virtual void StartMatch() {
			Debug.Log("StartMatch");
			state.state = GameStateInfo.State.InProgress;
			// Without a published start time, the countdown is left to
			// OnPhotonCustomRoomPropertiesChanged when start_time arrives.
			if( cfg.timeLimitSec > 0 && isTimelimitSet )
			{
				StartTimeLimitCoroutine();
			}

			if(onMatchStarted != null) {
				onMatchStarted(this);
			}	

			ProjectAnalytics.StartMatch();
		}

		/// <summary>
		/// Start countdown, or immediately end match if time is up
		/// </summary>
		/// <returns><c>true</c>, if started was counted, <c>false</c> otherwise i.e. no time is limited</returns>
		private bool StartTimeLimitCoroutine() {
			// Stopping first keeps repeated start_time updates from leaving two countdowns that
			// would each call OnTimeLimit.
			if (_timeLimitCoroutine != null) {
				StopCoroutine(_timeLimitCoroutine);
			}
			if (cfg.timeLimitSec > 0) {
				_timeLimitCoroutine = TimeLimitCoroutine();
				StartCoroutine(_timeLimitCoroutine);
				return true;
			}
			return false;
		}

		public virtual NetActor SpawnLocalPlayer() {
			Debug.Log("SpawnLocalPlayer");			
			PlayerSpawner.instance.SpawnPlayer(Env.localUser.selectedChar, Env.localUser.selectedWeapon, 
                Env.localUser.selectedConsumeable, Env.localUser.selectedHat);
			return null;
		}
		
		/// <summary>
		/// Master only, while waiting. It needs the room count to be at least minPlayersForStart
		/// and at least one player on each team; for example, with min 2 and teams of 1 and 1 it
		/// starts. The start time is requested before the RPC so clients can run the countdown once
		/// it lands.
		/// </summary>
		protected virtual void MasterCheckGameStart() {
            if (PhotonNetwork.isMasterClient && state.state == GameStateInfo.State.WaitingPlayers &&
                PhotonNetwork.room.playerCount >= cfg.minPlayersForStart &&
                state.teams[0].players.Count > 0 && state.teams[1].players.Count > 0) {
                MasterSetStartTime();
                _photonView.RPC("StartMatchRPC", PhotonTargets.All);
            }
		}

		protected virtual void LocalCheckGameStart() {
			// isValid stays false until the local player is registered with a positive id; before
			// then, StartMatchRPC only changes the state.
			if(state.localPlayerInfo.isValid && state.state == GameStateInfo.State.InProgress) {
				StartMatch();
			}
		}
		
		#endregion
		
		#region "Player and Team Management" 
		/// <summary>
		/// Without marks it balances: the player joins blue when blue has no more players than red,
		/// so 0 vs 0 gives blue and 1 vs 0 gives red. With marks, a matching mark picks that team;
		/// otherwise a team with no mark takes the player. A full team (three players) or an
		/// unmatched mark when both marks are set leads to a kick.
		/// </summary>
		protected virtual void MasterAssignPlayerTeam(PhotonPlayer target) {
			if(!PhotonNetwork.isMasterClient) {
				return;
			}
			// The team choice is written through this NetPlayer wrapper's teamId.
			NetPlayer netPlayer = new NetPlayer(target);
			string playerTeamMark = netPlayer.teamMark;
			bool isBlueTeamSet = !string.IsNullOrEmpty(teamBlueMark);
			bool isRedTeamSet = !string.IsNullOrEmpty(teamRedMark);
			if(!isBlueTeamSet && !isRedTeamSet) {
				//Free for all
				if(state.teams[0].players.Count <= state.teams[1].players.Count) {
					netPlayer.teamId = 0;
				} else {
					netPlayer.teamId = 1;
				}
			} else if(isBlueTeamSet && playerTeamMark == teamBlueMark) {
                if(state.teams[0].players.Count >= _maxTeamPlayersCount) {
					KickPlayer(target, KickReason.NoMoreRoomInTeam);
				} else {				
					netPlayer.teamId = 0;
				}
			} else if (isRedTeamSet && playerTeamMark == teamRedMark) {
                if(state.teams[1].players.Count >= _maxTeamPlayersCount) {
					KickPlayer(target, KickReason.NoMoreRoomInTeam);
				} else {				
					netPlayer.teamId = 1;
				}
			} else if (!isBlueTeamSet) {
                if(state.teams[0].players.Count >= _maxTeamPlayersCount) {
					KickPlayer(target, KickReason.NoMoreRoomInTeam);
				} else {				
					netPlayer.teamId = 0;
				}
			} else if (!isRedTeamSet) {
                if(state.teams[1].players.Count >= _maxTeamPlayersCount) {
					KickPlayer(target, KickReason.NoMoreRoomInTeam);
				} else {				
					netPlayer.teamId = 1;
				}
			} else {
				//Alien
				KickPlayer(target, KickReason.NotAllowedForThisGame);
			}
		}

		virtual protected void OnTeamAssigned() {
			
		}

		#endregion

		#region "Scores and Matches"
		
		/// <summary>
		/// Runs on every client. Each client records the victim's nemesis; only the victim's own
		/// client adds the death and shows the respawn UI; only the master credits the killer, so
		/// each counter gets one writer. Suicides and same-team kills give no frag or score.
		/// </summary>
		private void OnPlayerKilled(int victimNetId, int killerNetId)	{
			GamePlayerInfo victimPlayer = state.GetPlayer(victimNetId);
			GamePlayerInfo killerPlayer = state.GetPlayer(killerNetId);
			if(victimPlayer != null) {
				victimPlayer.lastNemesisId = killerNetId;
			} else {
				Debug.LogError("!!! victimPlayer == null, netId="+victimNetId);
			}
			if(victimNetId == NetActor.localPlayerNetId) {
				if(victimPlayer != null) {
					victimPlayer.AddDeaths(1);
				} else {
					Debug.LogError("!!! victimPlayer == null, netId="+victimNetId);
				}
				Env.gui.CloseAllUIWindows();
				Env.gui.respawnUI.Show(); 
			}
			if(PhotonNetwork.isMasterClient && killerPlayer != null && victimPlayer != null && victimNetId != killerNetId && victimPlayer.teamId != killerPlayer.teamId) {
				killerPlayer.AddFrags(1);
				// Goes through the team lists, so the killer gets killScore only if currently
				// listed in their own team.
				state.AddScore(killerNetId, cfg.killScore);
			}
		}

		/// <summary>
		/// Ignored on non-master clients.
		/// </summary>
		public virtual void AddScore(int playerNetId, int addScore) {
			if(PhotonNetwork.isMasterClient) {
				state.AddScore(playerNetId, addScore);
			}
		}

		/// <param name="winnerTeamId">Winner team identifier. Use Draw if draw.</param>
		protected void FinishMatch(int winnerTeamId) {
			// Guards against finishing twice, for example when both time and score limits fire,
			// which would run OnMatchFinished and the reward again.
			if(state.state == GameStateInfo.State.Finished) {
				//Already finished
				return;
			}
			GameStateInfo.Result result = GameStateInfo.Result.Draw;
			// A negative id means a draw: result stays Draw and isWinner is left untouched on both
			// teams.
			if(winnerTeamId >= 0 ) {
				result = state.localPlayerInfo.teamId == winnerTeamId ? GameStateInfo.Result.Win : GameStateInfo.Result.Lose;
				foreach (GameTeamInfo team in state.teams) {
					team.isWinner = (team.id == winnerTeamId);
				}
			} 
            state.result = result;
            OnMatchFinished();
	
			ProjectAnalytics.FinishMatch();
		}

		protected void KickPlayer(PhotonPlayer photonPlayer, KickReason reason) {
			// Sent only to that player; the receiving KickRPC accepts it only from the master or
			// from itself.
			if(photonPlayer != null) {
				_photonView.RPC("KickRPC", photonPlayer, (int)reason);
			}
		}
		
		#endregion		
		#region "Room and PhotonPlayer Properties"
		/// <summary>
		/// Returns defaultVal when outside a room or when the key is absent. Otherwise it unboxes,
		/// so T must match the stored type exactly: an int value read as float throws
		/// InvalidCastException.
		/// </summary>
		public T GetProperty<T>(string propertyName, T defaultVal) {
			if(PhotonNetwork.room == null) {
				Debug.LogWarning("GetProperty "+propertyName+" Room not set");
				return defaultVal;
			}
			object val = null;
			if(!PhotonNetwork.room.customProperties.TryGetValue(propertyName, out val)) {
				Debug.Log("GetProperty "+propertyName+" not set");
				return defaultVal;
			}
			Debug.Log("GetProperty "+propertyName+" = "+val);
			return (T)val;
		}

		/// <summary>
		/// Returns false only when not in a room; otherwise the change is sent and true is
		/// returned.
		/// </summary>
		public bool SetProperty<T>(string propertyName, T newVal) {
			if(PhotonNetwork.room == null) {
				return false;
			}
			PhotonNetwork.room.SetCustomProperties( new Hashtable(){ {propertyName, newVal} } );
			return true;
		}
		
		public bool IsPropertySet(string propertyName) {
			if(PhotonNetwork.room == null) {
				return false;
			}
			return PhotonNetwork.room.customProperties.ContainsKey(propertyName);
		}
		#endregion		
		#region "Photon Callbacks methods"

		/// <summary>
		/// PUN passes the player first and the changed properties second. Nothing is processed once
		/// the match is finished.
		/// </summary>
		virtual protected void OnPhotonPlayerPropertiesChanged(object[] paramsArray) {
            PhotonPlayer targetPlayer = paramsArray[0] as PhotonPlayer;
            Hashtable playerProps = paramsArray[1] as Hashtable;
            if (state.state == GameStateInfo.State.Finished) {
                return;
            }
			// A team change re-files the player under their current team. The master then checks
			// whether the match can start, or, if it is already running, sends StartMatchRPC only
			// to this late joiner.
			if(playerProps.ContainsKey("team")) {
				GamePlayerInfo playerInfo = state.RefreshPlayer(targetPlayer);
				if(PhotonNetwork.isMasterClient) {
					if(state.state != GameStateInfo.State.InProgress) {
						MasterCheckGameStart();
					} else {
						_photonView.RPC("StartMatchRPC", targetPlayer);	//Player entered late
					}
				}
				if(targetPlayer.isLocal) {                    
                    OnTeamAssigned();
				}
				if(onPlayerJoined != null) {
					onPlayerJoined(playerInfo);
				}
			}
			if(playerProps.ContainsKey(GamePlayerInfo.Properties.Score)) {
				int delta = 0;
				// The delta against the cached value lets the base class add just the change to
				// the team's room total.
				GamePlayerInfo playerInfo = state.UpdateScores(targetPlayer, out delta);
				if(onPlayerScoreChanged != null) {
					onPlayerScoreChanged(playerInfo, delta);
				}
				UpdateGameScoreByPlayerScore(playerInfo, delta);
			}
			if(playerProps.ContainsKey(GamePlayerInfo.Properties.Frags)) {
				int delta = 0;					
				GamePlayerInfo playerInfo = state.GetPlayer(targetPlayer.ID);
				delta = playerInfo.UpdateLocalFrags();
				if(onPlayerFragsChanged != null) {
					onPlayerFragsChanged(playerInfo, delta);
				}
				UpdateGameFragsByPlayerFrags(playerInfo, delta);
			}
			if(playerProps.ContainsKey(GamePlayerInfo.Properties.Deaths)) {
				int delta = 0;					
				GamePlayerInfo playerInfo = state.GetPlayer(targetPlayer.ID);
				delta = playerInfo.UpdateLocalDeaths();
				//do not need to update team deaths
				if(onPlayerDeathsChanged != null) {
					onPlayerDeathsChanged(playerInfo, delta);
				}
			}
		}

		/// <summary>
		/// Each client receives room changes, so each one re-checks the limits and runs the limit
		/// hooks, not only the master.
		/// </summary>
		virtual protected void OnPhotonCustomRoomPropertiesChanged(Hashtable props) {
            if (props.ContainsKey(Properties.TeamBlueScore) || props.ContainsKey(Properties.TeamRedScore)) {
                OnScoresChanged();
            }
            if (props.ContainsKey(Properties.TeamBlueFrags) || props.ContainsKey(Properties.TeamRedFrags)) {
                OnFragsChanged();
            }
            // Same key as Properties.StartTime. Each arrival restarts the countdown;
            // onTimeLimitChanged is raised only when a time limit is configured.
            if (props.ContainsKey("start_time")) {
                if (StartTimeLimitCoroutine() && onTimeLimitChanged != null)	{
                    onTimeLimitChanged(this);
                }
            }
		}

		virtual protected void OnPhotonPlayerConnected(PhotonPlayer player)	{
			MasterAssignPlayerTeam(player);
		}

		/// <summary>
		/// Team totals are refreshed with a null player, which the base versions ignore and
		/// overrides may use to drop the leaver's share.
		/// </summary>
		virtual protected void OnPhotonPlayerDisconnected(PhotonPlayer player) {
			if(state.state == GameStateInfo.State.InProgress || state.state == GameStateInfo.State.WaitingPlayers) {
				GamePlayerInfo playerInfo = state.RemovePlayer(player);
				UpdateGameScoreByPlayerScore(null, 0);
				UpdateGameFragsByPlayerFrags(null, 0);
				if(onPlayerLeave != null) {
					onPlayerLeave(playerInfo);
				}
			}
		}
	
		/// <summary>
		/// Re-evaluates the score and frag limits on the switch, and fires OnTimeLimit if a
		/// published countdown is already past zero.
		/// </summary>
		virtual protected void OnMasterClientSwitched(PhotonPlayer newMasterClient) {
			Debug.Log("OnMasterClientSwitched");
			OnScoresChanged();
			OnFragsChanged();
			if(cfg.timeLimitSec > 0 && isTimelimitSet && matchRestTime <=0) {
				OnTimeLimit();
			}
		}	

		virtual protected void OnDisconnectedFromPhoton() {
			// Only a disconnect during play counts as a network problem; a kick first sets state
			// to Kicked, so it is not reported here.
			if(state.state == GameStateInfo.State.InProgress) {
				OnNetworkProblem();
			}
		}

		virtual protected void OnNetworkProblem() {
			Debug.Log("OnNetworkProblem");
			if(onNetworkProblem != null) {
				onNetworkProblem(this);
			}
			ProjectAnalytics.GameNetworkError();
		}
		#endregion		
		#region "HeartBeat"
		double _defaultHeartBeatTime;

		/// <summary>
		/// Each client, master included, compares network time with the last heartbeat once per
		/// period; with a period of 3, a gap over 4.5 s counts as missed. On a miss it hides and
		/// closes the room, waits a frame, then kicks itself through KickRPC and reports a network
		/// problem. The loop ends quietly once disconnected.
		/// </summary>
		IEnumerator HeartBeatCoroutine() {
	        YieldInstruction period = new WaitForSeconds(heartBeatPeriod);
	        //delay before first HB - let's get more time for connection
	        yield return new WaitForSeconds(1);
	        while(true) {
	            if(!PhotonNetwork.connected) {
	                yield break;
	            }
	            double hbTime = GetProperty(Properties.LastHeartBeat, _defaultHeartBeatTime);
	            double maxHBDelay = heartBeatPeriod*1.5f;
	            if (PhotonNetwork.time - hbTime > maxHBDelay) { //HB missed, disconnect
	                PhotonNetwork.room.open = false;
	                PhotonNetwork.room.visible = false;
	                PhotonNetwork.SendOutgoingCommands(); //If we dont do this - kickRPC will not be delivered
	                yield return null;
	                Debug.Log("Kicked by heartbeat");
	                KickPlayer(PhotonNetwork.player, KickReason.Heartbeat);
	                OnNetworkProblem();
					yield break;
	            }

	            // The master refreshes only after its own check, so its own gap stays at one
	            // period and it passes.
	            if (PhotonNetwork.isMasterClient) {
	                SetProperty(Properties.LastHeartBeat, PhotonNetwork.time);
	            }
	            yield return period;
	        }
	    }
	    #endregion	

	    #region "Scores and Rewards"
		/// <summary>
		/// The master adds the player's delta to their team's room total; teamId above 0 maps to
		/// red, anything else to blue. For example, a blue total of 20 and a delta of 10 give 30.
		/// </summary>
		protected virtual void UpdateGameScoreByPlayerScore(GamePlayerInfo player, int scoresDelta) {
			if(player != null & PhotonNetwork.isMasterClient) {
				string gamePropName = player.teamId > 0 ? Properties.TeamRedScore : Properties.TeamBlueScore ;
				int scoreVal = GetProperty<int>(gamePropName, 0);				
				SetProperty<int>(gamePropName, scoreVal + scoresDelta);
			}
		}

		protected virtual void UpdateGameFragsByPlayerFrags(GamePlayerInfo player, int fragsDelta) {
			if(player != null & PhotonNetwork.isMasterClient) {
				string gamePropName = player.teamId > 0 ? Properties.TeamRedFrags : Properties.TeamBlueFrags ;				
                int fragsVal = GetProperty<int>(gamePropName, 0);
                SetProperty<int>(gamePropName, fragsVal + fragsDelta);
            }
        }

		/// <summary>
		/// For example, scoreLimit 100 with blue at 100 calls OnScoreLimit; a limit of 0 disables
		/// the check.
		/// </summary>
		virtual protected void OnScoresChanged() {
			if(onTeamsScoreChanged != null) {
				onTeamsScoreChanged(this);
			}
			if(cfg.scoreLimit > 0)	{
                if (GetProperty<int>(Properties.TeamBlueScore, 0) >= cfg.scoreLimit || 
                    GetProperty<int>(Properties.TeamRedScore, 0) >= cfg.scoreLimit) {
					OnScoreLimit();
				}
			}
		}

		virtual protected void OnFragsChanged() {
			if(onTeamsFragsChanged != null) {
				onTeamsFragsChanged(this);
			}
			// Same rule as the score check, using fragLimit and the team frag totals.
			if(cfg.fragLimit > 0) {
                if (GetProperty<int>(Properties.TeamBlueFrags, 0) >= cfg.fragLimit || 
                    GetProperty<int>(Properties.TeamRedFrags, 0) >= cfg.fragLimit) {
					OnFragsLimit();
				}
			}
		}

		/// <summary>
		/// The base version only raises onTimeIsOver; deciding the winner is left to overrides.
		/// </summary>
		virtual protected void OnTimeLimit() {
			Debug.Log("OnTimeLimit");
			if(onTimeIsOver != null) {
				onTimeIsOver(this);
			}
		}
		/// <summary>
		/// Empty hook; overrides decide whether the match ends.
		/// </summary>
		virtual protected void OnScoreLimit() {
			Debug.Log("OnScoreLimit");
		}
		virtual protected void OnFragsLimit() {
			Debug.Log("OnFragsLimit");
		}
		virtual protected void OnPlayersCountChange() {
			Debug.Log("OnPlayersCountChange");
		}

		#endregion
		#region "RPC"

		/// <summary>
		/// Accepts only the master or the local client (the heartbeat self-kick). State and reason
		/// are set before disconnecting, so onKicked handlers and the disconnect callback see
		/// Kicked.
		/// </summary>
		[RPC] protected void KickRPC(int kickReason, PhotonMessageInfo info) {
			if(!info.sender.isMasterClient && !info.sender.isLocal) {
				return;
			}
			Debug.LogWarning("KickRPC "+(KickReason)kickReason);
			state.state = GameStateInfo.State.Kicked;
			state.kickReason = (KickReason)kickReason;
			PhotonNetwork.Disconnect();
			if (onKicked != null) {
				onKicked(this, state.kickReason);
			}
        }

		/// <summary>
		/// If the local player isn't registered yet, only the state changes; when that player's
		/// team arrives, the master's late-joiner RPC runs this again.
		/// </summary>
		[RPC] protected void StartMatchRPC() {
			state.state = GameStateInfo.State.InProgress;
			LocalCheckGameStart();
        }

		#endregion

		#region "Reward"
		/// <summary>
		/// Costs one energy. Example: xpPerKill 5 with 4 frags and xpPerScore 0.5 with score 30
		/// give 20 + 15 = 35 XP; with winBonusPercent 100, a win gives (1+1)*30 = 60 SC and a loss
		/// gives 30.
		/// </summary>
		protected virtual void ApplyReward() {
            Env.localUser.ConsumeEnergy(1);

            float winBonus = state.result == GameStateInfo.Result.Win ? _cfg.winBonusPercent/100f : 0;
			state.reward.totalXP = (int)(_cfg.xpPerKill*state.localPlayerInfo.frags + _cfg.xpPerScore*state.localPlayerInfo.score);
			state.reward.totalSC = (int)((1+winBonus)*state.localPlayerInfo.score);
			state.reward.totalHC = 0;
            Env.localUser.AddReward(state.reward.totalXP, state.reward.totalSC, state.reward.totalHC);
			Env.localUser.ServerSave();

			ProjectAnalytics.BattleResultRewards(state.reward.totalSC, state.reward.totalXP);
			
			if(onLocalUserRewarded != null) {
				onLocalUserRewarded(this);
			}
		}

		//Calckulate rewards, finish game, show results, send analytics data
		virtual protected void OnMatchFinished() {
			// Finished is set first so later property callbacks and FinishMatch calls are ignored;
			// listeners run before NetActor events are cleared and the reward is applied.
			state.state = GameStateInfo.State.Finished;
			PhotonNetwork.room.visible = false;
			PhotonNetwork.room.open = false;
            foreach (Actor actor in Actor.allActors) {
                actor.StopUseAllItems();
            }
			Debug.Log("OnMatchFinished");
			
			if(onMatchFinished != null) {
				onMatchFinished(this);
			}

			NetActor.ClearEvents();
			ApplyReward();
		}

		#endregion
	}
}
