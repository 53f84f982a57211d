/*
 * Drives Photon matchmaking from shared static settings. Start connects with the game version,
 * OnConnectedToMaster joins an SQL-typed lobby, and OnJoinedLobby then creates a room or joins one
 * at random, by name or by team mark. When the connection type is JoinOrCreate, a failed join
 * falls back to creating a room; other failures raise the static failure events. Once in a room,
 * the master client loads a random level from levels, other clients follow through scene syncing,
 * and after the scene loads the master spawns the game-mode prefab as a scene object.
 */
using UnityEngine;
using System.Collections;
using System;

namespace ZenriRo.MPShooter
{
    public class Matchmaker : Photon.MonoBehaviour
    {
        /// <summary>
        /// Read by every Matchmaker through the static settings field. It should be filled in
        /// before Start, which copies teamMark onto the local player.
        /// </summary>
        public class Settings
        {
            /// <summary>
            /// JoinOrCreate is the default, because it is 0.
            /// </summary>
            public enum ConnectionType
            {
                JoinOrCreate = 0,
                Create,
                Join
            }
            /// <summary>
            /// Ignored when connectionType is Create, which always creates a room without
            /// searching.
            /// </summary>
            public enum SearchType
            {
                None = 0,
                ByName,
                ByTeamMark
            }

            public ConnectionType connectionType;
            public SearchType searchType;
            public string roomName;
            public string teamMark;
            /// <summary>
            /// Stored as an int under the "team_setup" room property.
            /// </summary>
            public BaseNetTeamGame.TeamSetupRules teamSetupRules;
            /// <summary>
            /// Room capacity when creating a room, and the expected room size passed to random
            /// joins.
            /// </summary>
            public byte maxPlayers = 6;
            /// <summary>
            /// Instantiated from the path "GameModes/" plus this name once the game scene has
            /// loaded.
            /// </summary>
            public string gamePrefabName = "DeathmatchGameMode";
        }

        public static event Action onMatchmakingFailed;
        public static event Action onRoomCreationFailed;
        public static event Action onRoomJoinFailed;

        public static Settings settings = new Settings();

        /// <summary>
        /// Scene names; the master client picks one at random on joining a room.
        /// </summary>
        public string[] levels;

        public string netVersion = "0.1";

        private OnLevelLoadAction.ActionCanceller _onLoadCanceller;
        // Use this for initialization
        public virtual void Start()
        {
            if (settings == null)
                settings = new Settings();

            // Scene syncing makes non-master clients load whatever level the master loads.
            // Auto-joining the default lobby is off so that the SQL lobby can be joined explicitly
            // in OnConnectedToMaster.
            PhotonNetwork.automaticallySyncScene = true;
            PhotonNetwork.autoJoinLobby = false;

            // Registers the game-mode spawn to run after each level load.
            _onLoadCanceller = OnLevelLoadAction.Add(OnGameSceneLoadedAction);

            // Set the local player's team from the settings
            NetPlayer localPlayer = NetPlayer.localPlayer;
            localPlayer.teamMark = settings.teamMark;
            localPlayer.name = Env.localUser.name;

            // An already-connected client skips connecting here.
            if (!PhotonNetwork.connected)
            {
                Debug.Log(
                    "Start() was called by Unity. Scene is loaded. Let's connect to the Photon Master Server. Calling: PhotonNetwork.ConnectUsingSettings();");

                PhotonNetwork.ConnectUsingSettings(netVersion);
            }
        }

        public virtual void Exit()
        {
            PhotonNetwork.Disconnect();
        }

        public virtual void OnConnectedToMaster()
        {
            Debug.Log(
                "OnConnectedToMaster() was called by PUN. Now this client is connected and could join a room. Calling: PhotonNetwork.JoinRandomRoom();");

            if (PhotonNetwork.networkingPeer.AvailableRegions != null)
            {
                Debug.LogWarning("List of available regions counts " + PhotonNetwork.networkingPeer.AvailableRegions.Count + ". First: " + PhotonNetwork.networkingPeer.AvailableRegions[0] + " \t Current Region: " + PhotonNetwork.networkingPeer.CloudRegion);
            }

            PhotonNetwork.JoinLobby(_sqlLobby); // we need to join a lobby to join or create a room on a specific lobby with specific properties
        }

        /// <summary>
        /// An SQL lobby lets lobby-visible room properties named C0, C1 and so on be filtered with
        /// SQL-like expressions in JoinRandomRoom, which the ByTeamMark search uses.
        /// </summary>
        readonly static TypedLobby _sqlLobby = new TypedLobby("SQL", LobbyType.SqlLobby);
        protected virtual void CreateSetupedRoom()
        {
            // Only C0 and C1 are listed for the lobby, so only they can be matched; team_setup is
            // visible only inside the room. C0 carries the team mark when one is set, and C1 is
            // never set here.
            var sqlRoomOptions = new RoomOptions()
            {
                maxPlayers = settings.maxPlayers,
                customRoomProperties = new ExitGames.Client.Photon.Hashtable() { { "team_setup", (int)settings.teamSetupRules} },
                customRoomPropertiesForLobby = new[] { "C0", "C1" }
            };
            if (!string.IsNullOrEmpty(settings.teamMark))
                sqlRoomOptions.customRoomProperties["C0"] = settings.teamMark;
            PhotonNetwork.CreateRoom(settings.roomName, sqlRoomOptions, _sqlLobby);
        }

        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause)
        {
            Debug.LogError("Cause: " + cause);
            if (onMatchmakingFailed != null)
                onMatchmakingFailed();
        }


        /// <summary>
        /// Only the master client chooses the map. Random.Range with ints excludes its upper bound,
        /// so with 3 levels the index is 0, 1 or 2.
        /// </summary>
        public void OnJoinedRoom()
        {
            Debug.Log("OnJoinedRoom() called by PUN. Now this client is in a room. From here on, your game would be running. For reference, all callbacks are listed in enum: PhotonNetworkingMessage");

            // Load a random map from the list
            if (PhotonNetwork.isMasterClient)
                PhotonNetwork.LoadLevel(levels[UnityEngine.Random.Range(0, levels.Length)]);
        }

        public virtual void OnJoinedLobby()
        {
            Debug.Log("OnJoinedLobby(). Use a GUI to show existing rooms available in PhotonNetwork.GetRoomList().");
            if (settings.connectionType == Settings.ConnectionType.Create)
            {
                CreateSetupedRoom();
                return;
            }
            // join a room by the search type
            switch (settings.searchType)
            {
                case Settings.SearchType.None:
                    PhotonNetwork.JoinRandomRoom(null, settings.maxPlayers, MatchmakingMode.SerialMatching, _sqlLobby, null);
                    break;
                case Settings.SearchType.ByName:
                    PhotonNetwork.JoinRoom(settings.roomName);
                    break;
                case Settings.SearchType.ByTeamMark:
                    // Double quotes inside the mark are doubled for the SQL filter, so a"b becomes
                    // a""b and the filter reads C0 = "a""b" OR C1 = "a""b".
                    string escapedTeamMark = (settings.teamMark ?? string.Empty).Replace("\"", "\"\"");
                    PhotonNetwork.JoinRandomRoom(null, settings.maxPlayers, MatchmakingMode.SerialMatching, _sqlLobby, string.Format("{0} = \"{2}\" OR {1} = \"{2}\"", "C0", "C1", escapedTeamMark));
                    break;
            }
        }

        public virtual void OnPhotonRandomJoinFailed()
        {
            Debug.Log("OnPhotonRandomJoinFailed() was called by PUN. No random room available");

            RoomJoinFailed();
        }

        /// <summary>
        /// A creation failure raises onRoomCreationFailed and then onMatchmakingFailed, with no
        /// retry.
        /// </summary>
        public virtual void OnPhotonCreateRoomFailed()
        {
            Debug.Log("A CreateRoom call failed, most likely the room name is already in use.");
            if (onRoomCreationFailed != null)
                onRoomCreationFailed();
            if (onMatchmakingFailed != null)
                onMatchmakingFailed();
        }

        public virtual void OnPhotonJoinRoomFailed()
        {
            Debug.Log("A JoinRoom call failed, most likely the room name does not exist or is full.");
            RoomJoinFailed();
        }

        /// <summary>
        /// Shared by random-join and named-join failures. JoinOrCreate falls back to creating a
        /// room with the current settings; any other mode raises onRoomJoinFailed and then
        /// onMatchmakingFailed.
        /// </summary>
        protected virtual void RoomJoinFailed()
        {
            if (settings.connectionType == Settings.ConnectionType.JoinOrCreate)
            {
                CreateSetupedRoom();
                return;
            }
            if (onRoomJoinFailed != null)
                onRoomJoinFailed();
            if (onMatchmakingFailed != null)
                onMatchmakingFailed();
        }

        /// <summary>
        /// Runs after every level load but spawns only on the connected master client inside a
        /// room. The game mode is therefore created once, as a scene object rather than a
        /// player-owned one.
        /// </summary>
        private static void OnGameSceneLoadedAction()
        {
            // If master instantiate game mode
            if (PhotonNetwork.isMasterClient && PhotonNetwork.connectionState == ConnectionState.Connected && PhotonNetwork.room != null)
            {
                PhotonNetwork.InstantiateSceneObject("GameModes/" + settings.gamePrefabName, Vector3.zero, Quaternion.identity, 0, null);
            }
        }
    }
}
