// Stand-in for Photon PUN (a game's server: plain): remote players in the room. Their clients are not
// simulated; the host's `join NAME` or a test acts for them: they join, set properties, own objects,
// send RPCs and leave. RPCs sent to them are only recorded.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class PhotonPlayer
{
    /// <summary>RPCs that reached this remote player's client (method name and arguments).</summary>
    public readonly List<KeyValuePair<string, object[]>> receivedRPCs = new List<KeyValuePair<string, object[]>>();

    internal void Receive(string methodName, object[] args)
    {
        receivedRPCs.Add(new KeyValuePair<string, object[]>(methodName, args));
    }
}

public static partial class PhotonNetwork
{
    /// <summary>A remote player enters the current room; OnPhotonPlayerConnected follows on a later frame.</summary>
    public static PhotonPlayer AddRemotePlayer(string name)
    {
        if (room == null)
        {
            Debug.LogError("AddRemotePlayer: the client is not in a room");
            return null;
        }
        var p = new PhotonPlayer(false, room.nextActorId++, name);
        room.players.Add(p);
        PhotonHandler.Post(() => Engine.Broadcast("OnPhotonPlayerConnected", p));
        return p;
    }

    /// <summary>Instantiates a Resources prefab owned by the remote player (not mine here); player null: a scene object, as a remote master client makes.</summary>
    public static GameObject InstantiateAs(PhotonPlayer player, string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        return Spawn(player, prefabName, position, rotation, data);
    }

    /// <summary>The remote player leaves: on a later frame its objects go, then OnMasterClientSwitched (if it was master) and OnPhotonPlayerDisconnected.</summary>
    public static void RemoveRemotePlayer(PhotonPlayer player)
    {
        if (room == null || player == null || player.isLocal || !room.players.Remove(player)) return;
        var r = room;
        bool wasMaster = r.masterId == player.ID;
        if (wasMaster && r.players.Count > 0) r.masterId = r.players.Min(p => p.ID);
        PhotonHandler.Post(() =>
        {
            foreach (var v in Object.FindObjectsOfType<PhotonView>().Where(x => x.instantiated && x.ownerId == player.ID))
                Object.Destroy(v.gameObject);
            if (wasMaster) Engine.Broadcast("OnMasterClientSwitched", r.master);
            Engine.Broadcast("OnPhotonPlayerDisconnected", player);
        });
    }
}

public partial class PhotonView
{
    /// <summary>An RPC sent by a remote player: runs here when this client is among the targets.</summary>
    public void RPCAs(PhotonPlayer sender, string methodName, PhotonTargets target, params object[] parameters)
    {
        Send(sender, methodName, target, null, parameters);
    }

    /// <summary>An RPC sent by a remote player to one player (runs here when that is the local player).</summary>
    public void RPCAs(PhotonPlayer sender, string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        Send(sender, methodName, PhotonTargets.All, targetPlayer, parameters);
    }
}
