// Stand-in for Photon PUN (a game's server: plain): one client in this process and an in-process
// "server" holding the rooms. Operations answer with PUN's named callbacks on a later frame, sent to
// every MonoBehaviour; property changes apply at once and call back at once, as PUN does locally.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps the client's connection state and every room in static fields; each matchmaking call only
/// checks the state, marks the call in progress and posts its answer to PhotonHandler, whose Update
/// runs the queue on a later frame unless Disconnect or Reset has cleared it first. Joining gives
/// the player the room's next actor number, and when a departing local player was master, the
/// lowest remaining ID becomes master.
/// </summary>
public enum ConnectionState { Disconnected, Connecting, Connected }
public enum PeerState { PeerCreated, ConnectingToMasterserver, ConnectedToMaster, JoinedLobby, Joining, Joined, Disconnected }
public enum DisconnectCause { ExceptionOnConnect }
public enum LobbyType { Default, SqlLobby }
public enum MatchmakingMode { SerialMatching }
public enum PhotonTargets { All, Others }

public class TypedLobby
{
    public string Name;
    public LobbyType Type;
    public TypedLobby() { Name = string.Empty; }
    public TypedLobby(string name, LobbyType type) { Name = name ?? string.Empty; Type = type; }
    public static readonly TypedLobby Default = new TypedLobby();
    internal bool Same(TypedLobby o) { return o != null && o.Name == Name && o.Type == Type; }
}

public class RoomOptions
{
    public int maxPlayers;
    public ExitGames.Client.Photon.Hashtable customRoomProperties;
    public string[] customRoomPropertiesForLobby;
}

/// <summary>The region list the server sends on connecting; this server has one region.</summary>
public class NetworkingPeer
{
    public List<string> AvailableRegions { get; internal set; }
    public string CloudRegion { get; internal set; }
}

public class Room
{
    public string name { get; internal set; }
    public int maxPlayers { get; internal set; }
    public bool open = true;
    public bool visible = true;
    public ExitGames.Client.Photon.Hashtable customProperties { get; private set; }
    internal TypedLobby lobby;
    internal string[] propertiesListedInLobby;
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal int masterId, nextActorId = 1;
    internal string level;
    internal readonly Dictionary<int, int> lastViewId = new Dictionary<int, int>();

    internal Room(string name, RoomOptions o, TypedLobby lobby)
    {
        this.name = name;
        this.lobby = lobby;
        maxPlayers = o.maxPlayers;
        propertiesListedInLobby = o.customRoomPropertiesForLobby ?? new string[0];
        customProperties = new ExitGames.Client.Photon.Hashtable();
        if (o.customRoomProperties != null) customProperties.Merge(o.customRoomProperties);
    }

    public int playerCount { get { return players.Count; } }

    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        customProperties.Merge(propertiesToSet);
        if (PhotonNetwork.room == this) Engine.Broadcast("OnPhotonCustomRoomPropertiesChanged", propertiesToSet);
    }

    internal PhotonPlayer master { get { return players.FirstOrDefault(p => p.ID == masterId); } }

    internal int NextViewId(int ownerId)
    {
        int last;
        lastViewId.TryGetValue(ownerId, out last);
        lastViewId[ownerId] = ++last;
        return ownerId * PhotonNetwork.MAX_VIEW_IDS + last;
    }
}

public partial class PhotonPlayer
{
    public int ID { get; internal set; }
    public readonly bool isLocal;
    public string name;
    public ExitGames.Client.Photon.Hashtable customProperties { get; private set; }

    internal PhotonPlayer(bool isLocal, int id, string name)
    {
        this.isLocal = isLocal;
        ID = id;
        this.name = name ?? string.Empty;
        customProperties = new ExitGames.Client.Photon.Hashtable();
    }

    public bool isMasterClient { get { return PhotonNetwork.room != null && PhotonNetwork.room.masterId == ID; } }

    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        customProperties.Merge(propertiesToSet);
        Engine.Broadcast("OnPhotonPlayerPropertiesChanged", (object)new object[] { this, propertiesToSet });
    }

    public static PhotonPlayer Find(int ID)
    {
        if (PhotonNetwork.room == null) return PhotonNetwork.player.ID == ID ? PhotonNetwork.player : null;
        return PhotonNetwork.room.players.FirstOrDefault(p => p.ID == ID);
    }
}

public static partial class PhotonNetwork
{
    public const int MAX_VIEW_IDS = 1000;
    public static bool automaticallySyncScene;
    public static bool autoJoinLobby;
    /// <summary>Test switch: the server can't be reached, so ConnectUsingSettings ends in OnFailedToConnectToPhoton.</summary>
    public static bool serverDown;
    public static NetworkingPeer networkingPeer { get; private set; }
    public static PhotonPlayer player { get; private set; }
    public static Room room { get; private set; }
    public static PeerState connectionStateDetailed { get; private set; }

    static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
    static TypedLobby lobby;
    static PeerState idleState;

    static PhotonNetwork()
    {
        Engine.initialized += Reset;
        Reset();
    }

    /// <summary>A fresh process: no connection, no rooms (Engine.Init calls it).</summary>
    static void Reset()
    {
        automaticallySyncScene = false;
        autoJoinLobby = true;
        serverDown = false;
        networkingPeer = new NetworkingPeer();
        player = new PhotonPlayer(true, -1, string.Empty);
        room = null;
        lobby = null;
        connectionStateDetailed = idleState = PeerState.PeerCreated;
        rooms.Clear();
        PhotonHandler.Clear();
    }

    public static bool connected
    {
        get { var s = connectionStateDetailed; return s != PeerState.PeerCreated && s != PeerState.ConnectingToMasterserver && s != PeerState.Disconnected; }
    }

    public static ConnectionState connectionState
    {
        get
        {
            if (connectionStateDetailed == PeerState.ConnectingToMasterserver) return ConnectionState.Connecting;
            return connected ? ConnectionState.Connected : ConnectionState.Disconnected;
        }
    }

    public static bool isMasterClient { get { return player.isMasterClient; } }

    public static PhotonPlayer[] otherPlayers
    {
        get { return room == null ? new PhotonPlayer[0] : room.players.Where(p => !p.isLocal).OrderBy(p => p.ID).ToArray(); }
    }

    /// <summary>The server's clock, shared by every client (here: the frame clock).</summary>
    public static double time { get { return Time.time; } }

    /// <summary>
    /// Does nothing in this stub, whereas PUN sends the queued RPCs and instantiations to the
    /// server at once.
    /// </summary>
    public static void SendOutgoingCommands() { }

    // ---- connection and matchmaking; each answer comes back through PhotonHandler on a later frame ----

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (connectionStateDetailed != PeerState.PeerCreated && connectionStateDetailed != PeerState.Disconnected)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + connectionStateDetailed);
            return false;
        }
        connectionStateDetailed = PeerState.ConnectingToMasterserver;
        PhotonHandler.Post(() =>
        {
            if (serverDown)
            {
                connectionStateDetailed = PeerState.Disconnected;
                Engine.Broadcast("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
                return;
            }
            networkingPeer.AvailableRegions = new List<string> { "local" };
            networkingPeer.CloudRegion = "local";
            connectionStateDetailed = idleState = PeerState.ConnectedToMaster;
            if (autoJoinLobby) EnterLobby(TypedLobby.Default);
            else Engine.Broadcast("OnConnectedToMaster");
        });
        return true;
    }

    public static void Disconnect()
    {
        if (!connected && connectionStateDetailed != PeerState.ConnectingToMasterserver) return;
        bool wasInRoom = room != null;
        LeaveRoomNow();
        connectionStateDetailed = idleState = PeerState.Disconnected;
        lobby = null;
        PhotonHandler.Clear();
        PhotonHandler.Post(() =>
        {
            if (wasInRoom)
                foreach (var v in UnityEngine.Object.FindObjectsOfType<PhotonView>().Where(x => x.instantiated))
                    UnityEngine.Object.Destroy(v.gameObject);
            Engine.Broadcast("OnDisconnectedFromPhoton");
        });
    }

    public static bool JoinLobby(TypedLobby typedLobby)
    {
        if (!Ready("JoinLobby")) return false;
        PhotonHandler.Post(() => EnterLobby(typedLobby ?? TypedLobby.Default));
        return true;
    }

    static void EnterLobby(TypedLobby l)
    {
        lobby = l;
        connectionStateDetailed = idleState = PeerState.JoinedLobby;
        Engine.Broadcast("OnJoinedLobby");
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!Ready("CreateRoom")) return false;
        string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
        var options = roomOptions ?? new RoomOptions();
        var inLobby = typedLobby ?? lobby ?? TypedLobby.Default;
        connectionStateDetailed = PeerState.Joining;
        PhotonHandler.Post(() =>
        {
            if (rooms.ContainsKey(name))
            {
                connectionStateDetailed = idleState;
                Engine.Broadcast("OnPhotonCreateRoomFailed", (object)new object[] { (short)32766, "A game with the specified id already exist." });
                return;
            }
            var r = new Room(name, options, inLobby);
            rooms[name] = r;
            EnterRoom(r);
            Engine.Broadcast("OnJoinedRoom");
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!Ready("JoinRoom")) return false;
        connectionStateDetailed = PeerState.Joining;
        PhotonHandler.Post(() =>
        {
            Room r;
            if (roomName == null || !rooms.TryGetValue(roomName, out r) || !r.open || Full(r))
            {
                connectionStateDetailed = idleState;
                // Every failure gets this one code here, whereas PUN's server reports a closed
                // room and a full room with their own codes.
                Engine.Broadcast("OnPhotonJoinRoomFailed", (object)new object[] { (short)32758, "Game does not exist, is closed or full." });
                return;
            }
            EnterRoom(r);
            Engine.Broadcast("OnJoinedRoom");
        });
        return true;
    }

    public static bool JoinRandomRoom(ExitGames.Client.Photon.Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers,
        MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter)
    {
        if (!Ready("JoinRandomRoom")) return false;
        var inLobby = typedLobby ?? lobby ?? TypedLobby.Default;
        connectionStateDetailed = PeerState.Joining;
        PhotonHandler.Post(() =>
        {
            // matchingType is ignored, and the first fitting room the dictionary yields wins,
            // whereas PUN's server applies the chosen matchmaking mode.
            var r = rooms.Values.FirstOrDefault(x => x.lobby.Same(inLobby) && x.open && x.visible && !Full(x)
                && (expectedMaxPlayers == 0 || x.maxPlayers == expectedMaxPlayers)
                && (expectedCustomRoomProperties == null || expectedCustomRoomProperties.All(e => x.customProperties.ContainsKey(e.Key) && Equals(x.customProperties[e.Key], e.Value)))
                && (inLobby.Type != LobbyType.SqlLobby || string.IsNullOrEmpty(sqlLobbyFilter)
                    || SqlLobbyFilter.Matches(sqlLobbyFilter, x.propertiesListedInLobby.Where(x.customProperties.ContainsKey).ToDictionary(k => k, k => x.customProperties[k]))));
            if (r == null)
            {
                connectionStateDetailed = idleState;
                Engine.Broadcast("OnPhotonRandomJoinFailed", (object)new object[] { (short)32760, "No match found" });
                return;
            }
            EnterRoom(r);
            Engine.Broadcast("OnJoinedRoom");
        });
        return true;
    }

    public static void LoadLevel(string levelName)
    {
        if (automaticallySyncScene && isMasterClient) room.level = levelName;
        Application.LoadLevel(levelName);
    }

    static bool Ready(string op)
    {
        if (connectionStateDetailed == PeerState.ConnectedToMaster || connectionStateDetailed == PeerState.JoinedLobby) return true;
        Debug.LogError(op + " failed. Client is not on Master Server or not yet ready to call operations. Current state: " + connectionStateDetailed);
        return false;
    }

    static bool Full(Room r) { return r.maxPlayers > 0 && r.playerCount >= r.maxPlayers; }

    static void EnterRoom(Room r)
    {
        room = r;
        player.ID = r.nextActorId++;
        r.players.Add(player);
        if (r.master == null) r.masterId = player.ID;
        connectionStateDetailed = PeerState.Joined;
        if (automaticallySyncScene && !isMasterClient && r.level != null && r.level != Engine.loadedLevel) Application.LoadLevel(r.level);
    }

    static void LeaveRoomNow()
    {
        if (room == null) return;
        var r = room;
        r.players.Remove(player);
        player.ID = -1;
        room = null;
        if (r.master == null && r.players.Count > 0) r.masterId = r.players.Min(p => p.ID);
    }

    // ---- network objects ----

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
    {
        return Instantiate(prefabName, position, rotation, group, null);
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        // The group argument is dropped here and in InstantiateSceneObject, so interest groups
        // have no effect, unlike PUN, which instantiates the object in that group.
        return Spawn(player, prefabName, position, rotation, data);
    }

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        if (!isMasterClient)
        {
            Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client should be the MasterClient.");
            return null;
        }
        return Spawn(null, prefabName, position, rotation, data);
    }

    /// <summary>Instantiates the Resources prefab owned by the player (null: a scene object), its views set up before Awake.</summary>
    internal static GameObject Spawn(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation, object[] data)
    {
        if (room == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
            return null;
        }
        var prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
        if (prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
            return null;
        }
        int ownerId = owner == null ? 0 : owner.ID;
        return (GameObject)Engine.Instantiate(prefab, position, rotation, go =>
        {
            foreach (var v in go.GetComponentsInChildren<PhotonView>(true))
            {
                v.ownerId = ownerId;
                v.viewID = room.NextViewId(ownerId);
                v.instantiationData = data;
                v.instantiated = true;
            }
        });
    }

    public static void Destroy(GameObject targetGo)
    {
        // Only destroys the object locally, for any caller, whereas PUN destroys it on every
        // client and refuses views this client does not control.
        if (targetGo != null) UnityEngine.Object.Destroy(targetGo);
    }
}

/// <summary>PUN's service loop: runs the server's answers on the next frame and serializes own views.</summary>
public class PhotonHandler : UnityEngine.MonoBehaviour
{
    static PhotonHandler instance;
    static readonly List<Action> queue = new List<Action>();
    static int epoch;

    internal static void Post(Action a)
    {
        if (instance == null)
        {
            var go = new GameObject("PhotonMono");
            UnityEngine.Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<PhotonHandler>();
        }
        queue.Add(a);
    }

    internal static void Clear() { queue.Clear(); epoch++; }

    void Update()
    {
        var due = queue.ToList();
        queue.Clear();
        int e = epoch;
        foreach (var a in due) if (e == epoch) a();
        PhotonView.SerializeOwnViews();
    }
}
